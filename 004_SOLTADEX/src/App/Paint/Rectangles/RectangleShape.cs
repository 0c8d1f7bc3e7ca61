/*
 * A rectangle drawing tool. Each rubber update first runs the base handling for the previous
 * rubber, then builds a rectangle from the anchor point and the current point. If that rectangle
 * is large enough, it registers a RectangleView with the tool's line and fill style and ends the
 * rubber.
 */
using System.Drawing.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using SOLTADEX.Passive;
using SOLTADEX.Paint;


namespace App.Paint.Rectangles
{
    class RectangleShape : DrawingToolBase
    {

        public RectangleShape(IPage parent, IPaintPanel holder)
            : base(parent, holder)
        {
        }

        //////////////////////////// IFigure  /////////////////////
        public override void PaintRubber(Point xy)
        {
            //1. draw the previous rubber.
            base.PaintRubber(xy);

            //2. draw new rubber
            Rectangle rubberRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.LocationPoint, xy);
            // A rectangle narrower or shorter than 10 pixels is dropped: the host is still
            // refreshed, but no view is added and the rubber is not ended.
            if (rubberRect.Width < 10 || rubberRect.Height < 10)
            {
                ScreenHost.Refresh();
                return;
            }

            RectangleView view = new RectangleView(rubberRect);
            view.LineColor = LineColor;
            view.LineWidth = LineWidth;
            view.FilledColor = FilledColor;
            view.LineDash = LineDash;

            ViewRegistry.NewView(view);
            ScreenHost.Refresh();
            EndRubber();
        }
    }
}
