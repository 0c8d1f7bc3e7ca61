/*
 * A square drawing tool that works like the rectangle tool. A rubber update builds a square from
 * the anchor and the current point, adds a styled SquareView when both sides reach 10 pixels, and
 * ends the rubber. While shown, the tool also renders itself as a square outline between its
 * location and end points.
 */
using System.Drawing.Design;
using System.Drawing;
using System.Drawing.Drawing2D;

using SOLTADEX.Passive;
using ESBasic.Geometry;

using SOLTADEX.Paint;

namespace App.Paint.Squares
{
    class SquareShape : DrawingToolBase
    {

        public SquareShape(IPage parent, IPaintPanel holder)
            : base(parent, holder)
        {
        }

        //////////////////////////// IFigure  /////////////////////
        public override void PaintRubber(Point xy)
        {
            //1. draw the previous rubber.
            base.PaintRubber(xy);

            //2. draw new rubber
            Rectangle rubberRect = ESBasic.Geometry.GeometryHelper.CreateSquare(this.LocationPoint, xy);
            if (rubberRect.Width < 10 || rubberRect.Height < 10)
            {
                ScreenHost.Refresh();
                return;
            }

            // SquareView is given only the top-left corner and the width, which it uses as the
            // side length.
            SquareView view = new SquareView(new Point(rubberRect.Left, rubberRect.Top), rubberRect.Width);
            view.LineColor = LineColor;
            view.LineWidth = LineWidth;
            view.FilledColor = FilledColor;
            view.LineDash = LineDash;

            ViewRegistry.NewView(view);
            ScreenHost.Refresh();
            EndRubber();
        }


        public override void Render(ISysRender render)
        {
            if (!IsShown)
            {
                return;
            }

            // Only the outline is drawn here; FilledColor is not passed to the renderer.
            Rectangle absoluteRect = ESBasic.Geometry.GeometryHelper.CreateSquare(LocationPoint, EndPoint);
            render.DrawRectangle(LineColor, absoluteRect, LineWidth, LineDash);
        }
    }
}
