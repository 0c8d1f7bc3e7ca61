/*
 * Turns a drag into an upright triangle. GetPoints puts the base along the lower edge of the
 * dragged box and the apex at the horizontal middle of its upper edge. Draw outlines that shape
 * between the start and end points once isFinished is set. On release the points are checked
 * against a minimum side size. A triangle that passes becomes a styled TriangleView on the page,
 * and the points are reset.
 */
using System;
using ESBasic.Geometry;
using SOLTADEX.Paint;
using System.Drawing;
using SOLTADEX.Passive;

namespace TriangleTools
{
    //三角形
    class TriangleTool : ViewBases.ToolBase
    {
        public TriangleTool(SOLTADEX.Paint.IPage page, SOLTADEX.Paint.IPaintPanel panelMediator)
            :base(page, panelMediator)
        {

        }
        public override void Draw(ISysRender sysRender)
        {
            if (this.isFinished)
            {
                Point[] ps = this.GetPoints(this.startPoint, this.endPoint);

                sysRender.DrawPolygon(this.LineColor, ps, this.LineWidth, this.LineDash);
            }
        }
        public override void OnMouseUp(Point pDown)
        {
            base.OnMouseUp(pDown);
            Point[] ps = this.GetPoints(this.startPoint, pDown);

            //确保足够大
            int d1 = System.Math.Abs(ps[0].X - ps[1].X) + System.Math.Abs(ps[0].Y - ps[1].Y);
            // Side sizes are |dx|+|dy|, not true lengths. A drag from (0,0) to (20,30) gives
            // points (0,30), (20,30) and (10,0), so d1=20, d2=40 and d3=40.
            int d2 = System.Math.Abs(ps[0].X - ps[2].X) + System.Math.Abs(ps[0].Y - ps[2].Y);
            int d3 = System.Math.Abs(ps[2].X - ps[1].X) + System.Math.Abs(ps[2].Y - ps[1].Y);

            // If any side is under 6 nothing is added; like the other tools, the panel is still
            // refreshed.
            if (d1 < 6 || d2 < 6 || d3 < 6)
            {
                this.paintPanel.Refresh();
                return;
            }
            
            TriangleView triView = new TriangleView(ps);
        
            triView.LineColor = LineColor;
            triView.LineWidth = LineWidth;
            triView.LineDash = this.LineDash;
            triView.FilledColor = FilledColor;
            
            this.page.NewView(triView);
            this.paintPanel.Refresh();
            this.ResetPoints();
        }

        /// <summary>
        /// h takes the smaller Y (top) and v the larger (bottom), so the drag direction does not
        /// matter. For down (40,10) and current (0,50), h=10 and v=50, giving (40,50), (0,50) and
        /// (20,10). The apex X is truncated by integer division, so 1 and 4 give 2.
        /// </summary>
        private Point[] GetPoints(Point downPoint, Point currentPoint)
        {
            int h;
            int v;

            if (currentPoint.Y >= downPoint.Y)
            {
                h = downPoint.Y;
                v = currentPoint.Y;
            }
            else
            {
                h = currentPoint.Y;
                v = downPoint.Y;
            }
                        
            Point[] ps = new Point[3];
            ps[0] = new Point(downPoint.X, v);
            ps[1] = new Point(currentPoint.X, v);
            ps[2] = new Point((downPoint.X + currentPoint.X)/2, h);
            
            return ps;
        }

        /// <summary>
        /// Resizing is allowed; rotation, below, is not.
        /// </summary>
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
