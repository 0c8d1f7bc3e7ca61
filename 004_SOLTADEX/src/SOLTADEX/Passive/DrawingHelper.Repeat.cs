/*
 * Shrinks an image size so neither side exceeds maxLength while keeping the width-to-height ratio.
 * It returns the original size when it already fits, and 0x0 when maxLength is not positive.
 * Otherwise the longer side is set to maxLength and the other side is scaled by integer division,
 * which truncates.
 */
using System.Drawing;
using ESBasic;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Passive
{
    public static class DrawingHelper
    {
        /// <summary>
        /// 计算原始图像得到缩放大小
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Size GetZoomSize(int imgWidth, int imgHeight, int maxLength)
        {
            if (maxLength <= 0)//小于等于0
                return new Size(0, 0);
            else
            {
                int zoomImgWidth = imgWidth;
                int zoomImgHeight = imgHeight;
                if (imgWidth <= maxLength && imgHeight <= maxLength)//不需要缩放
                {

                }
                else if (imgWidth > maxLength && imgHeight <= maxLength)//宽度太大
                {
                    zoomImgWidth = maxLength;
                    zoomImgHeight = imgHeight * zoomImgWidth / imgWidth;
                }
                else if (imgWidth <= maxLength && imgHeight > maxLength) //高度太大
                {
                    zoomImgHeight = maxLength;
                    zoomImgWidth = imgWidth * zoomImgHeight / imgHeight;

                }
                else //两者都太大
                {
                    // Both sides exceed the limit, so the longer side decides; with equal sides
                    // the height branch runs and gives a maxLength square. Example: 800x400 with
                    // maxLength 200 gives 200 wide and 400*200/800 = 100 high.
                    if (imgWidth > imgHeight)//已宽度为准
                    {
                        zoomImgWidth = maxLength;
                        zoomImgHeight = imgHeight * zoomImgWidth / imgWidth;
                    }
                    else//以高度为准
                    {
                        zoomImgHeight = maxLength;
                        zoomImgWidth = imgWidth * zoomImgHeight / imgHeight;
                    }
                }

                return new Size(zoomImgWidth, zoomImgHeight);

            }
        }
    }  
}
