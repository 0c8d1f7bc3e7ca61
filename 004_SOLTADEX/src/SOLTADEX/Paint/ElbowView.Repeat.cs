/*
 * Models and draws a right-angled connector made of three straight segments between a start and an
 * end point, bending at a single turning coordinate. That coordinate is an X value when ElbowType
 * is Vertical, so the middle segment is vertical. Otherwise it is a Y value and the middle segment
 * is horizontal. It is computed lazily as the endpoints' midpoint, cached, and cleared when the
 * elbow type changes. Draw, Contains and HotPointTest all rebuild the same three segments from
 * start, end and that coordinate. DrawOnMoving and DrawOnResizing only preview in the moving
 * colour, while Move and Resize change the stored points, with resize handles indexed 0 for start,
 * 1 for end and 2 for the bend.
 */
using System;
using System.Linq;
using System.Drawing;
using SOLTADEX.Passive;
using ESBasic.Geometry;
using App.Handles;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class ElbowView : BaseView
    {
        /// <summary>
        /// Setting Start does not clear the cached turning coordinate, so the bend stays where it
        /// was.
        /// </summary>
        private Point start;
        /// <summary>
        /// 起点
        /// </summary>
        public Point Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        private Point end;
        /// <summary>
        /// 终点
        /// </summary>
        public Point End
        {
            get { return this.end; }
            set { this.end = value; }
        }

        /// <summary>
        /// Null means the bend has not been computed yet. Once set, it is read as an X for Vertical
        /// and as a Y otherwise.
        /// </summary>
        private int? turningPointCoordinate;
        /// <summary>
        /// 转折处坐标
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int TurningPointCoordinate
        {
            get
            {
                if (!this.turningPointCoordinate.HasValue)
		{
			// Example: a Vertical elbow from (10,20) to (50,80) gets (10+50)/2 = 30, so its middle
			// segment runs along x = 30. Integer division truncates.
			this.turningPointCoordinate = new int?(this.elbowType == ElbowType.Vertical ? (this.start.X + this.end.X) / 2 : (this.start.Y + this.end.Y) / 2);
		}
                return this.turningPointCoordinate.Value;
            }
        }

        public override ViewType ViewType
        {
            get
            {
                return ViewType.Elbow;
            }
        }

        private ElbowType elbowType;
        [System.ComponentModel.Category("属性")]
        [System.ComponentModel.DisplayName("肘的形状")]
        public ElbowType ElbowType
        {
            get { return this.elbowType; }
            set
            {
                if (value == this.elbowType)
                {
                    return;
                }
                this.elbowType = value;
                // Clearing the cache forces the getter to recompute on the new axis, because a
                // cached X has no meaning as a Y.
                this.turningPointCoordinate = null;
            }
        }

        private LineArrowStyle arrowStyle;
        [System.ComponentModel.Category("属性")]
        [System.ComponentModel.DisplayName("箭头")]
        public LineArrowStyle LineArrowStyle
        {
            get { return this.arrowStyle; }
            set { this.arrowStyle = value; }
        }

        public override Rectangle Bounds //区域一定是规整的,以便于对这个区域的进行resize的时候的鼠标样式的设置
        {
            // The rectangle is derived from the two endpoints only; the bend coordinate does not
            // take part.
            get { return GeometryHelper.CreateRectangle(this.start, this.end); }
        }

        public override Point Center 
        {
            // This is the midpoint of the endpoints, independent of where the bend is.
            get { return new Point((this.start.X + this.end.X) / 2, (this.start.Y + this.end.Y) / 2); }
        }
        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="g"></param>
        public override void Draw(ISysRender g)
        {
            // Draws the committed state in the normal line colour, with handles shown if the view
            // is selected.
            this.AuxDraw(g, this.start, this.end, this.TurningPointCoordinate, false);
        }
        /// <summary>
        /// 辅助绘制
        /// </summary>
        /// <param name="render"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="turningPointCoord"></param>
        /// <param name="moving"></param>
        private void AuxDraw(ISysRender render, Point start, Point end, int turningPointCoord, bool moving)
        {
            // Previews use Color4Moving so they stand apart from the committed drawing.
            Color color;
            if (moving)
            {
                color = this.Color4Moving;
            }
            else
            {
                color = this.LineColor;
            }
            // For Vertical with start (10,20), end (50,80) and bend 30, the segments are
            // (30,20)-(10,20), (30,20)-(30,80) and (30,80)-(50,80).
            if (this.elbowType == ElbowType.Vertical)
            {
                // Each outer segment runs from its bend corner out to its endpoint. The start
                // segment gets an arrow style only for Bidirection. The end segment is given
                // Bidirection for every style except None. The middle segment never gets one.
                render.DrawLine(color, this.LineWidth, new Point(turningPointCoord, start.Y), start, false, this.arrowStyle == LineArrowStyle.Bidirection ? LineArrowStyle.Bidirection : LineArrowStyle.None);
                render.DrawLine(color, this.LineWidth, new Point(turningPointCoord, start.Y), new Point(turningPointCoord, end.Y), false, LineArrowStyle.None);
                render.DrawLine(color, this.LineWidth, new Point(turningPointCoord, end.Y), end, false, this.arrowStyle == LineArrowStyle.None ? LineArrowStyle.None : LineArrowStyle.Bidirection);
            }
            else
            {
                // This mirrors the Vertical case: the outer legs are vertical at start.X and
                // end.X, and the middle runs horizontally at y = bend.
                render.DrawLine(color, this.LineWidth, new Point(start.X, turningPointCoord), start, false, this.arrowStyle == LineArrowStyle.Bidirection ? LineArrowStyle.Bidirection : LineArrowStyle.None);
                render.DrawLine(color, this.LineWidth, new Point(start.X, turningPointCoord), new Point(end.X, turningPointCoord), false, LineArrowStyle.None);
                render.DrawLine(color, this.LineWidth, new Point(end.X, turningPointCoord), end, false, this.arrowStyle == LineArrowStyle.None ? LineArrowStyle.None : LineArrowStyle.Bidirection);
            }

            // Handles are drawn only for a selected view and never during a move or resize
            // preview.
            if (moving || !this.Selected)
            {
                return;
            }

            // The two endpoints get round grips centred on them.
            Rectangle startRect = HandleBounds.GetGripRect(start);
            Rectangle endRect = HandleBounds.GetGripRect(end);
            render.DrawEllipse(this.Color4HotPoint, startRect, 1f, false);
            render.FillEllipse(this.Color4HotPoint, startRect);
            render.DrawEllipse(this.Color4HotPoint, endRect, 1f, false);
            render.FillEllipse(this.Color4HotPoint, endRect);
            Rectangle turningRect;
            // The bend handle is a square grip at the middle of the middle segment, for example
            // (30,50) for bend 30 between y 20 and y 80. HotPointTest uses the same position.
            if (this.elbowType == ElbowType.Vertical)
            {
                turningRect = HandleBounds.GetGripRect(new Point(turningPointCoord, (start.Y + end.Y) / 2));
            }
            else
            {
                turningRect = HandleBounds.GetGripRect(new Point((start.X + end.X) / 2, turningPointCoord));
            }
            render.DrawRectangle(this.Color4HotPoint, turningRect, 1f, false);
            render.FillRectangle(this.Color4HotPoint, turningRect);
        }

        public override bool Contains(Point pt)
        {
            // Tests the same three segments AuxDraw draws and returns on the first hit. The
            // tolerance is whatever ViewHelper.PointIsOnLine applies.
            if (this.elbowType == ElbowType.Vertical)
            {
                if (ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.start.Y), this.start, pt))
                {
                    return true;
                }
                if (ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.start.Y), new Point(this.TurningPointCoordinate, this.end.Y), pt))
                {
                    return true;
                }
                return ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.end.Y), this.end, pt);
            }
            if (ViewHelper.PointIsOnLine(new Point(this.start.X, this.TurningPointCoordinate), this.start, pt))
            {
                return true;
            }
            if (ViewHelper.PointIsOnLine(new Point(this.start.X, this.TurningPointCoordinate), new Point(this.end.X, this.TurningPointCoordinate), pt))
            {
                return true;
            }
            return ViewHelper.PointIsOnLine(new Point(this.end.X, this.TurningPointCoordinate), this.end, pt);
        }

        public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
        {
            // Point is a struct, so these are copies, and offsetting them leaves the stored
            // endpoints unchanged.
            Point newStart = this.start;
            Point newEnd = this.end;
            newStart.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            newEnd.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            // With boundary checking on, nothing at all is drawn if either shifted endpoint would
            // leave the canvas.
            if (this.canvasBoundary.HasValue)
            {
                if (this.CheckBoundary)
                {
                    Rectangle boundary = this.canvasBoundary.Value;//画布边界
                    if (!boundary.Contains(newStart) || !boundary.Contains(newEnd))
                    {
                        return;
                    }
                }
            }
            // The bend is shifted by the drag delta on its own axis. Example: a Vertical bend of
            // 30 dragged from (100,100) to (115,90) previews at 45.
            int turningPoint = (this.elbowType == ElbowType.Vertical) ? (this.TurningPointCoordinate + ptNow.X - start.X) : (this.TurningPointCoordinate + ptNow.Y - start.Y);
            this.AuxDraw(g, newStart, newEnd, turningPoint, true);
        }
        /// <summary>
        /// hotpoint命中测试
        /// </summary>
        /// <param name="pt"></param>
        /// <returns>命中的调整动作，未命中时为null</returns>
        public override IResizeAction HotPointTest(Point pt)
        {
            // Grips are tested in the order start, end, bend, so where grips overlap the earlier
            // one wins. The indices 0, 1 and 2 are what DrawOnResizing and Resize switch on.
            Rectangle startRect = HandleBounds.GetGripRect(this.start);
            if (startRect.Contains(pt))
            {
                return new SinglePointResizeAction(this, 0);
            }
            Rectangle endRect = HandleBounds.GetGripRect(this.end);
            if (endRect.Contains(pt))
            {
                return new SinglePointResizeAction(this, 1);
            }
            Rectangle turningRect;
            if (this.elbowType == ElbowType.Vertical)
            {
                turningRect = HandleBounds.GetGripRect(new Point(this.TurningPointCoordinate, (this.start.Y + this.end.Y) / 2));
            }
            else
            {
                turningRect = HandleBounds.GetGripRect(new Point((this.start.X + this.end.X) / 2, this.TurningPointCoordinate));
            }
            if (turningRect.Contains(pt))
            {
                return new SinglePointResizeAction(this, 2);
            }
            return null;
        }

        public override void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
        {
            // Unlike the move preview, only the pointer position itself is checked against the
            // canvas.
            if (this.CheckBoundary)
            {
                if (this.canvasBoundary.HasValue)
                {
                    Rectangle boundary = this.canvasBoundary.Value;
                    if (!boundary.Contains(ptNow))
                    {
                        return;
                    }
                }
            }
            // The cast expects the action HotPointTest returned. Any other IResizeAction type
            // throws InvalidCastException.
            SinglePointResizeAction resizeAction = (SinglePointResizeAction)action;
            // Dragging an endpoint re-centres the bend midway between the pointer and the fixed
            // endpoint, discarding any custom bend. Resize commits the same value.
            if (resizeAction.SinglePointIndex == 0)
            {
                int turningPoint;
                if (this.elbowType == ElbowType.Vertical)
                {
                    turningPoint = (ptNow.X + this.end.X) / 2;
                }
                else
                {
                    turningPoint = (ptNow.Y + this.end.Y) / 2;
                }
                this.AuxDraw(g, ptNow, this.end, turningPoint, true);
                return;
            }
            if (resizeAction.SinglePointIndex == 1)
            {
                int turningPoint;
                if (this.elbowType == ElbowType.Vertical)
                {
                    turningPoint = (ptNow.X + this.start.X) / 2;
                }
                else
                {
                    turningPoint = (ptNow.Y + this.start.Y) / 2;
                }
                this.AuxDraw(g, this.start, ptNow, turningPoint, true);
                return;
            }

            // Index 2 keeps both endpoints and lets the bend follow the pointer's X for Vertical
            // and its Y otherwise.
            if (this.elbowType == ElbowType.Vertical)
            {
                this.AuxDraw(g, this.start, this.end, ptNow.X, true);
            }
            else
            {
                this.AuxDraw(g, this.start, this.end, ptNow.Y, true);
            }
        }

        /// <summary>
        /// Commits exactly the geometry DrawOnResizing last previewed for the same pointer position
        /// and handle.
        /// </summary>
        public override void Resize(IResizeAction action, Point ptNow)
        {
            if (this.CheckBoundary)
            {
                if (this.canvasBoundary.HasValue)
                {
                    Rectangle boundary = this.canvasBoundary.Value;
                    if (!boundary.Contains(ptNow))
                    {
                        return;
                    }
                }
            }
            SinglePointResizeAction resizeAction = (SinglePointResizeAction)action;
            if (resizeAction.SinglePointIndex == 0)
            {
                // Example: a Vertical elbow with end.X 50 dragged to start (10,y) gets bend
                // (10+50)/2 = 30. The end point is read here, so this can run before start is
                // overwritten.
                this.turningPointCoordinate = new int?((this.elbowType == ElbowType.Vertical) ? (ptNow.X + this.end.X) / 2 : (ptNow.Y + this.end.Y) / 2);
                this.start = ptNow;
                return;
            }
            if (resizeAction.SinglePointIndex == 1)
            {
                this.turningPointCoordinate = new int?((this.elbowType == ElbowType.Vertical) ? (ptNow.X + this.start.X) / 2 : (ptNow.Y + this.start.Y) / 2);
                this.end = ptNow;
                return;
            }
            // Any index other than 0 or 1 moves only the bend, leaving both endpoints where they
            // are.
            this.turningPointCoordinate = new int?((this.elbowType == ElbowType.Vertical) ? ptNow.X : ptNow.Y);
        }

        /// <summary>
        /// Moves the whole connector by a delta, or does nothing if boundary checking is on and
        /// either shifted endpoint would leave the canvas.
        /// </summary>
        public override void Move(int deltX, int deltY)
        {
            Point newStart = this.start;
            Point newEnd = this.end;
            // These copies are used only for the boundary test; the stored points are offset
            // afterwards.
            newStart.Offset(deltX, deltY);
            newEnd.Offset(deltX, deltY);
            if (this.canvasBoundary.HasValue)
            {
                if (this.CheckBoundary)
                {
                    Rectangle boundary = this.canvasBoundary.Value;
                    if (!boundary.Contains(newStart) || !boundary.Contains(newEnd))
                    {
                        return;
                    }
                }
            }
            this.start.Offset(deltX, deltY);
            this.end.Offset(deltX, deltY);
            int turningPoint = this.TurningPointCoordinate;
            // The bend is shifted along its own axis, by deltX for Vertical and deltY otherwise,
            // so it keeps its place relative to the endpoints.
            this.turningPointCoordinate = new int?((this.elbowType == ElbowType.Vertical) ? (turningPoint + deltX) : (turningPoint + deltY));
        }
    }
}
