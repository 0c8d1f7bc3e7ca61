/*
 * Data contract for resizing one view: a rectangle hot point is dragged to the end coordinates
 * EndX and EndY.
 */
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    public class ResizeRectPointViewContract : IBaseContract
    {
        public string DestID { get; set; }

        public string ViewID { get; set; }

        public RectHotPointPosition PointPosition { get; set; }

        public int EndX { get; set; }

        public int EndY { get; set; }
    }
}
