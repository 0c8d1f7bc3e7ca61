/*
 * Lets the user select, drag, copy and resize views on a page with the mouse. A press first tests
 * for a resize hot point and otherwise lets the page update the selection at the click. It then
 * picks one of three modes: Resize, Move, or GroupChoose when nothing is selected. Moves note
 * whether the cursor really left the press point and drive a live preview in Draw. The release
 * applies the resize, the move or a Ctrl-copy, or a rubber-band group choice, and relies on state
 * left by the press and moves.
 */
using SOLTADEX.Passive;
using SOLTADEX.Paint;
using System;
using System.Drawing;
using ViewBases;

namespace CurveViews
{
    class SelectTool : ToolBase
    {
        public SelectTool(IPage page, IPaintPanel paintPanel, CoordinateTransformatter transformatter)
            : base(page, paintPanel)
        {
            this.transformatter = transformatter;
        }

        public override void OnMouseDown(Point cursor)
        {
            base.OnMouseDown(cursor);
            this.hasMoved = false;
            this.isSelected = null;

            //check if I hit a hot point of a selected paint object:
            IResizeAction hotPoint = this.page.HotPointTest(cursor);
            // Returning here skips ClickAt, so pressing a handle resizes without changing which
            // views are selected.
            if (hotPoint != null)
            {
                this.resizeHandler = hotPoint;
                this.mode = SelectionMode.Resize;
                this.paintPanel.SetCursor(SoltadexCursor.Cross);
                this.paintPanel.Refresh();
                return;
            }

            // The hit view's selection is read before ClickAt can change it, so a Ctrl-click with
            // no drag can later be set relative to the state before the press.
            IView theview = this.page.HitTest(cursor);
            if (theview != null)
            {
                this.isSelected = theview.Selected;
            }

            this.page.ClickAt(this.paintPanel, cursor, this.paintPanel.IsCtrlDown(), this.transformatter);
            // The mode follows the selection after the click: with no selected view, a drag
            // becomes a rubber-band choice.
            this.mode = this.page.SelectedViewList.Count == 0 ? SelectionMode.GroupChoose : SelectionMode.Move;
            if (this.mode == SelectionMode.Move)
            {
                this.paintPanel.SetCursor(this.paintPanel.IsCtrlDown() ? SoltadexCursor.Hand : SoltadexCursor.SizeAll);
            }

            this.paintPanel.Refresh();
        }

        public override void OnMouseUp(Point cursor)
        {
            // Ignores a release when no press is in progress.
            if (!this.isFinished)
                return;

            base.OnMouseUp(cursor);

            // A release at the press point never resizes or moves, because it falls through to the
            // GroupChoose branch.
            if (!this.hasMoved)
            {
                this.mode = SelectionMode.GroupChoose;
            }

            switch (this.mode)
            {
                case SelectionMode.Resize:
                    this.page.ResizeView(this.resizeHandler, cursor, true);
                    this.paintPanel.SetCursor(SoltadexCursor.Default);
                    this.resizeHandler = null;
                    break;

                case SelectionMode.Move:
                    if (this.paintPanel.IsCtrlDown())
                    {
                        //copy the selected views to the new place:
                        foreach (IView item in this.page.SelectedViewList)
                        {
                            // Each clone is shifted by the drag offset and added as a new view,
                            // and the original is deselected; for example, a press at (10,10) and
                            // release at (40,25) puts the copies 30 right and 15 down.
                            IView tempv = (IView)item.Clone();
                            tempv.Move(cursor.X - this.startPoint.X, cursor.Y - this.startPoint.Y);
                            this.page.NewView(tempv);
                            item.Selected = false;
                        }
                        break;
                    }

                    this.page.MoveSlectedViews(cursor.X - this.startPoint.X, cursor.Y - this.startPoint.Y);
                    break;

                default:
                    if (this.hasMoved)
                    {
                        Rectangle group = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, cursor);
                        this.page.GroupChoose(group, this.paintPanel.IsCtrlDown());
                        break;
                    }

                    // A Ctrl-click without a drag sets the hit view to the opposite of its state
                    // before the press; for example, a view selected before the press ends with
                    // Selected = false.
                    if (this.paintPanel.IsCtrlDown() && this.isSelected.HasValue)
                    {
                        IView hitview = this.page.HitTest(cursor);
                        hitview.Selected = !this.isSelected.Value;
                    }
                    break;
            }// end of switch

            this.paintPanel.Refresh();
        }

        public override void OnMouseMove(Point cursor)
        {
            if (!this.isFinished)
                return;

            base.OnMouseMove(cursor);
            this.isDirty = true;
            this.endPoint = cursor;

            // Nothing counts as a drag until the cursor first leaves the press point. Once
            // hasMoved is set it stays set until the next press, even if the cursor comes back.
            if (!this.hasMoved && this.startPoint.Equals(cursor))
                return;

            this.hasMoved = true;

            if (this.mode == SelectionMode.Resize)
            {
                this.paintPanel.SetCursor(SoltadexCursor.Cross);
            }
            else if (this.mode == SelectionMode.Move)
            {
                this.paintPanel.SetCursor(this.paintPanel.IsCtrlDown() ? SoltadexCursor.Hand : SoltadexCursor.SizeAll);
            }

            this.paintPanel.Refresh();
        }

        public override void Draw(ISysRender draw)
        {
            // isDirty is true only between the first move and the release, so a bare click draws
            // no preview.
            if (!this.isDirty)
                return;

            if (this.mode == SelectionMode.Move)
            {
                foreach (var item in this.page.SelectedViewList)
                {
                    item.DrawOnMoving(draw, this.startPoint, this.endPoint);
                }
                return;
            }

            if (this.mode == SelectionMode.Resize)
            {
                this.resizeHandler.Target.DrawOnResizing(this.resizeHandler, draw, this.endPoint);
                return;
            }

            draw.DrawRectangle(this.LineColor, ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, this.endPoint), this.LineWidth, this.LineDash);
        }

        #region extra

        CoordinateTransformatter transformatter;
        bool hasMoved = false;
        /// <summary>
        /// Selection of the view under the press, taken before ClickAt; null when the press hit no
        /// view or hit a resize hot point.
        /// </summary>
        bool? isSelected= null;
        SelectionMode mode;
        /// <summary>
        /// Handle returned by HotPointTest, used while in Resize mode and cleared once the resize
        /// is applied.
        /// </summary>
        IResizeAction resizeHandler;
        #endregion

        internal enum SelectionMode
        {
            GroupChoose,
            Move,
            Resize
        }
    }

}
