/*
 * Static helpers for raw pixel buffers that store rows one after another with no padding between
 * rows. They copy a rectangle into or out of a larger image, rotate by quarter turns, and flip
 * rows. CopyRegion and Rotate use 4 bytes per pixel, and Rotate builds its output through the
 * private CopyPixel. MirrorRows uses 3 bytes per pixel. No method checks buffer lengths, so
 * callers must pass arrays large enough for the given dimensions.
 */
using System;
using System.Drawing;
using SOLTADEX;

namespace Conversion
{
    /// <summary>
    /// 一些内部使用的图像处理API。
    /// </summary>
    internal class ImageTransformer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CopyRegion(bool isSource, Size fullSize, byte[] fullBuff, Rectangle rect, byte[] partBuff)
        {
            // Bytes in one row of the region; the part buffer holds exactly this many bytes per
            // row, packed.
            int num = rect.Width * 4;
            for (int i = 0; i < rect.Height; i++)
            {
                // Start of region row i in the full image. With full width 100 and the rect at
                // X=10, Y=5, row 0 starts at (5*100+10)*4 = 2040.
                int srcOffset = ((rect.Y + i) * fullSize.Width + rect.X) * 4;
                // True copies from the full image into the part buffer; false writes the part
                // buffer back into the full image at the same place.
                if (isSource)
                {

                    Buffer.BlockCopy(fullBuff, srcOffset, partBuff, i * rect.Width * 4, num);
                }
                else
                {
                    Buffer.BlockCopy(partBuff, i * rect.Width * 4, fullBuff, srcOffset, num);
                }
            }
        }


        /// <summary>
        /// 按顺时针方向，把图像转过一个角度。
        /// </summary>
        /// <param name="orgBuff">原始点阵，bgra排列的顺序。</param>
        /// <param name="orgWidth">原始点阵的宽度。</param>
        /// <param name="orgHeight">原始点阵的高度。</param>
        /// <param name="angle">角度。</param>
        /// <returns>经过了变化的图片点阵。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] Rotate(byte[] orgBuff, int orgWidth, int orgHeight, RotateAngle angle)
        {
            byte[] result = null;
            switch (angle)
            {
                // R0 returns the input array itself, not a copy, so writes to the result also
                // change orgBuff.
                case RotateAngle.R0:
                    result = orgBuff;
                    break;
                case RotateAngle.R90:
                // Values not listed use the R90 mapping.
                default:
                    result = new byte[orgWidth * orgHeight * 4];
                    for (int j = 0; j < orgWidth; j++)
                    {
                        for (int i = 0; i < orgHeight; i++)
                        {
                            // Output row j, column i takes source row i, column orgWidth-j-1, so
                            // the output is orgHeight wide and orgWidth tall. For a 3-wide, 2-tall
                            // source, output pixel (0,0) comes from source row 0, column 2.
                            CopyPixel(result, orgHeight, j, i, orgBuff, orgWidth, i, orgWidth - j - 1);
                        }
                    }
                    break;
                case RotateAngle.R180:
                    result = new byte[orgWidth * orgHeight * 4];
                    for (int i = 0; i < orgHeight; i++)
                    {
                        for (int j = 0; j < orgWidth; j++)
                        {
                            // Same size as the source; each pixel comes from the point mirrored on
                            // both axes, so (0,0) takes (orgHeight-1, orgWidth-1).
                            CopyPixel(result, orgWidth, i, j, orgBuff, orgWidth, orgHeight - i - 1, orgWidth - j - 1);
                        }
                    }
                    break;
                case RotateAngle.R270:
                    result = new byte[orgWidth * orgHeight * 4];
                    for (int j = 0; j < orgWidth; j++)
                    {
                        for (int i = 0; i < orgHeight; i++)
                        {
                            // Output row j, column i takes source row orgHeight-i-1, column j,
                            // also giving an orgHeight-wide output, with the mapping opposite to
                            // the R90 branch.
                            CopyPixel(result, orgHeight, j, i, orgBuff, orgWidth, orgHeight - i - 1, j);
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// 将一个点阵写入另一个点阵内。
        /// </summary>
        /// <param name="des">目标点阵。</param>
        /// <param name="desWidth">目标点阵宽度。</param>
        /// <param name="w">目标偏移量。</param>
        /// <param name="h">目标偏移量。</param>
        /// <param name="src">原始点阵。</param>
        /// <param name="srcWidth">原始点阵宽度。</param>
        /// <param name="w1">原始偏移量。</param>
        /// <param name="h1">原始偏移量。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CopyPixel(byte[] des, int desWidth, int w, int h, byte[] src, int srcWidth, int w1, int h1)
        {
            // w and h select the row and column in des, w1 and h1 the row and column in src, and
            // all four bytes of the pixel are copied in order.
            des[w * desWidth * 4 + h * 4] = src[w1 * srcWidth * 4 + h1 * 4];
            des[w * desWidth * 4 + h * 4 + 1] = src[w1 * srcWidth * 4 + h1 * 4 + 1];
            des[w * desWidth * 4 + h * 4 + 2] = src[w1 * srcWidth * 4 + h1 * 4 + 2];
            des[w * desWidth * 4 + h * 4 + 3] = src[w1 * srcWidth * 4 + h1 * 4 + 3];
        }


        /// <summary>
        /// 将图像上下翻转。
        /// </summary>
        /// <param name="src">原始图像点阵。</param>
        /// <param name="width">图像宽度。</param>
        /// <param name="height">图像高度。</param>
        /// <param name="dest">目标图像点阵。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MirrorRows(byte[] src, int width, int height, byte[] dest)
        {
            // A row here is width*3 bytes, 3 bytes per pixel, unlike the 4-byte pixels used by the
            // other methods.
            int num = width * 3;
            for (int i = 0; i < height; i++)
            {
                // Row i goes to row height-i-1, so with height 4, row 0 lands in row 3.
                Buffer.BlockCopy(src, i * num, dest, (height - i - 1) * num, num);
            }
        }
    }
}
