using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using SOLTADEX;

namespace ImageProcessing
{
    /// <summary>
    /// Raw image helpers. Rotation and rectangle copies assume 4 bytes per pixel, with rows packed
    /// back to back and no padding.
    /// </summary>
    internal class BitmapTransforms
    {
        /// <summary>
        /// Copies rect one row at a time between the full image and a packed buffer of rect.Width*4
        /// bytes per row. When flip is true, bytes go from image to buffer; otherwise from buffer
        /// to image. Example: image width 100 and rect at X=3, Y=5 give row 2 an image offset of
        /// (7*100+3)*4 = 2812.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyRectangleBytes(bool flip, Size imageSize, byte[] image,
            Rectangle rect, byte[] buffer)
        {
            int count = (rect.Width) * 4;
            int y, stride, position;
            for (y = 0; y < rect.Height; y++)
            {
                stride = y + rect.Y;
                position = ((stride) * imageSize.Width + rect.X) * 4;
                if (flip)
                    System.Buffer.BlockCopy(image, position, buffer, y * rect.Width * 4, count);
                else
                    System.Buffer.BlockCopy(buffer, y * rect.Width * 4, image, position, count);
            }
        }
        /// <summary>
        /// With R0 the source array itself is returned, not a copy. Any other angle returns a new
        /// width*height*4 array; for R270 and the last branch, its rows are height pixels wide.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] RotateImage(byte[] source, int width, int height,
            RotateAngle angle)
        {
            int x, y;
            byte[] result = source;
            if (angle != RotateAngle.R0)
            {
                // Every pixel is written exactly once by the loops below, so no clearing is
                // needed.
                byte[] rotated = new byte[width * height * 4];
                if (angle == RotateAngle.R270)
                {
                    for (x = 0; x < width; x++)
                        for (y = 0; y < height; y++)
                        {
                            // The target row is the source column; the target column is the source
                            // row counted from the bottom.
                            CopyPixel(rotated, height, x, y,
                                source, width, height - y - 1, x);
                        }
                }
                else if (angle == RotateAngle.R180)
                {
                    for (y = 0; y < height; y++)
                        for (x = 0; x < width; x++)
                        {
                            // Both row and column are mirrored, so the target keeps the source
                            // width.
                            CopyPixel(rotated, width, y, x,
                                source, width, height - y - 1, width - x - 1);
                        }
                }
                else
                {
                    for (x = 0; x < width; x++)
                        for (y = 0; y < height; y++)
                        {
                            // The target column is the source row; the target row is the source
                            // column counted from the right.
                            CopyPixel(rotated, height, x, y,
                                source, width, y, width - x - 1);
                        }
                }
                result = rotated;
            }
            return result;
        }
        /// <summary>
        /// Copies the four bytes of one pixel. Each index is row*width*4 + column*4 + channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CopyPixel(byte[] target, int targetWidth, int targetRow, int targetColumn,
            byte[] source, int sourceWidth, int sourceRow, int sourceColumn)
        {
            target[targetRow * targetWidth * 4 + targetColumn * 4] = source[sourceRow * sourceWidth * 4 + sourceColumn * 4];
            target[targetRow * targetWidth * 4 + targetColumn * 4 + 1] = source[sourceRow * sourceWidth * 4 + sourceColumn * 4 + 1];
            target[targetRow * targetWidth * 4 + targetColumn * 4 + 2] = source[sourceRow * sourceWidth * 4 + sourceColumn * 4 + 2];
            target[targetRow * targetWidth * 4 + targetColumn * 4 + 3] = source[sourceRow * sourceWidth * 4 + sourceColumn * 4 + 3];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FlipVertical(byte[] source, int width, int height,
            byte[] target)
        {
            //x - строки
            int x;
            byte[] data = source;

            // This method uses 3 bytes per pixel, unlike the 4 used above. Source and target must
            // both hold height*width*3 bytes.
            int stride = width * 3;
            for (x = 0; x < height; x++)
            {
                // Row x lands at row height-x-1, so the first row becomes the last.
                Buffer.BlockCopy(data, x * stride,
                         target, (height - x - 1) * stride, stride);
            }
        }
    }
}
