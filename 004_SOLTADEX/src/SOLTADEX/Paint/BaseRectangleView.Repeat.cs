/*
 * Implements a rectangle-shaped view that keeps its position and size in one Rectangle plus a
 * square flag, and draws, hit-tests, moves, resizes and rotates against that Rectangle. Corner and
 * edge handles come from a hot-point cache built lazily from the rectangle and square flag; every
 * path that changes the rectangle discards the cache so the next read rebuilds it. When boundary
 * checking is on and a canvas boundary is set, moves and resizes that would leave the boundary are
 * dropped whole rather than clamped. The moving and resizing preview methods only draw a candidate
 * rectangle and leave the stored state alone.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 矩形系对象基类
    /// </summary>
    [Serializable]
    public class BaseRectangleView  :  BaseView
    {
       
        #region 属性
        /// <summary>
        /// Passed to the hot-point cache constructor; Resize recomputes it from whether the new
        /// width equals the new height.
        /// </summary>
        private bool isSquare;//是否方形(矩形和椭圆用到)

        private Rectangle rectangle;//矩形大小位置
        public Rectangle Rectangle
        {
            get { return rectangle; }
            // Clearing the cache here makes the next RectangleHotPointCache read rebuild handles
            // for the new rectangle.
            set { rectangle = value; rectHotPointCache = null; }
        }

        /// <summary>
        /// Not serialized, so after deserialization it is null and the getter below rebuilds it on
        /// first use.
        /// </summary>
        [NonSerialized]
        private RectHotPointCache rectHotPointCache = null;
        [Browsable(false)]
        public RectHotPointCache RectangleHotPointCache
        {
            // Builds the cache from the current rectangle and square flag only when none exists,
            // then reuses it until a change nulls it.
            get { if (rectHotPointCache == null) { rectHotPointCache = new RectHotPointCache(rectangle,isSquare); } return rectHotPointCache; }
        }

        public override bool AllowRotate
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region 抽象方法的实现

        /// <summary>
        /// Writes both fields directly instead of going through the Rectangle setter.
        /// </summary>
        public void Initialize(Rectangle rect, bool isSquare)
        {
            rectangle = rect;
            this.isSquare = isSquare;
        }

        #region 4 各种碰撞测试和绘制内容的方法
        public override Rectangle Bounds
        {
            get { return  rectangle; }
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
                // Uses integer division, so odd sizes round down: X=10, Width=5 gives a centre X
                // of 12.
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
            DrawBoundaryOnSelected(g);
        }
        #endregion

        #region 5 变换系列方法
        /// <param name="deltX">X轴上的偏移值</param>
        /// <param name="deltY">Y轴上的偏移值</param>
        public override void Move(int deltX, int deltY)
        {
            // The offset is tried on a copy first, so a move that would cross the boundary leaves
            // the shape where it was.
            if (CheckBoundary && canvasBoundary != null)
            {
                Rectangle rectt = rectangle;
                rectt.Offset(deltX, deltY);
                if (!canvasBoundary.Value.Contains(rectt))
                {
                    return;
                }
            }
            rectangle.Offset(deltX, deltY);
            rectHotPointCache = null;
        }

        public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
        {

            // Rectangle is a struct, so offsetting this copy does not move the stored rectangle
            // during the drag preview.
            var rectToDraw = rectangle;
            rectToDraw.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            if (CheckBoundary&& canvasBoundary != null && !canvasBoundary.Value.Contains(rectToDraw))
            {
                return;
            }
            g.DrawRectangle(Color4Moving, rectToDraw, LineWidth, LineDash);
        }

       public override void DrawOnResizing( IResizeAction action, ISysRender g, Point endPt)
        {

            RectResizeAction act = (RectResizeAction)action;
            // Computes the candidate rectangle from the grabbed handle and the current pointer,
            // the same way Resize does, so the preview matches the result.
            var rect = RectangleHotPointCache.GetRectangleResized(act.RectHotPointPosition, endPt);

            if( CheckBoundary&& canvasBoundary!=null && !canvasBoundary.Value.Contains(rect))
            {
                return;
            }
            
            g.DrawRectangle(Color4Moving,rect , LineWidth, LineDash);            
        }




        /// <summary>
        /// 绘制选中时的边界"黑条"
        /// </summary>
        /// <param name="g"></param>
        protected void DrawBoundaryOnSelected(ISysRender g)
        {
            // Handles are drawn only for a selected shape; corners as ellipses, edge midpoints as
            // rectangles.
            if (!Selected)
            {
                return;
            }
            //各"角柄"
            g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.LeftTop);
            g.FillEllipse(Color4HotPoint, RectangleHotPointCache.LeftTop);
            g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.LeftBot);
            g.FillEllipse(Color4HotPoint, RectangleHotPointCache.LeftBot);
            g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.RightTop);
            g.FillEllipse(Color4HotPoint, RectangleHotPointCache.RightTop);
            g.DrawEllipse(Color4HotPoint, RectangleHotPointCache.RightBot);
            g.FillEllipse(Color4HotPoint, RectangleHotPointCache.RightBot);
            g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.TopMid);
            g.FillRectangle(Color4HotPoint, RectangleHotPointCache.TopMid);
            g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.BotMid);
            g.FillRectangle(Color4HotPoint, RectangleHotPointCache.BotMid);
            g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.LeftMid);
            g.FillRectangle(Color4HotPoint, RectangleHotPointCache.LeftMid);
            g.DrawRectangle(Color4HotPoint, RectangleHotPointCache.RightMid);
            g.FillRectangle(Color4HotPoint, RectangleHotPointCache.RightMid);
        }

        public override IResizeAction HotPointTest(Point pt)
        {
            // A null result means the point is on no handle, and the method then returns null.
            var rhpp = RectangleHotPointCache.HitTest(pt);
            if (rhpp != null)
            {
                return (new RectResizeAction(this, rhpp.Value, RectHotPointCache.GetCursor(rhpp.Value)));
            }
            return (null);
        }

        public override void Resize(IResizeAction action, Point endPt)
        {
            var act = (RectResizeAction)action;
            var rect = RectangleHotPointCache.GetRectangleResized(act.RectHotPointPosition,endPt);

           if(CheckBoundary&& canvasBoundary!=null &&!canvasBoundary.Value.Contains(rect))
            {
                return;
            }
           
            // The new rectangle is committed only after passing the boundary check, and the cache
            // is cleared so the handles follow the new size.
            rectangle = rect;
            isSquare = rectangle.Width == rectangle.Height;
            rectHotPointCache = null;

        }

        public override void Rotate(RotateAngle angle)
        {
            // Only quarter turns change the shape: width and height swap about the centre, and
            // other angles leave the rectangle as it is.
            if (angle == RotateAngle.R90 || angle == RotateAngle.R270)
            {
                var center = Center;
                // Example: X=10, Y=20, 40×10 has centre (30,25) and becomes X=25, Y=5, 10×40,
                // which keeps the same centre.
                rectangle = new Rectangle(center.X-rectangle.Height/2, center.Y-rectangle.Width/2, rectangle.Height, rectangle.Width);
                rectHotPointCache = null;
            }
            // The rotated callback is raised for every angle, including those that did not change
            // the rectangle.
            if(rotated!=null)
            rotated.Invoke(ID, angle);
        }
        #endregion
        #endregion

        /// <summary>
        /// 改变矩形图形的左上角位置
        /// </summary>
        /// <param name="newLoc"></param>
        public void ChangeLocation(Point newLoc)
        {
            // Goes through the Rectangle property so the hot-point cache is cleared; the size is
            // kept and only the top-left corner moves.
            this.Rectangle = new Rectangle(newLoc, this.Rectangle.Size);
        }
    }
}
