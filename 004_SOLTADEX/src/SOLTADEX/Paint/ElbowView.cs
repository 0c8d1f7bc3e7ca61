/*
 * Draws and edits a connector made of three straight segments between a start and an end point,
 * with one bend coordinate that places the middle segment. For ElbowType.Vertical the bend is an X
 * value and the middle segment is vertical; otherwise it is a Y value and the middle segment is
 * horizontal. The bend is cached in a nullable field and filled lazily with the midpoint of the
 * endpoints, so changing the type clears it. Draw, Contains and HotPointTest rebuild the same
 * three segments from start, end and the bend, while the move and resize previews pass substitute
 * points and a bend to the shared private Draw without changing state.
 */
using ESBasic.Geometry;
using Handles;
using SOLTADEX;
using SOLTADEX.Passive;
using System;
using System.ComponentModel;
using System.Drawing;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class ElbowView : BaseView
    {
        private Point start;
        private Point end;
        /// <summary>
        /// Bend coordinate, along X for Vertical and along Y otherwise; null means it is recomputed
        /// as the endpoint midpoint on the next read of TurningPointCoordinate.
        /// </summary>
        private int? turningPointCoordination;
        private ElbowType elbowType;
        private LineArrowStyle lineArrowStyle;

        public ElbowView()
        {
        }

        /// <summary>
        /// Leaves the bend unset, so it starts at the midpoint of the two points.
        /// </summary>
        public ElbowView(Point start, Point end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Setting Start or End directly keeps any cached bend; only Resize recomputes it from a
        /// new endpoint.
        /// </summary>
        public Point Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public Point End
        {
            get { return this.end; }
            set { this.end = value; }
        }

        /// <summary>
        /// Read-only and hidden from the property grid; the bend changes only through Resize, Move,
        /// or being cleared by the ElbowType setter.
        /// </summary>
        [Browsable(false)]
        public int TurningPointCoordinate
        {
            get
            {
                // Integer division truncates, e.g. Vertical with start.X = 3 and end.X = 8 gives
                // (3 + 8) / 2 = 5. The result is stored, so later changes through Start or End do
                // not move it.
                if (this.turningPointCoordination == null)
                {
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? (this.start.X + this.end.X) / 2 : (this.start.Y + this.end.Y) / 2;
                }
                return (int)this.turningPointCoordination;
            }
        }

        public override ViewType ViewType
        {
            get { return ViewType.Elbow; }
        }

        [Category("属性")]
        [DisplayName("肘的形状")]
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
                // The stored value belongs to the old axis, so without clearing it a Y value would
                // be read as an X or the reverse.
                this.turningPointCoordination = null;

            }
        }

        [Category("属性")]
        [DisplayName("箭头")]
        public LineArrowStyle LineArrowStyle
        {
            get { return this.lineArrowStyle; }
            set { this.lineArrowStyle = value; }
        }

        public override Rectangle Bounds
        {
            // Spans only the two endpoints; the bend coordinate is not included.
            get { return GeometryHelper.CreateRectangle(this.start, this.end); }
        }

        public override Point Center
        {
            get
            {
                return new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            }
        }

        public override void Draw(ISysRender g)
        {
            // Uses the stored bend and the normal line color, and draws handles if selected.
            this.Draw(g, start, end, this.TurningPointCoordinate, false);
        }

        /// <summary>
        /// Shared by Draw and both previews: the caller supplies endpoints and bend, and moving
        /// selects Color4Moving and suppresses the handles.
        /// </summary>
        private void Draw(ISysRender g, Point start, Point end, int turningPointCoordination, bool moving)
        {
            Color color;
            if (moving)
            {
                color = this.Color4Moving;
            }
            else
            {
                color = this.LineColor;
            }

            bool vertical = this.elbowType == ElbowType.Vertical;
            // Outer segments are drawn from the bend corner toward their endpoint. The start
            // segment gets Direction only for Bidirection, the end segment for any style other
            // than None, and the middle segment never gets an arrow.
            if (vertical)
            {
                // Example: start (0,0), end (100,50), bend 50 gives segments (50,0)-(0,0),
                // (50,0)-(50,50) and (50,50)-(100,50).
                g.DrawLine(color, this.LineWidth, new Point(turningPointCoordination, start.Y), start, false, this.lineArrowStyle == LineArrowStyle.Bidirection ? LineArrowStyle.Direction : LineArrowStyle.None);
                g.DrawLine(color, this.LineWidth, new Point(turningPointCoordination, start.Y), new Point(turningPointCoordination, end.Y), false, LineArrowStyle.None);
                g.DrawLine(color, this.LineWidth, new Point(turningPointCoordination, end.Y), end, false, this.lineArrowStyle == LineArrowStyle.None ? LineArrowStyle.None : LineArrowStyle.Direction);
            }
            else
            {
                // Here the bend is a Y value: two vertical outer segments joined by a horizontal
                // one at that Y.
                g.DrawLine(color, this.LineWidth, new Point(start.X, turningPointCoordination), start, false, this.lineArrowStyle == LineArrowStyle.Bidirection ? LineArrowStyle.Direction : LineArrowStyle.None);
                g.DrawLine(color, this.LineWidth, new Point(start.X, turningPointCoordination), new Point(end.X, turningPointCoordination), false, LineArrowStyle.None);
                g.DrawLine(color, this.LineWidth, new Point(end.X, turningPointCoordination), end, false, this.lineArrowStyle == LineArrowStyle.None ? LineArrowStyle.None : LineArrowStyle.Direction);
            }

            if (!moving && this.Selected)
            {
                Rectangle startRect = HandleHelper.GetHandleBounds(start);
                Rectangle endRect = HandleHelper.GetHandleBounds(end);

                g.DrawEllipse(this.Color4HotPoint, startRect, 1, false);
                g.FillEllipse(this.Color4HotPoint, startRect);

                g.DrawEllipse(this.Color4HotPoint, endRect, 1, false);
                g.FillEllipse(this.Color4HotPoint, endRect);

                // The square middle handle sits halfway along the middle segment; HotPointTest
                // uses the same position for index 2.
                Rectangle triRect;
                if (this.elbowType == ElbowType.Vertical)
                {
                    triRect = HandleHelper.GetHandleBounds(new Point(turningPointCoordination, (start.Y + end.Y) / 2));
                }
                else
                {
                    triRect = HandleHelper.GetHandleBounds(new Point((start.X + end.X) / 2, turningPointCoordination));
                }
                g.DrawRectangle(this.Color4HotPoint, triRect, 1, false);
                g.FillRectangle(this.Color4HotPoint, triRect);
            }
        }

        public override bool Contains(Point pt)
        {
            bool in1, in2, in3;
            bool result = true;
            // Tests the three segments in drawing order and stops at the first hit; result stays
            // true unless all three miss. Reading TurningPointCoordinate may fill the cache.
            if (this.elbowType == ElbowType.Vertical)
            {
                in1 = ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.start.Y), this.start, pt);
                if (!in1)
                {
                    in2 = ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.start.Y), new Point(this.TurningPointCoordinate, this.end.Y), pt);
                    if (!in2)
                    {
                        in3 = ViewHelper.PointIsOnLine(new Point(this.TurningPointCoordinate, this.end.Y), this.end, pt);
                        if (!in3)
                        {
                            result = false;
                        }
                    }
                }
            }
            else
            {
                in1 = ViewHelper.PointIsOnLine(new Point(this.start.X, this.TurningPointCoordinate), this.start, pt);
                if (!in1)
                {
                    in2 = ViewHelper.PointIsOnLine(new Point(this.start.X, this.TurningPointCoordinate), new Point(this.end.X, this.TurningPointCoordinate), pt);
                    if (!in2)
                    {
                        in3 = ViewHelper.PointIsOnLine(new Point(this.end.X, this.TurningPointCoordinate), this.end, pt);
                        if (!in3)
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
        {
            // Point is a value type, so pt1 and pt2 are copies and offsetting them leaves the
            // stored endpoints unchanged.
            Point pt1 = this.start, pt2 = this.end;
            int minCoordinate;
            pt1.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            pt2.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            // If either shifted endpoint would leave the canvas, nothing is drawn for this
            // position.
            if (this.canvasBoundary != null && this.CheckBoundary)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(pt1) || !rect.Contains(pt2))
                {
                    return;
                }
            }
            // The bend shifts by the drag delta along its own axis only, e.g. a Vertical bend of
            // 50 dragged by (+10, +5) becomes 60.
            minCoordinate = this.elbowType == ElbowType.Vertical ? this.TurningPointCoordinate + ptNow.X - start.X : this.TurningPointCoordinate + ptNow.Y - start.Y;
            this.Draw(g, pt1, pt2, minCoordinate, true);
        }

        /// <summary>
        /// Checks handles in the order start (index 0), end (index 1), middle (index 2), so where
        /// handles overlap the earlier one wins; null means no handle was hit.
        /// </summary>
        public override IResizeAction HotPointTest(Point pt)
        {
            IResizeAction re = null;
            Rectangle rect1 = HandleHelper.GetHandleBounds(start);
            if (rect1.Contains(pt))
            {
                re = new SinglePointResizeAction(this, 0);
            }
            else
            {
                Rectangle rect2 = HandleHelper.GetHandleBounds(end);
                if (rect2.Contains(pt))
                {
                    re = new SinglePointResizeAction(this, 1);
                }
                else
                {
                    Rectangle rectLinking;
                    if (this.elbowType == ElbowType.Vertical)
                    {
                        rectLinking = HandleHelper.GetHandleBounds(new Point(this.TurningPointCoordinate, (start.Y + end.Y) / 2));
                    }
                    else
                    {
                        rectLinking = HandleHelper.GetHandleBounds(new Point((start.X + end.X) / 2, this.TurningPointCoordinate));
                    }
                    if (rectLinking.Contains(pt))
                    {
                        re = new SinglePointResizeAction(this, 2);
                    }
                }
            }
            return re;
        }

        public override void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
        {
            int minCoordinate;
            // Outside the canvas nothing is drawn; the action's index picks which point ptNow
            // replaces in the preview.
            if (this.CheckBoundary && this.canvasBoundary != null)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(ptNow))
                {
                    return;
                }
            }
            // The cast throws if action is not a SinglePointResizeAction, the only type
            // HotPointTest returns.
            SinglePointResizeAction realSinglePointResizeAction = (SinglePointResizeAction)action;
            // Dragging an endpoint previews the bend reset to the new midpoint, the same value
            // Resize will store.
            if (realSinglePointResizeAction.SinglePointIndex == 0)
            {
                minCoordinate = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.end.X) / 2 : (ptNow.Y + this.end.Y) / 2;
                this.Draw(g, ptNow, this.end, minCoordinate, true);
            }
            else if (realSinglePointResizeAction.SinglePointIndex == 1)
            {
                minCoordinate = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.start.X) / 2 : (ptNow.Y + this.start.Y) / 2;
                this.Draw(g, this.start, ptNow, minCoordinate, true);
            }
            else
            {
                // The middle handle moves only the bend, taking ptNow.X for Vertical or ptNow.Y
                // otherwise.
                minCoordinate = this.elbowType == ElbowType.Vertical ? ptNow.X : ptNow.Y;
                this.Draw(g, this.start, this.end, minCoordinate, true);
            }
        }

        /// <summary>
        /// Both branches apply the same updates; the first runs them only when ptNow is inside the
        /// canvas. Moving an endpoint discards any custom bend and resets it to the midpoint, e.g.
        /// Vertical with end (100,50) and new start (20,0) gives (20 + 100) / 2 = 60.
        /// </summary>
        public override void Resize(IResizeAction action, Point ptNow)
        {
            if (this.CheckBoundary && this.canvasBoundary != null)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (!rect.Contains(ptNow))
                {
                    return;
                }
                SinglePointResizeAction realSinglePointResizeAction = (SinglePointResizeAction)action;
                if (realSinglePointResizeAction.SinglePointIndex == 0)
                {
                    this.start = ptNow;
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.end.X) / 2 : (ptNow.Y + this.end.Y) / 2;
                    return;
                }
                if (realSinglePointResizeAction.SinglePointIndex == 1)
                {
                    this.end = ptNow;
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.start.X) / 2 : (ptNow.Y + this.start.Y) / 2;
                }
                else
                {
                    // Index 2 leaves both endpoints in place and stores ptNow's coordinate on the
                    // bend axis as the new bend.
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? ptNow.X : ptNow.Y;
                }
            }
            else
            {
                SinglePointResizeAction realSinglePointResizeAction = (SinglePointResizeAction)action;
                if (realSinglePointResizeAction.SinglePointIndex == 0)
                {
                    this.start = ptNow;
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.end.X) / 2 : (ptNow.Y + this.end.Y) / 2;
                }
                else if (realSinglePointResizeAction.SinglePointIndex == 1)
                {
                    this.end = ptNow;
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? (ptNow.X + this.start.X) / 2 : (ptNow.Y + this.start.Y) / 2;
                }
                else
                {
                    this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? ptNow.X : ptNow.Y;
                }
            }
        }

        /// <summary>
        /// Checks both translated endpoints against the canvas before changing anything, so a
        /// rejected move leaves start, end and the bend untouched.
        /// </summary>
        public override void Move(int deltX, int deltY)
        {
            Point pt1 = this.start, pt2 = this.end;
            pt1.Offset(deltX, deltY);
            pt2.Offset(deltX, deltY);
            if (this.canvasBoundary != null)
            {
                Rectangle rect = this.canvasBoundary.Value;
                if (this.CheckBoundary && !rect.Contains(pt1))
                {
                    return;
                }
                if (this.CheckBoundary && !rect.Contains(pt2))
                {
                    return;
                }
            }
            this.start.Offset(deltX, deltY);
            this.end.Offset(deltX, deltY);
            // Reads the bend through the property, which fills it from the already shifted
            // endpoints if it was unset, then adds deltX for Vertical or deltY otherwise.
            int minCoordinate = this.TurningPointCoordinate;
            this.turningPointCoordination = this.elbowType == ElbowType.Vertical ? minCoordinate + deltX : minCoordinate + deltY;
        }
    }
}
