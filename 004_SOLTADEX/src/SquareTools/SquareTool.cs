/*
 * Turns a drag into a square view. While the drag is in progress, Draw outlines the square spanned
 * by the start and end points. On release a square under 10 on a side is dropped after a refresh.
 * Otherwise a styled SquareView is added to the page and the points are reset.
 */
using ESBasic.Geometry;
using SOLTADEX.Paint;
using System.Drawing;
using SOLTADEX.Passive;

namespace SquareTools
{
    //正方形
    class SquareTool : ViewBases.ToolBase
    {
        public SquareTool(SOLTADEX.Paint.IPage page, SOLTADEX.Paint.IPaintPanel panelMediator)
            :base(page, panelMediator)
        {
        }

        public override void OnMouseUp(Point pDown)
        {
            base.OnMouseUp(pDown);
            Rectangle defRec = GeometryHelper.CreateSquare(this.startPoint, pDown);
            if (defRec.Width < 10 || defRec.Height < 10)
            {
                this.paintPanel.Refresh();
                return;
            }

            // SquareView takes only the top-left corner and one side, so the side comes from Width
            // alone.
            SquareView view = new SquareView(new Point(defRec.Left, defRec.Top), defRec.Width);
            view.LineColor = LineColor;
            view.LineWidth = LineWidth;
            view.LineDash = LineDash;
            view.FilledColor = FilledColor;
            this.page.NewView(view);

            this.paintPanel.Refresh();
            this.ResetPoints();
        }

        public override void Draw(ISysRender sysRender)
        {
            // Draw shows only the outline, with line color, width and dash but no fill, and only
            // while isDirty is set.
            if (this.isDirty)
            {
                sysRender.DrawRectangle(this.LineColor, GeometryHelper.CreateSquare(this.startPoint, this.endPoint), this.LineWidth, this.LineDash);
            }
        }

        internal static bool AllowsResize()
        {
            return true;
        }

        internal static bool AllowsRotate()
        {
            return false;
        }

    }
}
