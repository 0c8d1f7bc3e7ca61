/*
 * A serializable triangle shape for the drawing canvas, stored as three vertices. Setting Points
 * recomputes the cached bounds and grip rectangles; after deserialization those caches are rebuilt
 * lazily by the Bounds and HotPoints getters. HotPointTest turns a hit grip into a
 * SinglePointResizeAction whose index DrawOnResizing and Resize use to replace that one vertex.
 * Move and Resize edit a copy of the vertices and commit it through the Points setter only if the
 * canvas boundary check passes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ESBasic;
using ESBasic.Geometry;
using SOLTADEX.Passive;
using SOLTADEX.Paint;
using App.Handles;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class TriangleView : BaseView
    {
        /// <summary>
        /// Indexes 0 to 2 are read everywhere, so this must hold at least three points before
        /// drawing, hit testing, moving or resizing.
        /// </summary>
        private Point[] points = null;//三个点。
        
        /// <summary>
        /// Not serialized, so it is null after deserialization until HotPoints rebuilds it.
        /// </summary>
        [NonSerialized]//热点.
        private Rectangle[] hotPoints;

        /// <summary>
        /// Rectangle.Empty is the default after deserialization and means "not computed yet" to the
        /// Bounds getter.
        /// </summary>
        [NonSerialized]
        private Rectangle bounds = Rectangle.Empty;

        [System.ComponentModel.Browsable(false)]
        public List<Point> Points
        {
            get
            {
                // Returns a copy, so editing the returned list does not change the shape; changes
                // must go back through the setter.
                return new List<Point>(this.points);
            }
            set
            {
                // Bounds and grips are rebuilt here so they always match the new vertices; fewer
                // than three points makes CreateHotPoints throw.
                this.points = value.ToArray();
                this.bounds = GeometryHelper.ComputeBounds(this.points);
                this.hotPoints = this.CreateHotPoints(this.points);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Rectangle[] HotPoints
        {
            get
            {
                // Runs at most once, because CreateHotPoints never returns null.
                while (this.hotPoints == null)
                {
                    this.hotPoints = this.CreateHotPoints(this.points);
                }
                return this.hotPoints;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override Rectangle Bounds
        {
            get
            {
                if (this.bounds == Rectangle.Empty)
                {
                    this.bounds = GeometryHelper.ComputeBounds(this.points);
                }
                return this.bounds;
            }
        }

        public override Point Center
        {
            get
            {
                // Integer division truncates: bounds X=10, Width=21 gives a center X of 10+10=20.
                return new Point(this.Bounds.X + this.Bounds.Width / 2, this.Bounds.Y + this.Bounds.Height / 2);
            }
        }

        public override ViewType ViewType
        {
            get
            {
                return ViewType.Triangle;
            }
        }


        public TriangleView()
            : base()
        {
        }

        /// <summary>
        /// Grip i is built around vertex i, and HotPointTest relies on that index match to pick the
        /// vertex to resize.
        /// </summary>
        private Rectangle[] CreateHotPoints(Point[] pts)
        {
            Rectangle[] hots = new Rectangle[3];
            hots[0] = HandleBounds.GetGripRect(pts[0]);
            hots[1] = HandleBounds.GetGripRect(pts[1]);
            hots[2] = HandleBounds.GetGripRect(pts[2]);
            return hots;
        }

        #region Override
        public override void Draw(ISysRender g)
        {
            g.DrawPolygon(this.LineColor, this.points, this.LineWidth, this.LineDash);
            g.FillPolygon(this.FilledColor, this.points);
            // Grips are drawn after the polygon, so they appear over it.
            if (this.Selected)
            {
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[0], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[0]);
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[1], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[1]);
                g.DrawEllipse(this.Color4HotPoint, this.HotPoints[2], 1f, false);
                g.FillEllipse(this.Color4HotPoint, this.HotPoints[2]);
            }
        }

        public override bool Contains(Point pt)
        {
            Triangle tr = new Triangle(this.points);
            return tr.Contains(pt);
        }

        public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
        {
            Point[] pts = new Point[3];
            pts[0] = this.points[0];
            pts[1] = this.points[1];
            pts[2] = this.points[2];
            // Point is a struct, so Offset changes only the copies. Example: start (5,5), ptNow
            // (8,3) shifts every vertex by (3,-2).
            pts[0].Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            pts[1].Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            pts[2].Offset(ptNow.X - start.X, ptNow.Y - start.Y);

            // If any shifted vertex leaves the canvas, the preview is skipped entirely rather than
            // clamped.
            if (this.canvasBoundary != null && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(pts[0]) || !rect.Contains(pts[1]) || !rect.Contains(pts[2]))
                {
                    return;
                }
            }

            g.DrawPolygon(Color4Moving, pts, this.LineWidth, this.LineDash);
        }

        public override void DrawOnResizing(IResizeAction action, ISysRender g,Point ptNow)
        {
            Point[] pts = new Point[3];
            pts[0] = this.points[0];
            pts[1] = this.points[1];
            pts[2] = this.points[2];

            // Throws InvalidCastException for any other action type; the index from HotPointTest
            // is 0, 1 or 2.
            SinglePointResizeAction single = (SinglePointResizeAction)action;
            // Only the dragged vertex follows the pointer; the other two stay put.
            pts[single.SinglePointIndex] = ptNow;

            if (this.canvasBoundary != null && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(pts[0]) || !rect.Contains(pts[1]) || !rect.Contains(pts[2]))
                {
                    return;
                }
            }

            g.DrawPolygon(Color4Moving, pts, this.LineWidth, this.LineDash);
        }

        public override void Move(int deltX,int deltY)
        {
            Point[] pts = new Point[3];
            pts[0] = this.points[0];
            pts[1] = this.points[1];
            pts[2] = this.points[2];

            pts[0].Offset(deltX, deltY);
            pts[1].Offset(deltX, deltY);
            pts[2].Offset(deltX, deltY);

            // A move that would put any vertex outside the canvas is ignored, leaving the triangle
            // where it was.
            if (this.canvasBoundary != null && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(pts[0]) || !rect.Contains(pts[1]) || !rect.Contains(pts[2]))
                {
                    return;
                }
            }

            // Committing through the setter refreshes bounds and grips for the new position.
            this.Points = new List<Point>(pts);
        }

        public override void Resize(IResizeAction action, Point ptNow)
        {
            Point[] pts = new Point[3];
            pts[0] = this.points[0];
            pts[1] = this.points[1];
            pts[2] = this.points[2];
            SinglePointResizeAction single = (SinglePointResizeAction)action;
            // Replaces only the grabbed vertex, matching the preview drawn by DrawOnResizing.
            pts[single.SinglePointIndex] = ptNow;

            if (this.canvasBoundary != null && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(pts[0]) || !rect.Contains(pts[1]) || !rect.Contains(pts[2]))
                {
                    return;
                }
            }

            // Commits the reshaped triangle and rebuilds its caches through the setter.
            this.Points = new List<Point>(pts);
        }

        public override IResizeAction HotPointTest(Point pt)
        {
            // Grips are tested in order 0, 1, 2, so where grips overlap the lower index wins; null
            // means no grip was hit.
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
        #endregion
    }
}
