using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace SOLTADEX.Paint
{
	/// <summary>
	/// This class provide function for editting curve view.
	/// </summary>
	[Serializable()]
	public class CurveView : BaseRectangleView
	{
		/// <summary>
		/// all points of this view's track
		/// </summary>
		private Point[] points;

		public CurveView()
		{
		}

		public CurveView(Point[] points) : base(ESBasic.Geometry.GeometryHelper.ComputeBounds(points), false)
		{
			this.points = points;
		}

		public override ViewType ViewType
		{
			get
			{
				return ViewType.Curve;
			}
		}

		[Browsable(false)]
		public List<Point> Points
		{
			get
			{
				return new List<Point>(this.points);
			}
			set
			{
				this.points = value.ToArray();

				this.Rectangle = ESBasic.Geometry.GeometryHelper.ComputeBounds(this.points);
			}
		}

		/// <summary>
		/// the view contains a point if the point lies within 5 pixels of one of the view's points.
		/// </summary>
		public override bool Contains(Point pt)
		{
			foreach (Point s in points)
			{
				// Distance is measured as |dx| + |dy| and must be under 5. An offset of (2,2)
				// gives 4 and hits, while (3,2) gives 5 and misses. With no points, nothing
				// matches.
				if (Math.Abs(s.X - pt.X) + Math.Abs(s.Y - pt.Y) < 5)
				{
					return true;
				}
			}

			return false;
		}

		public override void Draw(SOLTADEX.Passive.ISysRender g)
		{
            g.DrawCurve(this.LineColor, this.points, this.LineWidth, this.LineDash);

			DrawBoundaryOnSelected(g);
		}

		public override void Move(int deltX, int deltY)
		{
			Point[] tmpPts = new Point[this.points.Length];
			for (int i = 0; i < this.points.Length; ++i)
			{
				// Point is a struct, so Offset changes only this copy and leaves the stored track
				// untouched.
				Point pt = this.points[i];
				pt.Offset(deltX, deltY);

				tmpPts[i] = pt;
			}

            // The move is dropped entirely, not clamped, when the shifted bounds would leave the
            // canvas.
            if (this.canvasBoundary.HasValue && this.CheckBoundary)
            {
                Rectangle bd = this.canvasBoundary.Value;
                if (!bd.Contains(ESBasic.Geometry.GeometryHelper.ComputeBounds(tmpPts)))
                    return;
            }

			// Assigning through the setter also recomputes Rectangle from the moved points.
			this.Points = new List<Point>(tmpPts);
		}
	}
}
