/*
 * Represents a drawable, movable, resizable and rotatable rectangle on a canvas. The rectangle's
 * handle points are computed lazily by the hot-point cache property from the current rectangle and
 * square flag. Every step that changes the rectangle discards the cache so the handles get
 * rebuilt. Move, resize and their previews first test the candidate rectangle against the canvas
 * boundary when checking is on, and do nothing if it would leave the canvas.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
	[Serializable]
	public class BaseRectangleView : BaseView
	{
		private bool isSquare;

		private Rectangle rectangle;

		[NonSerialized]
		private RectHotPointCache rectangleHotPointCache;

		public BaseRectangleView()
		{
		}

		public BaseRectangleView(Rectangle rect) : this(rect, false)
		{
		}

		public BaseRectangleView(Rectangle rect, bool isSquare)
		{
			Initialize(rect, isSquare);
		}

		public Rectangle Rectangle
		{
			get
			{
				return rectangle;
			}
			set
			{
				rectangle = value;
				// Clearing the cache makes the handles follow the new rectangle on next access.
				rectangleHotPointCache = null;
			}
		}

		[Browsable(false)]
		public RectHotPointCache RectangleHotPointCache
		{
			get
			{
				if (rectangleHotPointCache == null)
				{
					rectangleHotPointCache = new RectHotPointCache(rectangle, isSquare);
				}
				return rectangleHotPointCache;
			}
		}

		public override bool AllowRotate
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 初始化视图。
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="isSquare"></param>
		public void Initialize(Rectangle rect, bool isSquare)
		{
			rectangle = rect;
			this.isSquare = isSquare;
		}

		public override Rectangle Bounds
		{
			get
			{
				return rectangle;
			}
		}

		public override ViewType ViewType
		{
			get
			{
				return ViewType.Rectangle;
			}
		}

		public override Point Center
		{
			get
			{
				// Uses integer division, e.g. X=10, Width=5 gives center X=12.
				return new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
			}
		}

		public override bool Contains(Point pt)
		{
			return rectangle.Contains(pt);
		}

		public override void Draw(ISysRender g)
		{
			g.DrawRectangle(LineColor, rectangle, LineWidth, LineDash);
			g.FillRectangle(FilledColor, rectangle);
			// Handles are drawn last so they sit over the fill, and only while selected.
			DrawBoundaryOnSelected(g);
		}

		public override void Move(int deltX, int deltY)
		{
			// Rectangle is a struct, so this is a copy; the stored rectangle moves only after the
			// boundary test passes.
			Rectangle newRect = rectangle;
			newRect.Offset(deltX, deltY);
			if (CheckBoundary && canvasBoundary.HasValue && !canvasBoundary.Value.Contains(newRect))
			{
				return;
			}

			rectangle.Offset(deltX, deltY);
			rectangleHotPointCache = null;
		}

		public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
		{
			Rectangle newRect = rectangle;
			// Preview only: offsets a copy by the drag distance from start to ptNow and leaves the
			// view's state untouched.
			newRect.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
			if (CheckBoundary && canvasBoundary.HasValue && !canvasBoundary.Value.Contains(newRect))
			{
				return;
			}

			g.DrawRectangle(Color4Moving, newRect, LineWidth, LineDash);
		}

		public override void DrawOnResizing(IResizeAction action, ISysRender g, Point endPt)
		{
			RectResizeAction resizeAction = (RectResizeAction)action;
			// The resize action must come from HotPointTest of a rectangle view, since it is cast
			// to RectResizeAction.
			Rectangle newRect = RectangleHotPointCache.GetRectangleResized(resizeAction.RectHotPointPosition, endPt);
			if (CheckBoundary && canvasBoundary.HasValue && !canvasBoundary.Value.Contains(newRect))
			{
				return;
			}

			g.DrawRectangle(Color4Moving, newRect, LineWidth, LineDash);
		}

		/// <summary>
		/// 绘制出被选中状态的框(包括8个HotPoint)。
		/// </summary>
		/// <param name="g"></param>
		protected void DrawBoundaryOnSelected(ISysRender g)
		{
			if (!Selected)
			{
				return;
			}

			// Corner handles are drawn as ellipses; edge midpoints below are drawn as small
			// rectangles.
			g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.LeftTop, 1f, false);
			g.FillEllipse(Color4HotPoint, RectangleHotPointCache.LeftTop);
			g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.LeftBot, 1f, false);
			g.FillEllipse(Color4HotPoint, RectangleHotPointCache.LeftBot);
			g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.RightTop, 1f, false);
			g.FillEllipse(Color4HotPoint, RectangleHotPointCache.RightTop);
			g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.RightBot, 1f, false);
			g.FillEllipse(Color4HotPoint, RectangleHotPointCache.RightBot);

			g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.TopMid, 1f, false);
			g.FillRectangle(Color4HotPoint, RectangleHotPointCache.TopMid);
			g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.BotMid, 1f, false);
			g.FillRectangle(Color4HotPoint, RectangleHotPointCache.BotMid);
			g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.LeftMid, 1f, false);
			g.FillRectangle(Color4HotPoint, RectangleHotPointCache.LeftMid);
			g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.RightMid, 1f, false);
			g.FillRectangle(Color4HotPoint, RectangleHotPointCache.RightMid);
		}

		public override IResizeAction HotPointTest(Point pt)
		{
			RectHotPointPosition? position = RectangleHotPointCache.HitTest(pt);
			if (!position.HasValue)
			{
				// No handle under the point means no resize can start here.
				return null;
			}

			return new RectResizeAction(this, position.Value, RectHotPointCache.GetCursor(position.Value));
		}

		public override void Resize(IResizeAction action, Point endPt)
		{
			RectResizeAction resizeAction = (RectResizeAction)action;
			Rectangle newRect = RectangleHotPointCache.GetRectangleResized(resizeAction.RectHotPointPosition, endPt);
			if (CheckBoundary && canvasBoundary.HasValue && !canvasBoundary.Value.Contains(newRect))
			{
				return;
			}

			rectangle = newRect;
			// Recomputed from the new size, so the rebuilt cache sees whether the result is
			// square.
			isSquare = rectangle.Width == rectangle.Height;
			rectangleHotPointCache = null;
		}

		public override void Rotate(RotateAngle angle)
		{
			if (angle == RotateAngle.R90 || angle == RotateAngle.R270)
			{
				Point center = Center;
				// Swaps width and height around the same center, e.g. (0,0,10,4) has center (5,2)
				// and becomes (3,-3,4,10).
				rectangle = new Rectangle(center.X - rectangle.Height / 2, center.Y - rectangle.Width / 2, rectangle.Height, rectangle.Width);
				rectangleHotPointCache = null;
			}

			// The rotated callback fires for every angle, including ones that leave the rectangle
			// unchanged.
			if (rotated != null)
			{
				rotated(ID, angle);
			}
		}

		/// <summary>
		/// 改变视图的位置。
		/// </summary>
		/// <param name="newLoc"></param>
		public void ChangeLocation(Point newLoc)
		{
			// Goes through the property setter so the cache is cleared; the size stays the same.
			Rectangle = new Rectangle(newLoc, Rectangle.Size);
		}
	}
}
