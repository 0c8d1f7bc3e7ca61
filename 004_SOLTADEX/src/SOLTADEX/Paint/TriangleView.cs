/*
 * Represents a three-vertex shape on a drawing canvas. The vertex array is the state that gets
 * serialized, and the bounding rectangle and per-vertex drag handles are derived from it.
 * Assigning Points recomputes both derived values, and their getters rebuild them lazily when they
 * are missing. Move and Resize build a candidate vertex set and reject it if any vertex leaves the
 * canvas boundary; otherwise they commit it through Points. DrawOnMoving and DrawOnResizing build
 * the same candidate but only draw a preview. HotPointTest picks the vertex whose handle was hit
 * and returns the resize action that Resize and DrawOnResizing then cast and use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESBasic.Geometry;
using System.Drawing;
using System.ComponentModel;
using Handles;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class TriangleView : BaseView
    {
        /// <summary>
        /// Vertex array, which must hold at least three points because every method reads indexes 0
        /// to 2; unlike the cached fields below, it is not marked NonSerialized.
        /// </summary>
        private Point[] pts;

        #region IView members:

        [Browsable(false)]
        public List<Point> Points
        {
            get
            {
                // Returns a copy, so editing the returned list does not change the shape; changes
                // have to go back through the setter.
                return new List<Point>(pts);
            }
            set
            {
                // Storing the array and recomputing bounds and handles together keeps the cached
                // values in step with the vertices; fewer than three points makes GetHotPoints
                // throw.
                this.pts = value.ToArray();
                this.bounds = GeometryHelper.ComputeBounds(this.pts);
                this.hotPoints = GetHotPoints(this.pts);
            }
        }

        [NonSerialized]
        private Rectangle[] hotPoints; //每个顶点对应的拖动矩形：
        [Browsable(false)]
        public Rectangle[] HotPoints
        {
            get
            {
                // The field is NonSerialized, so it can be null after deserialization and is
                // rebuilt here on first use.
                if (this.hotPoints == null)
                {
                    this.hotPoints = GetHotPoints(this.pts);
                }

                return this.hotPoints;
            }
        }

        [NonSerialized]
        private Rectangle bounds = System.Drawing.Rectangle.Empty;    
        [Browsable(false)]
        public override Rectangle Bounds
        {
            get
            {
                // Rectangle.Empty marks the bounds as not yet computed; a field left at its
                // default value equals Rectangle.Empty and so is recomputed from the vertices
                // here.
                if (this.bounds == System.Drawing.Rectangle.Empty)
                {
                    this.bounds = GeometryHelper.ComputeBounds(this.pts);
                }
                return this.bounds;
            }
        }

        public override Point Center
        {
            // Midpoint of the bounds using integer division: bounds with X=10 and Width=5 give a
            // center X of 12.
            get { return new Point(this.Bounds.X + this.Bounds.Width / 2, this.Bounds.Y + this.Bounds.Height / 2); }
        }

        public override ViewType ViewType
        {
            get { return ViewType.Triangle; }
        }    
    
        #endregion

        public TriangleView()
        {
        }

        public TriangleView(Point[] pts)
        {
            // Going through the setter fills the cached bounds and handles at construction time.
            this.Points = new List<Point>(pts);
        }

        /// <summary>
        /// 返回各个顶点对应的拖动区域
        /// </summary>
        /// <returns></returns>
        private Rectangle[] GetHotPoints(Point[] pts)
        {
            // One drag rectangle per vertex, in vertex order, so handle i matches pts[i] and the
            // index that HotPointTest passes to SinglePointResizeAction.
            Rectangle[] rects = new Rectangle[3];
            rects[0] = HandleHelper.GetHandleBounds(pts[0]);
            rects[1] = HandleHelper.GetHandleBounds(pts[1]);
            rects[2] = HandleHelper.GetHandleBounds(pts[2]);
            return rects;
        }

        public override void Draw(SOLTADEX.Passive.ISysRender g)
        {
            g.DrawPolygon(this.LineColor, this.pts, this.LineWidth, this.LineDash); //画顶点连线
            // The fill follows the outline, and the handles are drawn last, only while the shape
            // is selected.
            g.FillPolygon(this.FilledColor, this.pts);
            if (this.Selected)
            {
                //画拖动矩形
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[0], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[0]);
                //画拖动矩形
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[1], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[1]);
                //画拖动矩形
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[2], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[2]);
            }
        }

        public override bool Contains(Point pt)
        {
            // Hit testing covers the whole triangle area and is delegated to ESBasic's Triangle.
            Triangle tri = new Triangle(this.pts);
            return tri.Contains(pt);
        }

        public override void DrawOnMoving(SOLTADEX.Passive.ISysRender g, System.Drawing.Point start, System.Drawing.Point ptNow)
        {
            // Point is a value type, so these copies can be offset without touching the stored
            // vertices.
            Point[] newPts = new Point[3];
            newPts[0] = this.pts[0];
            newPts[1] = this.pts[1];
            newPts[2] = this.pts[2];

            //计算移动后的形状，检查是否超出边界：
            newPts[0].Offset(ptNow.X - start.X, ptNow.Y - start.Y);    
            newPts[1].Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            newPts[2].Offset(ptNow.X - start.X, ptNow.Y - start.Y);    

            // A drag from (100,100) to (110,95) shifts every vertex by (10,-5); if any shifted
            // vertex falls outside the canvas rectangle, whose right and bottom edges count as
            // outside, no preview is drawn.
            if (this.canvasBoundary.HasValue && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(newPts[0]) || !rect.Contains(newPts[1]) || !rect.Contains(newPts[2]))
                {
                    return; //超出边界就直接返回。
                }
            }

            g.DrawPolygon(this.Color4Moving, newPts, this.LineWidth, this.LineDash); //画顶点连线
        }

        public override void DrawOnResizing(IResizeAction action, SOLTADEX.Passive.ISysRender g, Point ptNow)
        {
            // The cast expects the SinglePointResizeAction type that HotPointTest returns; any
            // other action type throws here.
            SinglePointResizeAction singlePtAction = (SinglePointResizeAction)action;
            Point[] newPts = new Point[3];
            newPts[0] = this.pts[0];
            newPts[1] = this.pts[1];
            newPts[2] = this.pts[2];
            // Only the grabbed vertex follows the pointer, and the other two stay where they are.
            newPts[singlePtAction.SinglePointIndex] = ptNow;

            if (this.canvasBoundary.HasValue && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(newPts[0]) || !rect.Contains(newPts[1]) || !rect.Contains(newPts[2]))
                {
                    return; //超出边界就直接返回。
                }
            }

            g.DrawPolygon(this.Color4Moving, newPts, this.LineWidth, this.LineDash); //画顶点连线
        }

        public override void Move(int deltX, int deltY)
        {
            Point[] newPts = new Point[3];
            newPts[0] = this.pts[0];
            newPts[1] = this.pts[1];
            newPts[2] = this.pts[2];

            newPts[0].Offset(deltX, deltY);     //计算移动后的形状，检查是否超出边界：
            newPts[1].Offset(deltX, deltY);   
            newPts[2].Offset(deltX, deltY);

            if (this.canvasBoundary.HasValue && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(newPts[0]) || !rect.Contains(newPts[1]) || !rect.Contains(newPts[2]))
                {
                    return; //超出边界就直接返回。
                }
            }

            // Committing through the setter refreshes bounds and handles; a move rejected above
            // leaves the shape unchanged and returns nothing to the caller.
            this.Points  = new List<Point>(newPts);
        }

        public override void Resize(IResizeAction action, System.Drawing.Point ptNow)
        {
            SinglePointResizeAction singlePtAction = (SinglePointResizeAction)action;
            Point[] newPts = new Point[3];
            newPts[0] = this.pts[0];
            newPts[1] = this.pts[1];
            newPts[2] = this.pts[2];
            newPts[singlePtAction.SinglePointIndex] = ptNow;

            if (this.canvasBoundary.HasValue && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(newPts[0]) || !rect.Contains(newPts[1]) || !rect.Contains(newPts[2]))
                {
                    return; //超出边界就直接返回。
                }
            }

            // A resize is committed the same way and is dropped silently if any vertex would leave
            // the canvas.
            this.Points = new List<Point>(newPts);
        }

        public override IResizeAction HotPointTest(Point pt)
        {
            // Handles are tested from vertex 0 upward, so where handles overlap the lowest index
            // wins; null means the point hit no handle.
            if (this.HotPoints[0].Contains(pt))
            {
                return new SinglePointResizeAction(this, 0);
            }
            else if (this.HotPoints[1].Contains(pt))
            {
                return new SinglePointResizeAction(this, 1);
            }
            else if (this.HotPoints[2].Contains(pt))
            {
                return new SinglePointResizeAction(this, 2);
            }
            else
            {
                return null;
            }
        }
    }
}
