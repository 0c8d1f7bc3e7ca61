/*
 * Turns a press-and-release drag into a rectangle view. On release the two points span a
 * rectangle; one under 10 in width or height is dropped after a refresh. Otherwise it gets the
 * tool's fill and line style, goes onto the page, and the points are reset. The static flags allow
 * resizing but not rotation.
 */
using System.Drawing;
using SOLTADEX.Paint;
using ESBasic.Geometry;

namespace RectangleTools
{
    //矩形
    class RectangleTool: ViewBases.ToolBase
    {
        public RectangleTool(IPage page, IPaintPanel panelMediator):base(page, panelMediator)
        {
        }

        public override void OnMouseUp(Point pDown)
        {
            base.OnMouseUp(pDown);
            Rectangle rec = GeometryHelper.CreateRectangle(this.startPoint, pDown);
            // A 30 by 8 drag fails here, so it only refreshes, with no view added and no
            // ResetPoints call.
            if(rec.Width < 10 || rec.Height < 10)
            {
                this.paintPanel.Refresh();
                return;
            }

            RectangleView view = new RectangleView(rec);                
            view.FilledColor = this.FilledColor;
            view.LineColor = this.LineColor;
            view.LineWidth = this.LineWidth;            
            view.LineDash = this.LineDash;

            this.page.NewView(view);
            this.paintPanel.Refresh();
            this.ResetPoints();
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
