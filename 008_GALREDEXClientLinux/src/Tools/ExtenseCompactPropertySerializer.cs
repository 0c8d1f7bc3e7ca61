/*
 * Reads and writes CPF.Drawing.Image values inside a byte stream for a property serializer.
 * Serializing writes an int length, one flag byte and then the image bytes, or only -1 when the
 * image is null. Deserializing reads the same layout back from a shared offset and moves that
 * offset past what it consumed. Both methods return false for any other type, which leaves the
 * value to the caller.
 */
using System;
using System.Text;
using ESBasic.Loggers;
using CPF.Drawing;
using System.IO;
using ESBasic;

namespace GALREDEX.ClientLinux.Tools
{
    class ExtenseCompactPropertySerializer
    {
        protected bool CustomizeExtenseDeserialize(Type type, byte[] buff, ref int offset, out object obj)
        {
            obj = null;
            if (type == typeof(CPF.Drawing.Image))
            {
                // Reads the length prefix written by CustomizeExtenseSerialize, where -1 marks a
                // null image.
                int size = ESBasic.ByteConverter.Parse<int>(buff, ref offset);
                CPF.Drawing.Image img = null;
                if (size > -1)
                {
                    // Skips the single flag byte that serialize writes between the length and the
                    // image data. The -1 case has no flag byte, so offset stays after the prefix
                    // and the result is null.
                    offset++;
                    byte[] imgByte = new byte[size];
                    System.Buffer.BlockCopy(buff, offset, imgByte, 0, size);
                    MemoryStream stream = new MemoryStream(imgByte);
                    img = CPF.Drawing.Image.FromStream(stream);
                    offset += size;
                }
                obj = img;

                return true;
            }

            return false;
        }

        protected bool CustomizeExtenseSerialize(MemoryStream stream, Type type, object obj)
        {
            if (type == typeof(CPF.Drawing.Image))
            {
                if (obj == null)
                {
                    byte[] bytes = ESBasic.ByteConverter.ToBytes(-1);
                    stream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    byte[] imgByte = BitmapHelper.Bitmap2Byte(obj as CPF.Drawing.Image);
                    byte[] lengthByte = ESBasic.ByteConverter.ToBytes(imgByte.Length);
                    stream.Write(lengthByte, 0, lengthByte.Length);
                    // Writes one byte of the encoded false value as the flag. Deserialize skips
                    // this byte and never reads it.
                    stream.Write(BitConverter.GetBytes(false), 0, 1);
                    stream.Write(imgByte, 0, imgByte.Length);
                }

                return true;
            }

            return false;
        }
    }
}
