/*
 * Represents a line shape on a drawing canvas as two endpoints plus an arrow style, from which the
 * view type, bounding box, center and hit test are derived. Moving shifts both endpoints by one
 * delta, while resizing replaces a single endpoint chosen by the index (0 for start, 1 for end)
 * that HotPointTest stores in a SinglePointResizeAction for DrawOnResizing and Resize to read
 * back. The DrawOnMoving and DrawOnResizing previews render in Color4Moving from local copies and
 * leave the stored points unchanged. When CheckBoundary is set and canvasBoundary has a value, a
 * preview or commit that would put a checked point outside the boundary is skipped.
 */
using App.Handles;
using ESBasic.Geometry;
using SOLTADEX.Passive;
using System;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace SOLTADEX.Paint
{
	[Serializable]
	public partial class LineView : BaseView
	{
		private Point start;
		private Point end;
		private LineArrowStyle arrowStyle;

		public Point Start
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.start;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.start = value;
			}
		}

		public Point End
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.end;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.end = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LineView(Point pt1, Point pt2) : this(pt1, pt2, LineArrowStyle.None)
		{
		}

		public override ViewType ViewType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				ViewType result;
				// Maps the arrow style to a view type: None gives Line, Direction gives
				// DirectionLine, and any other style gives BidirectionLine.
				if (this.LineArrowStyle == LineArrowStyle.None)
				{
					result = ViewType.Line;
				}
				else
				{
					if (this.LineArrowStyle == LineArrowStyle.Direction)
					{
						result = ViewType.DirectionLine;
					}
					else
					{
						result = ViewType.BidirectionLine;
					}
				}
				return result;
			}
		}

		[System.ComponentModel.Category("属性")]
        [System.ComponentModel.DisplayName("箭头")]
		public LineArrowStyle LineArrowStyle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.arrowStyle;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.arrowStyle = value;
			}
		}

		public override Rectangle Bounds
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GeometryHelper.CreateRectangle(this.start, this.end);
			}
		}

		public override Point Center
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Integer midpoint, so the division truncates: endpoints (0,0) and (5,3) give a
				// center of (2,1).
				return new Point((this.start.X + this.end.X) / 2, (this.start.Y + this.end.Y) / 2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Contains(Point pt)
		{
			return ViewHelper.PointIsOnLine(this.start, this.end, pt);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Draw(ISysRender g)
		{
			this.Draw(g, this.LineColor, this.start, this.end, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Draw(ISysRender g, Color lineColor, Point start, Point end, bool moving)
		{
			g.DrawLine(lineColor, this.LineWidth, start, end, this.LineDash, this.arrowStyle);
			// Grip handles are drawn only for a selected line and never during a preview; they sit
			// on the stored endpoints, not on the points passed in.
			if (this.Selected && !moving)
			{
				Rectangle rectangle = HandleBounds.GetGripRect(this.start);
				g.DrawEllipse(this.Color4HotPoint, rectangle, 1f, false);
				g.FillEllipse(this.Color4HotPoint, rectangle);
				rectangle = HandleBounds.GetGripRect(this.end);
				g.DrawEllipse(this.Color4HotPoint, rectangle, 1f, false);
				g.FillEllipse(this.Color4HotPoint, rectangle);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Move(int deltX, int deltY)
		{
			// Point is a struct, so these are copies; the fields change only after the boundary
			// check passes. For example, start (10,10) with a delta of (5,-3) becomes (15,7).
			Point start = this.start;
			Point point = this.end;
			start.Offset(deltX, deltY);
			point.Offset(deltX, deltY);
			if (this.CheckBoundary && this.canvasBoundary != null)
			{
				Rectangle boundary = (Rectangle)this.canvasBoundary;
				// If either shifted endpoint leaves the boundary, the whole move is dropped rather
				// than clamped, and the line stays where it was.
				if (!boundary.Contains(start) || !boundary.Contains(point))
				{
					return;
				}
			}
			this.start = start;
			this.end = point;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
		{
			Point start2 = this.start;
			Point end = this.end;
			// The offset is the drag distance from the drag origin to ptNow; the parameter named
			// start is that origin, not the line's start field.
			start2.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
			end.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
			if (this.CheckBoundary && this.canvasBoundary != null)
			{
				Rectangle value = (Rectangle)this.canvasBoundary;
				if (!value.Contains(start2) || !value.Contains(end))
				{
					return;
				}
			}
			this.Draw(g, this.Color4Moving, start2, end, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IResizeAction HotPointTest(Point pt)
		{
			Rectangle rectangle = HandleBounds.GetGripRect(this.start);
			IResizeAction result;
			// The start grip is tested first, so where both grips overlap on a very short line,
			// the start point wins; null means no grip was hit.
			if (rectangle.Contains(pt))
			{
				result = new SinglePointResizeAction(this, 0);
			}
			else
			{
				rectangle = HandleBounds.GetGripRect(this.end);
				if (rectangle.Contains(pt))
				{
					result = new SinglePointResizeAction(this, 1);
				}
				else
				{
					result = null;
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
		{
			if (this.CheckBoundary)
			{
				// Only the dragged point is checked against the boundary; the fixed endpoint is
				// not re-checked.
				Rectangle? rectangle = this.canvasBoundary;
				if (rectangle != null)
				{
					Rectangle value = rectangle.Value;
					if (!value.Contains(ptNow))
					{
						return;
					}
				}
			}
			// The cast expects the action created by HotPointTest; index 0 previews a new start,
			// and any other index previews a new end.
			SinglePointResizeAction singlePointResizeAction = (SinglePointResizeAction)action;
			if (singlePointResizeAction.SinglePointIndex == 0)
			{
				this.Draw(g, this.Color4Moving, ptNow, this.end, true);
			}
			else
			{
				this.Draw(g, this.Color4Moving, this.start, ptNow, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Resize(IResizeAction action, Point ptNow)
		{
			if (this.CheckBoundary)
			{
				Rectangle? rectangle = this.canvasBoundary;
				if (rectangle != null)
				{
					Rectangle value = rectangle.Value;
					if (!value.Contains(ptNow))
					{
						return;
					}
				}
			}
			SinglePointResizeAction singlePointResizeAction = (SinglePointResizeAction)action;
			// Commits the same choice the preview made: index 0 replaces start, and anything else
			// replaces end.
			if (singlePointResizeAction.SinglePointIndex == 0)
			{
				this.start = ptNow;
			}
			else
			{
				this.end = ptNow;
			}
		}
	}
}
