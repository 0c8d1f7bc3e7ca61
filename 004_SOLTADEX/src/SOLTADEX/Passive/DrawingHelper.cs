/*
 * Fits an image size inside a maxLength square with the aspect ratio kept, using a single check:
 * if either side is too big, the longer side becomes maxLength and the other is scaled by
 * truncating integer division.
 */
using System.Drawing;

namespace SOLTADEX.Passive
{
    public static class DrawingHelper
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static Size GetZoomSize(int imgWidth, int imgHeight, int maxLength)
        {
            int ia, ib;
            if (maxLength <= 0)
            {
                return new Size(0, 0);
            }

            ia = imgWidth;
            ib = imgHeight;

            if (imgHeight > maxLength || imgWidth > maxLength)
            {
                bool isWidthMoreThanHeight = imgWidth > imgHeight;
                if (isWidthMoreThanHeight)
                {
                    ia = maxLength;
                    ib = imgHeight * ia / imgWidth;
                }
                else
                {
                    // Equal sides land here. Example: 300x600 with maxLength 150 gives a height of
                    // 150 and a width of 300*150/600 = 75.
                    ib = maxLength;
                    ia = imgWidth * ib / imgHeight;
                }
            }

            return new Size(ia, ib);
        }
    }
}
