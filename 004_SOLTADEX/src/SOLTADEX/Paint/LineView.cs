/*
 * A line segment on the canvas, kept as two endpoints plus an arrow style that also sets its
 * ViewType. Bounds and Center are worked out from the ends on each read. Dragging the whole line
 * draws a preview with DrawOnMoving and commits with Move. Dragging one end starts with
 * HotPointTest, which returns a SinglePointResizeAction holding index 0 or 1; DrawOnResizing and
 * Resize then read that index. When CheckBoundary is set and a canvas boundary exists, a preview
 * or change is skipped if the new points leave the boundary.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive;
using ESBasic.Geometry;
using Handles;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 线段
    /// </summary>
    [Serializable]
    public partial class LineView : BaseView
    {
        #region 公共属性

        Point start; //象限坐标
        /// <summary>
        /// 线段端点
        /// </summary>
        public Point Start
        {
            get { return start; }
            set { this.start = value; }
        }

        Point end;
        public Point End
        {
            get { return end; }
            set { this.end = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// For the contract serializer, which sets the ends and arrow style afterwards.
        /// </summary>
        public LineView()
        {
        }

        public LineView(Point pt1, Point pt2):this(pt1, pt2, LineArrowStyle.None)
        {
        }

        public LineView(Point pt1, Point pt2, LineArrowStyle lineArrowStyle)
        {
            this.start = pt1;
            this.end = pt2;
            this.lineArrowStyle = lineArrowStyle;
        }

        #endregion

        /// <summary>
        /// Worked out from the arrow style on every read: None gives Line, Direction gives
        /// DirectionLine, and any other style gives BidirectionLine.
        /// </summary>
        public override ViewType ViewType
        {
            get 
            {
                if (this.LineArrowStyle == LineArrowStyle.None)
                {
                    return ViewType.Line;
                }
                else if(this.LineArrowStyle == LineArrowStyle.Direction)//单箭头
                {
                    return ViewType.DirectionLine;
                }
                else
                {
                    return ViewType.BidirectionLine;
                }
            }
        }

        LineArrowStyle lineArrowStyle;

        /// <summary>
        /// 线段箭头类型
        /// </summary>
        [System.ComponentModel.Category("属性")]
        [System.ComponentModel.DisplayName("箭头")]
        public LineArrowStyle LineArrowStyle
        {
            get { return lineArrowStyle; }
            set { this.lineArrowStyle = value;}
        }

        public override Rectangle Bounds
        {
            get
            {
                // Rebuilt from the current ends on each read, so it follows Move and Resize
                // without any cached state.
                return GeometryHelper.CreateRectangle(this.start, this.end);
            }
        }

        public override Point Center
        {
            get
            {
                // Integer division truncates toward zero: ends (1,0) and (4,0) give a center X of
                // 5/2 = 2, and ends (-3,0) and (0,0) give -1.
                return new Point(
                    (this.start.X + this.end.X) / 2,
                    (this.start.Y + this.end.Y) / 2
                    );
            }
        }

        public override bool Contains(Point pt)
        {
           return ViewHelper.PointIsOnLine(this.Start, this.End, pt);
        }

        public override void Draw(ISysRender g)
        {
            this.DrawLine(g, this.LineColor, this.start, this.end, false);
        }

        private void DrawLine(ISysRender g, Color color, Point s, Point e, bool drawBound)
        {
            g.DrawLine(color, this.LineWidth, s, e, this.LineDash, this.lineArrowStyle);

            // Handles are drawn only by the normal Draw, which passes false. The move and resize
            // previews pass true, so the preview line is drawn without handles.
            if (!drawBound && this.Selected)
            {
                Rectangle sRect = HandleHelper.GetHandleBounds(this.start);
                Rectangle eRect = HandleHelper.GetHandleBounds(this.end);

                g.DrawEllipse(this.Color4HotPoint, sRect, 1F, false);
                g.FillEllipse(this.Color4HotPoint, sRect);

                g.DrawEllipse(this.Color4HotPoint, eRect, 1F, false);
                g.FillEllipse(this.Color4HotPoint, eRect);
            }
        }

        /// <summary>
        /// 移动
        /// </summary>
        public override void Move(int deltX, int deltY)
        {
            // Point is a struct, so these are trial copies. The fields stay unchanged until both
            // shifted ends are known to fit.
            Point sOuterPt = this.start;
            sOuterPt.Offset(deltX, deltY);
            Point eOuterPt = this.end;
            eOuterPt.Offset(deltX, deltY);

            // All or nothing: if either end would leave the canvas, the line does not move. For
            // example, ends (10,10) and (50,20) in canvas (0,0,100,100), moved by (60,0), would
            // put the end at (110,20), so nothing changes.
            if (this.CheckBoundary && this.canvasBoundary.HasValue && (!this.canvasBoundary.Value.Contains(sOuterPt) || !this.canvasBoundary.Value.Contains(eOuterPt)))
            {
                return;
            }

            // Offset is called on the fields themselves, so it changes them in place. Calling it
            // through the Start or End property would only change a returned copy.
            this.start.Offset(deltX, deltY);
            this.end.Offset(deltX, deltY);
        }

        public override void DrawOnMoving(ISysRender g, Point start, Point ptNow)
        {
            Point s = this.start;
            Point e = this.end;

            // The parameter named start is the drag origin and hides the field, so this.start is
            // the line's own end. Both ends shift by the distance the mouse has moved since the
            // drag began.
            s.Offset(ptNow.X - start.X, ptNow.Y - start.Y);//平移量：鼠标的浮动量
            e.Offset(ptNow.X - start.X, ptNow.Y - start.Y);

            if (this.canvasBoundary.HasValue)
            {
                if (this.CheckBoundary && (!canvasBoundary.Value.Contains(s) || !canvasBoundary.Value.Contains(e)))
                {
                    return;
                }

            }

            this.DrawLine(g, this.Color4Moving, s, e, true);
        }

        public override IResizeAction HotPointTest(Point pt)
        {
            // The start handle is tested first, so where the two handles overlap on a short line,
            // the start end wins.
            Rectangle rectStart = HandleHelper.GetHandleBounds(this.start);
            IResizeAction action;
            if (rectStart.Contains(pt))
            {
                action = new SinglePointResizeAction(this, 0);
            }
            else
            {
                Rectangle rectEnd = HandleHelper.GetHandleBounds(this.end);
                // Index 1 means the end point; the result is null when the point hits neither
                // handle.
                action = rectEnd.Contains(pt) ? new SinglePointResizeAction(this, 1) : null;
            }

            return action;
        }

        public override void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
        {
            // The action must be a SinglePointResizeAction, such as HotPointTest returns; any
            // other type throws InvalidCastException.
            SinglePointResizeAction subAction = (SinglePointResizeAction)action;

            Point s, e;
            if (subAction.SinglePointIndex == 0)
            {
                //start
                s = ptNow;
                e = this.end;
            }
            else
            {
                //end
                s = this.start;
                e = ptNow;
            }

            // Only the dragged point is tested against the canvas; the end that stays fixed is not
            // checked.
            if (this.CheckBoundary && this.canvasBoundary.HasValue)
            {
                Rectangle bound = canvasBoundary.Value;
                if (!bound.Contains(ptNow))
                {
                    return;
                }
            }

            this.DrawLine(g, this.Color4Moving, s, e, true);
        }

        public override void Resize(IResizeAction action, Point ptNow)
        {
            // The boundary test runs before the cast, so an out-of-bounds point returns without
            // reading the action.
            if (this.CheckBoundary)
            {
                if (this.canvasBoundary.HasValue)
                {
                    Rectangle bound = canvasBoundary.Value;
                    if (!bound.Contains(ptNow))
                    {
                        return;
                    }
                }
            }

            SinglePointResizeAction subAction = (SinglePointResizeAction)action;

            // Any index other than 0 moves the end.
            if (subAction.SinglePointIndex == 0)
            {
                //start
                this.start = ptNow;
            }
            else
            {
                //end
                this.end = ptNow;
            }

        }
    }
}
