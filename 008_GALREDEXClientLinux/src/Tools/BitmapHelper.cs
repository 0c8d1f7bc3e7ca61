using System.IO;
using CPF.Drawing;

namespace GALREDEX.ClientLinux.Tools
{
    /// <summary>
    /// Converts between encoded image bytes and CPF images: Convert decodes a byte array through a
    /// MemoryStream, and Bitmap2Byte encodes an image as JPEG and copies the stream into a new
    /// array.
    /// </summary>
    internal class BitmapHelper
    {
        /// <summary>
        /// 将数组转换为图片
        /// </summary>
        public static Image Convert(byte[] bytes)
        {
            Bitmap bitmap = null;
            // Null or empty input gives null instead of a Bitmap.
            if (bytes != null && bytes.Length != 0)
            {
                var stream = new MemoryStream(bytes);
                bitmap = new Bitmap(stream);
            }
            return bitmap;
        }

        /// <summary>
        /// 将图片转换为数组
        /// </summary>
        public static byte[] Bitmap2Byte(Image bitmap)
        {
            using (var stream = bitmap.SaveToStream(CPF.Drawing.ImageFormat.Jpeg))
            {
                byte[] buffur = new byte[stream.Length];
                // Rewinds so the read starts at the first byte, whatever position the save left.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffur, 0, (int)stream.Length);
                return buffur;
            }
        }
    }
}
