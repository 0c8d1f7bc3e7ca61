/*
 * Wraps an IPaintPanel so that the current Page can be drawn, edited and scrolled on it. The
 * constructor subscribes to the panel's paint, key, mouse-up, wheel and scroll events and creates
 * a PaintViewController and a WorkSpaceDevice. It shares one CoordinateTransformatter with both of
 * them, so scale and scroll offsets agree across drawing and mouse handling. Panel points are
 * turned into page coordinates before hit tests and menu events. Tool settings go to the
 * controller and, once a page is set, also to the selected views. Most members dereference the
 * page, so SetPage with a non-null page must come first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ESBasic;
using SOLTADEX.Passive;
using PaintTools;

namespace SOLTADEX.Paint
{
    public class ViewCanvas
    {
        #region 引发的事件

        /// <summary>
        /// Raised only by NewPage; the canvas does not create the page itself, so nothing happens
        /// unless a subscriber does.
        /// </summary>
        public event CbGeneric NewPageClicked;

        /// <summary>
        /// Raised only by RemovePage; deleting the page is left entirely to the subscriber.
        /// </summary>
        public event CbGeneric DeletePageClicked;

        #endregion

        #region 渲染相关的事件

        /// <summary>
        /// Invoked by DrawOnPanel with the same render object before the page draws, so anything
        /// drawn here lies underneath the views.
        /// </summary>
        public event CbGeneric<ISysRender> DrawFirst;

        /// <summary>
        /// Invoked after the page has drawn, so anything drawn here lies on top of every view.
        /// </summary>
        public event CbGeneric<ISysRender> DrawLast;

        #endregion

        /// <summary>
        /// Raised by CallRightMenu when the right button is released over no view; the point is
        /// already in page coordinates.
        /// </summary>
        public event CbGeneric<Point> CallBlankContextMenu;

        /// <summary>
        /// Raised by CallRightMenu when a view lies under the released right button, with the
        /// page-coordinate point and that view.
        /// </summary>
        public event CbGeneric<Point, IView> CallViewContextMenu;

        #region 箭头
        //Key Move:
        private int keyMoveDistance = 10;
        /// <summary>
        /// Page units that one arrow-key press moves the selection; the default is 10 and no range
        /// is checked, so a negative value reverses every direction.
        /// </summary>
        public int KeyMoveDistance
        {
            get
            {
                return keyMoveDistance;
            }
            set
            {
                keyMoveDistance = value;
            }
        }

        //Move by Arrow Key
        private bool arrowKeyEnabled = false;
        /// <summary>
        /// Arrow keys are ignored by HandleKey until this is set; Delete, Escape, Tab and the Ctrl
        /// shortcuts work regardless.
        /// </summary>
        public bool ArrowKeyEnabled
        {
            get
            {
                return arrowKeyEnabled;
            }
            set
            {
                arrowKeyEnabled = value;
            }
        }

        #endregion

        IPaintPanel paintPanel;
        /// <summary>
        /// Shared with the controller and the WorkSpaceDevice; it holds Scale and the scroll values
        /// that turn panel points into page points.
        /// </summary>
        CoordinateTransformatter scaleTransformatter;
        /// <summary>
        /// Owns the read-only flag, the current ViewType and the tool settings (dash, width,
        /// colours, text font and size) used for new drawings.
        /// </summary>
        PaintViewController eventHandler;
        /// <summary>
        /// Null until SetPage receives a page; members without a null check throw if called before
        /// that.
        /// </summary>
        private Page m_pageManager;

        #region 粘贴板

        /// <summary>
        /// Holds whatever SelectedViewList returned at copy or cut time, and after a paste the
        /// clones just pasted, so each repeated paste builds on the previous one.
        /// </summary>
        private System.Collections.Generic.IList<IView> copiedList;
        #endregion

        /// <summary>
        /// The canvas draws on the given panel: the page first, then the current tool's preview
        /// and the laser pointer; the panel's keys, right button, wheel and scroll reach the canvas.
        /// </summary>
        public ViewCanvas(IPaintPanel paintPanel)
        {
            this.paintPanel = paintPanel;
            this.scaleTransformatter = new CoordinateTransformatter();
            // The panel's drawing matrix starts at scale 1; SetScacle later changes it together
            // with the transformatter.
            this.paintPanel.Matrix = new SoltadexMatrix() { Scale = 1f };
            this.paintPanel.Paint += new CbGeneric<ISysRender>(this.DrawOnPanel);
            this.paintPanel.PreviewKeyDown += new CbGeneric<int, bool>(this.HandleKey);
            this.paintPanel.MouseUp += new CbGeneric<bool, Point>(this.CallRightMenu);
            this.paintPanel.MouseWheel += new CbGeneric<int>(this.UpdateMouseWheel);
            this.paintPanel.Scroll += new CbGeneric(this.OnWorkSpaceScrolled);
            // The controller gets the same transformatter, so its mouse handling uses the same
            // scale and scroll offsets as this class.
            this.eventHandler = new PaintViewController(paintPanel, this.scaleTransformatter);
            // Any switch to a tool other than ViewType.None hides the laser pointer through
            // CheckLaser.
            this.eventHandler.AddViewSwitchedHandler(new CbGeneric<ViewType>(this.CheckLaser));
            this._workSpaceDevice = new WorkSpaceDevice(paintPanel, this.scaleTransformatter);
        }

        #region 状态

        /// <summary>
        /// Passes straight through to the current page, so a page must be set first.
        /// </summary>
        public bool NewViewSelected
        {
            get
            {
                return m_pageManager.NewViewSelected;
            }
            set
            {
                m_pageManager.NewViewSelected = value;
            }
        }
        /// <summary>
        /// ReadOnly is the event handler's read-only flag. SortH, SortV, InsertImage and
        /// ChangeLaserPointerState test the same flag directly, so they are blocked while ReadOnly
        /// is set.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return eventHandler.IsReadOnly();
            }
            set
            {
                eventHandler.SetReadOnly(value);
                // The panel cursor shows No while read-only and returns to Arrow when the flag is
                // cleared.
                paintPanel.SetCursor(value ? SoltadexCursor.No : SoltadexCursor.Arrow);
            }
        }

        /// <summary>
        /// Kept here so the setting can be applied to every page handed to SetPage later, not only
        /// to the current one.
        /// </summary>
        bool displayBorder = false;//是否显示边界
        public bool DisplayBorder
        {
            get
            {
                return displayBorder;
            }
            set
            {
                displayBorder = value;
                // Without a page the value is only stored; SetPage copies it to the page it
                // receives.
                if (null != m_pageManager)
                {
                    this.m_pageManager.DisplayBorder = value;
                }
            }
        }

        #endregion

        #region 控制相关的对象与配置

        WorkSpaceDevice _workSpaceDevice;
        public WorkSpaceDevice WorkSpaceDevice
        {
            get
            {
                return _workSpaceDevice;
            }
        }
        /// <summary>
        /// Passes straight through to the WorkSpaceDevice created in the constructor.
        /// </summary>
        public bool SpringEventWhenScrollWorkSpace
        {
            get
            {
                return _workSpaceDevice.SpringEventWhenScrollWorkSpace;
            }
            set
            {
                _workSpaceDevice.SpringEventWhenScrollWorkSpace = value;
            }
        }
       
        #endregion

        #region 背景
        public SoltadexImage BackgroundImage
        {
            get
            {
                // Without a page the getter returns null and the setter silently ignores the
                // value.
                if (null == m_pageManager)
                {
                    return null;
                }
                else
                {
                    return m_pageManager.BackImage;
                }
            }
            set
            {
                if (null == m_pageManager)
                {
                    return;
                }
                else
                {
                    m_pageManager.BackImage = value;
                }
            }
        }

        /// <summary>
        /// Applied to the panel on set and again each time SetPage receives a non-null page,
        /// because a null page turns the panel gray.
        /// </summary>
        Color m_backgroundColor;
        public Color BackgroundColor
        {
            get
            {
                return m_backgroundColor;
            }
            set 
            {
                m_backgroundColor = value;
                paintPanel.BackColor = value;
            }
        }
        #endregion

        private bool focusOnNewViewByOther = false;
        /// <summary>
        /// 其他人新建View时，是否选中该View并滚动使其可见。
        /// </summary>
        public bool FocusOnNewViewByOther
        {
            get
            {
                return this.focusOnNewViewByOther;
            }
            set
            {
                this.focusOnNewViewByOther = value;
            }
        }

        /// <summary>
        /// 当前显示的页面管理器，显示的页面就是当前的页
        /// </summary>
        public Page CurrentPage
        {
            get { return m_pageManager; }
        }

        private void CheckLaser(ViewType viewType)
        {
            // ViewType.None, which ChangeLaserPointerState switches to, leaves the pointer's
            // visibility as it is; every other type hides it.
            if (viewType == ViewType.None)
            {
                return;
            }
            _workSpaceDevice.LaserPointerVisible = false; 
        }

        /// <summary>
        /// 设置当前显示的PageManager
        /// </summary>
        /// <param name="mgr"></param>
        public void SetPage(Page mgr)
        {
            // The old page is unsubscribed first, even when the new one is null, so it can no
            // longer trigger reveals on this canvas.
            if (null != m_pageManager)
            {
                this.m_pageManager.ViewAddedByOther -= new CbView(OnViewAddedByOther);
            }
            // For a null page only the gray background is set after that; the field and the
            // controller keep what they had.
            if (null == mgr)
            {
                this.paintPanel.BackColor = Color.Gray;
                return;
            }
            // The incoming page takes the canvas's border setting, which may have been set while
            // another page or none was shown.
            mgr.DisplayBorder = this.displayBorder;
            this.paintPanel.BackColor = m_backgroundColor;
            this.m_pageManager = mgr;
            this.m_pageManager.ViewAddedByOther += new CbView(OnViewAddedByOther);
            this.eventHandler.SetPage(m_pageManager);
            // Selection is cleared and the Operation tool chosen, so no tool state from the
            // previous page carries over.
            m_pageManager.SelectNone();
            this.eventHandler.SwitchView(ViewType.Operation);
            Rectangle bounds = m_pageManager.GetBoundary();
            // The scroll area is the page boundary times the current scale; for example, an
            // 800x600 page at Scale 1.5 gives 1200x900.
            paintPanel.AutoScrollMinSize = new Size((int)(bounds.Width * scaleTransformatter.Scale), (int)(bounds.Height * scaleTransformatter.Scale));
            paintPanel.Refresh();
        }
        /// <summary>
        /// Recomputes the scroll area after the page boundary changes, with the same formula as
        /// SetPage but without the extra 5 pixels that SetScacle adds; it does nothing without a
        /// page.
        /// </summary>
        public void OnPageBoundaryChanged()
        {
            if (null == m_pageManager)
            {
                return;
            }
            Rectangle bounds = m_pageManager.GetBoundary();
            paintPanel.AutoScrollMinSize = new Size((int)(bounds.Width * scaleTransformatter.Scale), (int)(bounds.Height * scaleTransformatter.Scale));
            paintPanel.Refresh();
        }
        /// <summary>
        /// Converts a panel-pixel rectangle into page units by dividing each value by the current
        /// Scale; at Scale 2, (100, 50, 400, 300) becomes (50, 25, 200, 150).
        /// </summary>
        private Rectangle TransformateMouseRectangle(System.Drawing.Rectangle rect, float scale)
        {
            return new Rectangle((int)(rect.X / this.scaleTransformatter.Scale), (int)(rect.Y / this.scaleTransformatter.Scale), (int)(rect.Width / this.scaleTransformatter.Scale), (int)(rect.Height / this.scaleTransformatter.Scale));
        }

        #region 添加View
        /// <summary>
        /// 其他人添加View时的响应函数，选中该View并滚动使其可见。
        /// </summary>
        private void OnViewAddedByOther(int shape, IView view)
        {
            // Ignored unless FocusOnNewViewByOther is set, and also once the panel is disposed.
            if (!focusOnNewViewByOther)
            {
                return;
            }
            if (paintPanel.IsDisposed)
            {
                return;
            }
            // The canvas and the view are packed into a context object so the reveal can run later
            // as a parameterless callback through ActionOnUI.
            ViewRevealContext context = new ViewRevealContext();
            context.Canvas = this;
            context.View = view;
            paintPanel.ActionOnUI(new CbGeneric(context.Reveal));
        }
        /// <summary>
        /// 设置缩放比例
        /// </summary>
        /// <param name="factor"></param>
        public void SetScacle(PageZoomFactor factor)
        {
            // The factor's integer value is read as a percent; 150 gives Scale 1.5.
            float scale= (int)factor / 100.00f;
            this.scaleTransformatter.Scale = scale;
            Rectangle bounds = m_pageManager.GetBoundary();
            // Transformatter and panel matrix get the same scale so that drawn positions and
            // hit-tested positions agree.
            paintPanel.Matrix.Scale = scale;
            // The scroll area is the scaled boundary plus 5 pixels in each direction; this needs a
            // page, since the boundary is read without a check.
            paintPanel.AutoScrollMinSize = new Size((int)(bounds.Width * scale)+5, (int)(bounds.Height * scale)+5);
            paintPanel.Refresh();
        }

        /// <summary>
        /// 获取适应高度的缩放比例
        /// </summary>
        public float GetFitHeightScale()
        {
            Rectangle bounds = m_pageManager.GetBoundary();
            // Leaves a 20-pixel margin; for example, a 620-pixel panel and a 1200-unit page give
            // 0.5. A zero page height gives float infinity rather than an exception.
            return (float)(paintPanel.Height - 20) / bounds.Height;
        }

        /// <summary>
        /// 获取适应宽度的缩放比例
        /// </summary>
        public float GetFitWidthScale()
        {
            Rectangle bounds = m_pageManager.GetBoundary();
            // Same as GetFitHeightScale, but with widths; a 1020-pixel panel and a 2000-unit page
            // give 0.5.
            return (float)(paintPanel.Width - 20) / bounds.Width;
        }
        #endregion

        #region public functions
        /// <summary>
        /// Draws DrawFirst, then the page, then DrawLast. Any exception, including the one thrown
        /// when no page is set, is caught and dropped, so the paint event always ends normally.
        /// </summary>
        private void DrawOnPanel(SOLTADEX.Passive.ISysRender render)
        {
            try
            {
                if (null != this.DrawFirst)
                {
                    DrawFirst(render);
                }
                m_pageManager.Draw(render);
                if (null != this.DrawLast)
                {
                    DrawLast(render);
                }
            }
            catch (System.Exception)
            {
            }
        }
        private void CallRightMenu(bool handled, Point mouseLocation)
        {
            // Read-only blocks context menus and right clicks on the page entirely.
            if (ReadOnly)
            {
                return;
            }
            // The panel point is translated to page coordinates before anything else, using the
            // shared scale and scroll values.
            Point clickPos = scaleTransformatter.Translate(mouseLocation);
            if (handled)
            {
                return;
            }
            // The hit test runs before ClickRightMouseButton, so the choice of menu depends on the
            // view that was under the cursor before the page reacts to the click.
            IView hittedView = m_pageManager.HitTest(clickPos);
            m_pageManager.ClickRightMouseButton(clickPos);
            paintPanel.Refresh();
            if (null != hittedView)
            {
                if (null != this.CallViewContextMenu)
                {
                    CallViewContextMenu(clickPos, hittedView);
                }
            }
            else
            {
                if (null != this.CallBlankContextMenu)
                {
                    CallBlankContextMenu(clickPos);
                }
            }
        }

        #endregion

        #region 键盘对象

        /// <summary>
        /// Checks are ordered: read-only blocks everything, then Delete, Escape, the Ctrl shortcuts
        /// and Tab are tried, and arrows come last, only when ArrowKeyEnabled is set. Each match
        /// refreshes as needed and returns.
        /// </summary>
        private void HandleKey(int keyValue, bool ControlPressed)
        {
            // keyValue 37-left,38-up,39-right,40-down.
            if (ReadOnly)
            {
                return ;
            }

            // Delete removes the selection without needing Ctrl.
            if (keyValue == 46) // Delete
            {
                this.m_pageManager.RemoveSelectedViews();
                paintPanel.Refresh();
                return;
            }

            if (keyValue == 27) // Escape: hide laser pointer, back to operation
            {
                _workSpaceDevice.LaserPointerVisible = false;
                eventHandler.SwitchView(ViewType.Operation);
                paintPanel.Refresh();
                return;
            }

            if (ControlPressed && keyValue == 65) // A/a: Select All View
            {
                this.m_pageManager.SelectAll();
                paintPanel.Refresh();
                return;
            }

            if (ControlPressed && keyValue == 67) // C/c: Copy Views
            {
                this.CopySelectedViews();
                return;
            }

            if (ControlPressed && keyValue == 86) // V/v:  Paste
            {
                this.PasteCopyViews();
                return;
            }

            if (ControlPressed && keyValue == 88) // X/x : Cut Views
            {
                this.CutSelectedViews();
                return;
            }

            // Tab clears the selection only when the page has a reference view and at least one
            // selected view; otherwise nothing is refreshed.
            if (keyValue == 9) // Tab: clear selection
            {
                if (null == this.m_pageManager.ReferenceView)
                {
                    return;
                }
                if (this.m_pageManager.SelectedViewList.Count == 0)
                {
                    return;
                }
                this.m_pageManager.SelectNone();
                paintPanel.Refresh();
                return;
            }

            // Any other key ends here, before the ArrowKeyEnabled check.
            if (keyValue != 37 && keyValue != 38 && keyValue != 39 && keyValue != 40)
            {
                return;
            }

            if (!this.ArrowKeyEnabled)
            {
                return;
            }


            if (keyValue == 37) // left move
            {
                // With the default distance of 10, each left press shifts every selected view by
                // -10 on X.
                this.m_pageManager.MoveSlectedViews(-KeyMoveDistance, 0);
                paintPanel.Refresh();
                return;
            }

            if (keyValue == 38) // up move
            {
                this.m_pageManager.MoveSlectedViews(0, -KeyMoveDistance);
                paintPanel.Refresh();
                return;
            }

            if (keyValue == 39) // right move
            {
                this.m_pageManager.MoveSlectedViews(KeyMoveDistance, 0);
                paintPanel.Refresh();
                return;
            }

            if (keyValue == 40) // down move
            {
                this.m_pageManager.MoveSlectedViews(0, KeyMoveDistance);
                paintPanel.Refresh();
                return;
            }
        }

        #endregion

        #region 在鼠标和键盘中均会调用的函数


        /// <summary>
        /// Wheel and scroll both resync the stored offsets, because either can change the panel's
        /// scroll position.
        /// </summary>
        private void UpdateMouseWheel(int amount)
        {
            this.UpdateWorkSpaceScrollbar();
        }

        private void OnWorkSpaceScrolled()
        {
            UpdateWorkSpaceScrollbar();
        }

        /// <summary>
        /// Turns the panel scroll position into page units by dividing by Scale, e.g. X of -300 at
        /// Scale 1.5 gives -200. The result is stored in the transformatter for mouse translation
        /// and in the matrix offsets for drawing.
        /// </summary>
        private void UpdateWorkSpaceScrollbar()
        {
            scaleTransformatter.HScrollValue = (int)(paintPanel.AutoScrollPosition.X / scaleTransformatter.Scale);
            paintPanel.Matrix.OffsetX = scaleTransformatter.HScrollValue;
            scaleTransformatter.VScrollValue = (int)(paintPanel.AutoScrollPosition.Y / scaleTransformatter.Scale);
            paintPanel.Matrix.OffsetY = scaleTransformatter.VScrollValue;
            paintPanel.Refresh();
        }

        /// <summary>
        /// Sets the panel to the origin and copies the positions read back into the transformatter
        /// and the matrix; unlike UpdateWorkSpaceScrollbar it does not refresh.
        /// </summary>
        private void ResetScrollPosition()
        {
            paintPanel.AutoScrollPosition = new Point(0, 0);
            scaleTransformatter.HScrollValue = paintPanel.AutoScrollPosition.X;
            scaleTransformatter.VScrollValue = (paintPanel.AutoScrollPosition.Y);
            paintPanel.Matrix.OffsetX = scaleTransformatter.HScrollValue;
            paintPanel.Matrix.OffsetY = scaleTransformatter.VScrollValue;
        }

        #endregion

        #region 向粘贴版拷贝被选择的Views
        /// <summary>
        /// 向粘贴版拷贝被选择的Views
        /// </summary>
        public void CopySelectedViews()
        {
            // With an empty selection the previous clipboard content is kept.
            if (m_pageManager.SelectedViewList.Count == 0)
            {
                return;
            }
            else
            {
                this.copiedList = this.m_pageManager.SelectedViewList;
            }
        }
        /// <summary>
        /// 移除被选择的views，同时添加到粘贴版.
        /// </summary>
        public void CutSelectedViews()
        {
            if (m_pageManager.SelectedViewList.Count == 0)
            {
                return;
            }
            // The selection is stored before removal, so the removed views can still be pasted.
            this.copiedList = this.m_pageManager.SelectedViewList;
            this.m_pageManager.RemoveSelectedViews();
            paintPanel.Refresh();
        }
        /// <summary>
        /// 粘贴“剪切”或者“拷贝”的Views
        /// </summary>
        public void PasteCopyViews()
        {
            // Selection is cleared even when the clipboard is empty.
            m_pageManager.SelectNone();
            if (null == copiedList)
            {
                return;
            }
            // copy it before paste.
            System.Collections.Generic.IList<IView> newCopied = new System.Collections.Generic.List<IView>();
            foreach (IView view in copiedList)
            {
                // Each view is cloned, offset by 15 in X and Y and added through NewView. Storing
                // the clones back means a second paste lands 30 from the originals, a third 45,
                // and so on.
                IView newView = (IView)view.Clone();
                newView.Move(15, 15);
                m_pageManager.NewView(newView);
                newCopied.Add(newView);
            }
            copiedList = newCopied;
            paintPanel.Refresh();
        }
        #endregion

        #region 对选择的views执行操作
        /// <summary>
        /// 对一个View执行旋转操作，执行此操作后会导致在PaintPanel上进行重绘。
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="angle"></param>
        public void RotateView(string viewID, RotateAngle angle)
        {
            // Without a page the rotation is skipped and no refresh happens.
            if (null == m_pageManager)
            {
                return;
            }
            m_pageManager.RotateView(viewID, angle, true);
            paintPanel.Refresh();
        }
        /// <summary>
        /// 对第一个被选择的View执行旋转操作（该View需允许旋转）。
        /// </summary>
        /// <param name="angle"></param>
        public void RotateFirstSelectedView(RotateAngle angle)
        {
            // Needs a page; only the first selected view is rotated, and only when its AllowRotate
            // is true.
            if (null == m_pageManager.FirstSelectedView)
            {
                return;
            }
            if (!m_pageManager.FirstSelectedView.AllowRotate)
            {
                return;
            }
            m_pageManager.RotateView(m_pageManager.FirstSelectedView.ID, angle, true);
            paintPanel.Refresh();
        }
        /// <summary>
        /// 移除画布上被选择的views.
        /// </summary>
        public void RemoveSelectedViews()
        {
            this.m_pageManager.RemoveSelectedViews();
            paintPanel.Refresh();
        }
        /// <summary>
        ///  移除包含point的View，并且执行此操作后将导致在PaintPanel上进行重绘。
        /// </summary>
        /// <param name="location"></param>
        public void RemoveView(Point location)
        {
            if (null == m_pageManager)
            {
                return;
            }
            // The location goes straight to HitTest without translation, so callers must pass page
            // coordinates, as CallRightMenu's events do.
            IView view = m_pageManager.HitTest(location);
            if (null == view)
            {
                return;
            }
            m_pageManager.RemoveView(view.ID);
            paintPanel.Refresh();
        }
        /// <summary>
        /// 移除指定ID的View.
        /// </summary>
        public void RemoveView(string viewID)
        {
            if (null == m_pageManager)
            {
                return;
            }
            m_pageManager.RemoveView(viewID);
            paintPanel.Refresh();
        }
        /// <summary>
        /// 将选择的view移至最顶层。
        /// </summary>
        public void TopMostSelectedViews()
        {
            // One TopMost call per selected view, in the list's order, then a single refresh; the
            // three layer methods below follow the same pattern.
            foreach (IView view in m_pageManager.SelectedViewList)
            {
                m_pageManager.TopMost(view.ID, true);
            }
            paintPanel.Refresh();
        }

        /// <summary>
        /// 将选择的View移至最底层.
        /// </summary>
        public void BottomMostSelectedViews()
        {
            foreach (IView view in m_pageManager.SelectedViewList)
            {
                m_pageManager.BottomMost(view.ID, true);
            }
            paintPanel.Refresh();
        }

        /// <summary>
        /// 将选择的View向上移一层.
        /// </summary>
        public void TopStepSelectedViews()
        {
            foreach (IView view in m_pageManager.SelectedViewList)
            {
                m_pageManager.TopStep(view.ID, true);
            }
            paintPanel.Refresh();
        }

        /// <summary>
        /// 将选择的View向下移一层.
        /// </summary>
        public void BottomStepSelectedViews()
        {
            foreach (IView view in m_pageManager.SelectedViewList)
            {
                m_pageManager.BottomStep(view.ID, true);
            }
            paintPanel.Refresh();
        }

        /// <summary>
        /// 清除PaintPanel上的所有Views并重绘PaintPanel.
        /// </summary>
        public void Clear()
        {
            m_pageManager.Clear(true);
            paintPanel.Refresh();
        }

        /// <summary>
        /// 删除当页。
        /// </summary>
        public void RemovePage()
        {
            // Only raises DeletePageClicked; with no subscriber the call does nothing.
            if (null == this.DeletePageClicked)
            {
                return;
            }
            DeletePageClicked();
        }

        /// <summary>
        /// 新建一页。
        /// </summary>
        public void NewPage()
        {
            if (null == this.NewPageClicked)
            {
                return;
            }
            NewPageClicked();
        }

        /// <summary>
        /// Needs at least two selected views; the page aligns them on the Y of the reference view's
        /// center.
        /// </summary>
        public void SortH()
        {
            if (eventHandler.IsReadOnly())
            {
                return;
            }
            if (this.m_pageManager.SelectedViewList.Count < 2)
            {
                return;
            }
            this.m_pageManager.SortH(this.m_pageManager.ReferenceView.Center.Y);
            paintPanel.Refresh();
        }

        /// <summary>
        /// Like SortH, but aligning on the X of the reference view's center.
        /// </summary>
        public void SortV()
        {
            if (eventHandler.IsReadOnly())
            {
                return;
            }
            if (this.m_pageManager.SelectedViewList.Count < 2)
            {
                return;
            }
            this.m_pageManager.SortV(this.m_pageManager.ReferenceView.Center.X);
            paintPanel.Refresh();
        }
        #endregion
        #region 设置ViewType
        /// <summary>
        /// Read-only returns the current visibility unchanged. Otherwise the tool becomes
        /// ViewType.None, the pointer's visibility is flipped and the new value returned.
        /// </summary>
        public bool ChangeLaserPointerState()
        {
            // While read-only, nothing changes and the current visibility is returned.
            if (eventHandler.IsReadOnly())
            {
                return _workSpaceDevice.LaserPointerVisible;
            }
            eventHandler.SwitchView(ViewType.None);
            _workSpaceDevice.LaserPointerVisible = !_workSpaceDevice.LaserPointerVisible;
            bool laserPointerVisible = _workSpaceDevice.LaserPointerVisible;
            return laserPointerVisible;
        }
        public void SetCurrentViewType(ViewType viewType)
        {
            eventHandler.SwitchView(viewType);
        }
        #endregion
        #region 设置参数
        /// <summary>
        /// The controller's setting is updated even without a page, so later drawings use it. With
        /// a page it is also applied to the selection, then the panel is redrawn and regains focus;
        /// SetLineWidth, SetFilledColor, SetLineColor and SetTextFormat follow the same pattern.
        /// </summary>
        public void SetLineDash(bool lineDash)
        {
            eventHandler.SetLineDash(lineDash);
            if (this.m_pageManager == null)
            {
                return;
            }
            this.m_pageManager.SetLineDash4SelectedViews(lineDash);
            paintPanel.Refresh();
            paintPanel.Focus();
        }
        public void SetLineDash4SelectedViews()
        {
            // Reapplies the controller's current dash setting to whatever is selected now; this
            // needs a page.
            m_pageManager.SetLineDash4SelectedViews(eventHandler.LineDash());
            paintPanel.Refresh();
        }
        public void SetLineWidth(int lineWidth)
        {
            eventHandler.SetLineWidth(lineWidth);
            if (this.m_pageManager == null)
            {
                return;
            }
            this.m_pageManager.SetLineWidth4SelectedViews(lineWidth);
            paintPanel.Refresh();
            paintPanel.Focus();
        }
        public void SetLineWidth4SelectedViews()
        {
            m_pageManager.SetLineWidth4SelectedViews(eventHandler.LineWidth());
            paintPanel.Refresh();
        }
        public void SetTextBoxMinSize(Size minSize)
        {
            // Unlike the other setters, this one stores nothing in the controller when no page is
            // set.
            if (m_pageManager == null)
            {
                return;
            }
            eventHandler.SetTextSize(minSize);
        }
        public void SetFilledColor(Color filledColor)
        {
            eventHandler.SetFilledColor(filledColor);
            if (this.m_pageManager == null)
            {
                return;
            }
            this.m_pageManager.SetFilledColor4SelectedViews(filledColor);
            paintPanel.Refresh();
            paintPanel.Focus();
        }
        public void SetLineColor(Color lineColor)
        {
            eventHandler.SetLineColor(lineColor);
            if (this.m_pageManager == null)
            {
                return;
            }
            this.m_pageManager.SetLineColor4SelectedViews(lineColor);
            paintPanel.Refresh();
            paintPanel.Focus();
        }
        public void SetTextFormat(TextFont font)
        {
            eventHandler.SetTextFont(font);
            if (m_pageManager == null)
            {
                return;
            }
            this.m_pageManager.SetTextFont4SelectedViews(font);
            paintPanel.Refresh();
            paintPanel.Focus();
        }
        #endregion
        #region 插入图片，背景图片
        /// <summary>
        /// Returns null while read-only; otherwise it returns the ID that NewView gives the
        /// picture. Without a location, PictureView's one-argument constructor decides the
        /// placement.
        /// </summary>
        public string InsertImage(SOLTADEX.Passive.SoltadexImage image, Point? location = null)
        {
            // Returns null while read-only. Otherwise it returns the ID that NewView gives the
            // picture.
            if (eventHandler.IsReadOnly())
            {
                return null;
            }
            PictureView pictureView = !(location.HasValue) ? new PictureView(image) : new PictureView(image, location.Value);
            string newView = this.m_pageManager.NewView(pictureView);
            paintPanel.Refresh();
            return newView;
        }
        /// <summary>
        /// 将第一个被选择的图片View设为背景图片。
        /// </summary>
        public void SetBackImageFirstSelectedView()
        {
            if (null == m_pageManager.FirstSelectedView)
            {
                return;
            }
            // Only a picture view can become the background; any other first selection is ignored
            // without a refresh.
            PictureView pictureView = m_pageManager.FirstSelectedView as PictureView;
            if (pictureView != null)
            {
                m_pageManager.SetPictureViewAsBackImage(pictureView.ID, true);
                paintPanel.Refresh();
            }
        }
        public void ClearBackImage()
        {
            // Passing a null ID to the page clears its background image.
            m_pageManager.SetPictureViewAsBackImage(null, true);
            paintPanel.Refresh();
        }
        public System.Drawing.Rectangle GetPageBoundary()
        {
            return m_pageManager.GetBoundary();
        }
        #endregion

        /// <summary>
        /// Carries the canvas and the view so that Reveal can run as a parameterless callback.
        /// </summary>
        private sealed class ViewRevealContext
        {
            public ViewCanvas Canvas;
            public IView View;

            /// <summary>
            /// 选中View，并滚动PaintPanel使其可见。
            /// </summary>
            internal void Reveal()
            {
                this.Canvas.m_pageManager.SelectNone();
                this.View.Selected = true;
                IPaintPanel panel = this.Canvas.paintPanel;
                // The visible area is the panel's size at the current scroll position in panel
                // pixels; the next line turns it into page units.
                Rectangle visible = new Rectangle(-panel.AutoScrollPosition.X, -panel.AutoScrollPosition.Y, panel.Width, panel.Height);
                visible = this.Canvas.TransformateMouseRectangle(visible, 1f / this.Canvas.scaleTransformatter.Scale);
                // A view already fully visible only gets selected, with no scrolling.
                if (visible.Contains(this.View.Bounds))
                {
                    return;
                }

                if (this.View.Bounds.X < visible.X)
                {
                    // Scrolls so the view starts 100 page units inside the left edge, clamped at
                    // 0; a view at X 60 scrolls to 0.
                    int left = this.View.Bounds.X - 100;
                    if (left < 0)
                    {
                        left = 0;
                    }
                    panel.AutoScrollPosition = new Point((int)(left * this.Canvas.scaleTransformatter.Scale), -panel.AutoScrollPosition.Y);
                }

                if (this.View.Bounds.Y < visible.Y)
                {
                    int top = this.View.Bounds.Y - 100;
                    if (top < 0)
                    {
                        top = 0;
                    }
                    // Each assignment keeps the other axis by negating the position read back from
                    // the panel.
                    panel.AutoScrollPosition = new Point(-panel.AutoScrollPosition.X, (int)(top * this.Canvas.scaleTransformatter.Scale));
                }

                // Overshoot past the right and bottom edges plus a 100-unit margin. With visible X
                // 0 to 500 and a view at X 550 that is 100 wide, right is 650 - 500 + 100 = 250,
                // so the scroll moves to 250 times Scale.
                int right = this.View.Bounds.X + this.View.Bounds.Width - (visible.X + visible.Width) + 100;
                int bottom = this.View.Bounds.Y + this.View.Bounds.Height - (visible.Y + visible.Height) + 100;
                if (right > 0)
                {
                    panel.AutoScrollPosition = new Point((int)((visible.X + right) * this.Canvas.scaleTransformatter.Scale), -panel.AutoScrollPosition.Y);
                }
                if (bottom > 0)
                {
                    panel.AutoScrollPosition = new Point(-panel.AutoScrollPosition.X, (int)((visible.Y + bottom) * this.Canvas.scaleTransformatter.Scale));
                }
                // Syncs the transformatter and matrix offsets with the new scroll position and
                // redraws.
                this.Canvas.UpdateWorkSpaceScrollbar();
            }
        }
    }
}
