using ESBasic.Geometry;
using System.Drawing;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 坐标转换器
    /// </summary>
    public class CoordinateTransformatter
    {
        /// <summary>
        /// 缩放（Zoom）
        /// </summary>
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        private float scale = 1;

        /// <summary>
        /// 水平滚动的值
        /// </summary>
        public int HScrollValue
        {
            get { return hScrollValue; }
            set
            {
                hScrollValue = value;
                // Drops the cached negative position so the next read rebuilds it from the new
                // scroll value.
                this.negativeScrollPosition = null;
            }
        }
        private int hScrollValue;

        /// <summary>
        /// 垂直滚动的值
        /// </summary>
        public int VScrollValue
        {
            get { return vScrollValue; }
            set
            {
                vScrollValue = value;
                // Drops the cached negative position so the next read rebuilds it from the new
                // scroll value.
                this.negativeScrollPosition = null;
            }
        }
        private int vScrollValue;

        /// <summary>
        /// 滚动条位置的负值
        /// </summary>
        public Point NegativeScrollPosition
        {
            get
            {
                // Built lazily and cached until either scroll value changes.
                if (!this.negativeScrollPosition.HasValue)
                {
                    this.negativeScrollPosition = new Point(-this.hScrollValue, -this.vScrollValue);
                }

                return this.negativeScrollPosition.Value;
            }
        }
        private Point? negativeScrollPosition;

        /// <summary>
        /// 转换成外界的坐标体系
        /// </summary>
        public Rectangle Translate(Rectangle rect)
        {
            Rectangle rectNew = rect;
            // Divides by Scale first, then removes the scroll, the reverse of AntiTranslate; Scale
            // must not be zero. E.g. scroll (100,50), Scale 2, rectangle at (420,240) becomes
            // (210,120), then (110,70).
            rectNew = GeometryHelper.MultipleRectangle(rectNew, 1 / this.Scale);
            rectNew.Offset(this.NegativeScrollPosition);

            return rectNew;
        }

        /// <summary>
        /// 转换成内部的坐标体系
        /// </summary>
        public Point AntiTranslate(Point pt)
        {
            Point ptNew = pt;
            // Reads the scroll fields directly, not the cache; e.g. point (10,20), scroll
            // (100,50), Scale 2 gives (110,70), then (220,140).
            ptNew.Offset(this.hScrollValue, this.vScrollValue);
            ptNew = GeometryHelper.MultiplePoint(ptNew, this.Scale);

            return ptNew;
        }
    }
}
