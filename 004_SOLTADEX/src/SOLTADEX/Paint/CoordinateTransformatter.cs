/*
 * Converts between on-screen coordinates and stored drawing coordinates using a zoom factor and
 * two scroll offsets. Translate goes from screen to stored: it divides by Scale, then adds the
 * negated scroll offset. AntiTranslate goes the other way: it adds the scroll values first, then
 * multiplies by Scale. The negated offset is cached and cleared whenever either scroll value is
 * set.
 */
using System.Drawing;
using SOLTADEX.Passive;
using ESBasic;
using ESBasic.Geometry;

namespace SOLTADEX.Paint
{
    public class CoordinateTransformatter
    {
        /// <summary>
        /// Translate divides 1 by this value, so a Scale of zero gives an infinite factor.
        /// </summary>
        private float scale = 1f;                       //缩放比例
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        #region 滚动条
        /// <summary>
        /// 水平滚动条的值。
        /// </summary>
        private int hScrollValue = 0;
        public int HScrollValue
        {
            get { return hScrollValue; }
            set { hScrollValue = value; this.negativeScrollPosition = null; }
        }
        /// <summary>
        /// 垂直滚动条的值。
        /// </summary>
        private int vScrollValue = 0;
        public int VScrollValue
        {
            get { return vScrollValue; }
            set { vScrollValue = value; this.negativeScrollPosition = null; }
        }

        /// <summary>
        /// Holds the cached (-hScrollValue, -vScrollValue). Null marks it stale, and the getter
        /// rebuilds it on the next read.
        /// </summary>
        private Point? negativeScrollPosition = null;
        public Point NegativeScrollPosition
        {
            get
            {
                if (!negativeScrollPosition.HasValue)
                {
                    negativeScrollPosition = new Point(-hScrollValue, -vScrollValue);
                }

                return negativeScrollPosition.Value;
            }
        }
        #endregion



        /// <summary>
        /// 将界面上的一个实时坐标点转化为用于存储的规范化数据点。考虑了缩放+滚动条。
        /// </summary>
        public Point Translate(Point pt)
        {
            Point result = pt;

            result = GeometryHelper.MultiplePoint(result, 1 / this.Scale);

            // The scroll is removed after the scale step, so it is applied in stored units,
            // mirroring AntiTranslate.
            result.Offset(this.NegativeScrollPosition);

            return result;
        }

        /// <summary>
        /// 将界面上的一个实时坐标矩形转化为用于存储的规范化数据矩形。
        /// </summary>
        public Rectangle Translate(Rectangle rect)
        {
            Rectangle result = rect;

            result = GeometryHelper.MultipleRectangle(result, 1 / this.Scale);

            result.Offset(this.NegativeScrollPosition);

            return result;
        }

        /// <summary>
        /// 将一个存储的数值点转化为界面上实时的坐标点。
        /// </summary>
        public Point AntiTranslate(Point pt)
        {
            Point result = pt;

            // Order matters here: the scroll is added in stored units before scaling. Stored
            // (110,70) with scroll (100,50) becomes (210,120), and only then is Scale applied.
            result.Offset(hScrollValue, vScrollValue);

            result = GeometryHelper.MultiplePoint(result, this.Scale);

            return result;
        }

        /// <summary>
        /// 将一个存储的数值矩形转化为界面上实时绘制的坐标矩形。
        /// </summary>
        public Rectangle AntiTranslate(Rectangle rect)
        {
            Rectangle result = rect;

            // Offset moves only the location. The scale step after it then applies to the shifted
            // rectangle.
            result.Offset(hScrollValue, vScrollValue);

            result = GeometryHelper.MultipleRectangle(result, this.Scale);


            return result;
        }
    }
}
