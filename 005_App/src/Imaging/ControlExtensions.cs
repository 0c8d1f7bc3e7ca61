/*
 * Extension helpers for CPF controls, images and windows: reading a control's bounds as a
 * System.Drawing rectangle, mapping a bool to Visibility, encoding an image as PNG bytes and
 * writing them to disk, and showing a window as a dialog centred over its owner. SaveToFile gets
 * its bytes from ToBytes, and ShowTopMostDialog positions the window through CenterOver.
 */
using System.IO;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic;
namespace Imaging
{
    static class ControlExtensions
    {
        public static System.Drawing.Rectangle GetBounds(this Control control)
        {
            Size actualSize = control.ActualSize;
            // The control's origin passed through TransformPoint gives the left and top, and all
            // four values are truncated to int.
            CPF.Drawing.Point point = control.TransformPoint(new CPF.Drawing.Point(0f, 0f));
            return new System.Drawing.Rectangle((int)point.X, (int)point.Y, (int)actualSize.Width, (int)actualSize.Height);
        }

        /// <summary>
        /// 转换true false 为枚举值
        /// </summary>
        public static Visibility ToVisibility(this bool visible)
        {
            return visible ?  Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 保存为本地PNG文件
        /// </summary>
        public static void SaveToFile(this CPF.Drawing.Image image, string savePath)
        {
            // FileMode.Create replaces the contents if savePath already exists, so an existing file is
            // overwritten.
            using (FileStream fileStream = new FileStream(savePath, FileMode.Create))
            {
                //将图片保存为MemoryStream
                byte[] array = ToBytes(image);
                fileStream.Write(array, 0, array.Length);
                fileStream.Flush();
                fileStream.Close();
            }
        }

        /// <summary>
        /// 保存图片到MemoryStream中
        /// </summary>
        public static byte[] ToBytes(CPF.Drawing.Image image)
        {
            byte[] result;
            using (Stream stream = image.SaveToStream(ImageFormat.Png))
            {
                byte[] array = new byte[stream.Length];
                // Rewinds so the read starts at the first byte, wherever the stream's position was
                // left; the array is sized to the whole stream length.
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Read(array, 0, (int)stream.Length);
                result = array;
            }
            return result;
        }
        /// <summary>
        /// 扩展方法以模态对话形式显示窗口
        /// </summary>
        public static Task<object> ShowTopMostDialog(this Window window, Window owner)
        {
            window.TopMost = true;
            Task<object> result = window.ShowDialog(owner);
            window.CenterOver(owner);
            window.TopMost = false;
            return result;
        }

        public static void CenterOver(this Window window, Window owner)
        {
            if (owner != null && window != null)
            {
                // Each offset is half the size difference: an owner at X 100 and 800 wide with a
                // 401-wide window gives (int)399 / 2 = 199, so X = 299; a window larger than its
                // owner gets a negative offset.
                window.Position = new PixelPoint(owner.Position.X + ((int)(owner.Width.Value - window.Width.Value) / 2), owner.Position.Y + ((int)(owner.Height.Value - window.Height.Value) / 2));
            }
        }
    }
}
