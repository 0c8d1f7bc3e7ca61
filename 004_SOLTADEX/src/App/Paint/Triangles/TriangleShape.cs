/*
 * A triangle drawing tool. Rubber updates compute a triangle from the anchor and the current
 * point. When every side is long enough, the tool adds a styled TriangleView and ends the rubber.
 * Once placed, Render draws the same triangle as a polygon outline. GetPoints supplies the
 * geometry for both paths.
 */
using System;
using System.Drawing.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using SOLTADEX.Passive;

using SOLTADEX.Paint;

namespace App.Paint.Triangles
{
    class TriangleShape : DrawingToolBase
    {
        public TriangleShape(IPage parent, IPaintPanel holder)
            : base(parent, holder)
        {
        }

        //////////////////////////// IFigure  /////////////////////
        public override void PaintRubber(Point xy)
        {
            //1. draw the previous rubber.
            base.PaintRubber(xy);

            //2. draw new rubber
            Point[] totalPoints = GetPoints(this.LocationPoint, xy);
            // These are the Manhattan lengths of the three sides. A triangle with any side under 6
            // is not added. Like the rectangle tools, this return still refreshes the host.
            int delax = Math.Abs(totalPoints[0].X - totalPoints[1].X) + Math.Abs(totalPoints[0].Y - totalPoints[1].Y);
            int delax2 = Math.Abs(totalPoints[0].X - totalPoints[2].X) + Math.Abs(totalPoints[0].Y - totalPoints[2].Y);
            int delax3 = Math.Abs(totalPoints[2].X - totalPoints[1].X) + Math.Abs(totalPoints[2].Y - totalPoints[1].Y);
            if (delax < 6 || delax2 < 6 || delax3 < 6)
            {
                ScreenHost.Refresh();
                return;
            }

            TriangleView view = new TriangleView(totalPoints);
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
            // The loop body runs at most once; break serves as an early exit when the tool is not
            // placed.
            while (true)
            {
                if (false == IsPlaced) break;
                Point[] points = GetPoints(LocationPoint, EndPoint);
                render.DrawPolygon(LineColor, points, LineWidth, LineDash);
                break;
            }
        }

        //p1:LocationPoint, p2=XY. so it is in absolute coordinate
        private Point[] GetPoints(Point p1, Point p2)
        {
            int y2;
            int y3;
            // The base goes on the larger Y, which is lower on screen, and the apex goes on the
            // smaller Y. The triangle therefore points up whichever way the drag goes.
            if (p2.Y >= p1.Y)
            {
                y2 = p2.Y;
                y3 = p1.Y;
            }
            else
            {
                y2 = p1.Y;
                y3 = p2.Y;
            }

            Point[] ps = new Point[3];
            ps[0] = new Point(p1.X, y2);
            ps[1] = new Point(p2.X, y2);
            // The apex X is the integer midpoint of the base. For p1=(10,50) and p2=(31,20), the
            // points are (10,50), (31,50) and (20,20).
            ps[2] = new Point((p1.X + p2.X) / 2, y3);

            return ps;
        }
    }
}
