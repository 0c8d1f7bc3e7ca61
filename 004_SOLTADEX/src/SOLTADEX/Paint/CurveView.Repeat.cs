/*
 * A curve shape kept as a set of control points. Setting Points copies them into an array and
 * recomputes the inherited bounding rectangle, and Move goes through that setter so the rectangle
 * stays in step after a shift. Hit testing looks only at the control points, and drawing passes
 * them to the renderer as a curve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SOLTADEX.Passive;
using System.Linq;
using System.ComponentModel;
using ESBasic.Geometry;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 曲线
    /// </summary>
    [Serializable]
    public class CurveView : BaseRectangleView
    {
        private Point[] points;


        #region 属性
        public override ViewType ViewType
        {
            get { return ViewType.Curve; }
        }

        [Browsable(false)]
        public List<Point> Points//控制点
        {
            get
            {
                // Returns a copy, so editing the returned list does not change the curve; assign
                // Points to apply a change.
                return new List<Point>(this.points);
            }
            set
            {
                points = value.ToArray();
                base.Rectangle = GeometryHelper.ComputeBounds(points);
            }
        }
        #endregion 属性

        #region 方法
        public override bool Contains(Point pt)
        {
            for(int i =0;i<this.points.Length;i++)
            {
                Point point = points[i];
                // A hit needs a Manhattan distance under 5 to some control point: point (10,10)
                // with pt (12,12) gives 4, a hit, while (13,12) gives 5, a miss.
                if (Math.Abs(point.X - pt.X) + Math.Abs(point.Y - pt.Y) < 5)
                {
                    return true;
                }
            }
            return false;
        }

        public override void Draw(ISysRender g)
        {
            g.DrawCurve(LineColor, points, LineWidth, LineDash);
            DrawBoundaryOnSelected(g);
        }

        public override void Move(int deltX, int deltY)
        {
            if (this.canvasBoundary != null && this.CheckBoundary)//需要检查越界
            {
                Point[] temp = new Point[this.points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    Point pt = points[i];
                    temp[i] = new Point(pt.X + deltX, pt.Y + deltY);
                }
                Rectangle rect = this.canvasBoundary.Value;
                // If the shifted bounds would leave the canvas boundary, the whole move is
                // rejected and every point stays where it was.
                if (!rect.Contains(GeometryHelper.ComputeBounds(temp)))
                {
                    return;
                }
            }
            for (int i = 0; i < points.Length; i++)
            {
                Point pt = points[i];
                points[i] = new Point(pt.X + deltX, pt.Y + deltY);
            }
            // Going through the setter recomputes Rectangle from the moved points.
            Points = new List<Point>(points);
        }
        #endregion 方法
    }
}
