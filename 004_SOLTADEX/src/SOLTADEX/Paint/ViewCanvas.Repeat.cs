/*
 * Connects a paint panel to one Page at a time. It passes mouse, keyboard and scroll input to the
 * page, applies tool settings through the PaintViewController and repaints the panel after each
 * change. Zoom and scrolling live in two places, the local CoordinateTransformatter and the
 * panel's own Matrix, and SetScacle and SetScrollValue write both so drawing and point translation
 * stay in step. SetPage should run first, because many members use the current page without a null
 * check. Copy, cut and paste share the _pasteViews list, and page creation and deletion are only
 * raised as events for the owner to handle.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Passive;
using System.Drawing;
using ESBasic;
using PaintTools;

namespace SOLTADEX.Paint
{
    public class ViewCanvas
    {
        //# widget
        IPaintPanel _pnlCanvas;
        /// <summary>
        /// Local zoom and scroll state. Its scale converts panel pixels to page coordinates and has
        /// to match the panel's own Matrix, which SetScacle and SetScrollValue update together.
        /// </summary>
        CoordinateTransformatter _matrix;

        /// <summary>
        /// Holds the active tool and the current line, colour and text settings. Most setters below
        /// store values here even when no page is shown.
        /// </summary>
        PaintViewController _paintArgument;
        Page _currentPage;

        /// <summary>
        /// Copy and cut store the page's selection list here. Each paste replaces it with the
        /// clones it just made, so repeated pastes step further out.
        /// </summary>
        IList<IView> _pasteViews;//# copying views

        #region Events
        //# events
        public event CbGeneric NewPageClicked;
        public event CbGeneric DeletePageClicked;
        public event CbGeneric<ISysRender> DrawFirst;
        public event CbGeneric<ISysRender> DrawLast;
        public event CbGeneric<Point> CallBlankContextMenu;
        public event CbGeneric<Point, IView> CallViewContextMenu;
        #endregion

        /// <summary>
        /// Distance passed to the page's move call for each arrow step in OnKeyDown. Arrows do
        /// nothing unless ArrowKeyEnabled is set.
        /// </summary>
        public int KeyMoveDistance
        {
            get;set;
        }

        public bool ArrowKeyEnabled
        {
            get;set;
        }

        /// <summary>
        /// Forwards to the current page, so it needs one to be set.
        /// </summary>
        public bool NewViewSelected
        {
            get
            {
                return _currentPage.NewViewSelected;
            }
            set
            {
                _currentPage.NewViewSelected = value;
            }
        }

        /// <summary>
        /// Read-only blocks right clicks, key handling, sorting, laser toggling and image
        /// insertion, and switches to the no-drawing cursor. The flag itself is kept in the
        /// controller.
        /// </summary>
        public bool ReadOnly
        {
            get { return _paintArgument.IsReadOnly(); }
            set
            {
                _paintArgument.SetReadOnly(value);
                _pnlCanvas.SetCursor(value ? SoltadexCursor.NoDrawing : SoltadexCursor.Default);
            }
        }

        /// <summary>
        /// display boundray for the page.
        /// </summary>
        bool _displayBorder = false;
        /// <summary>
        /// Stored here as well as on the page so SetPage can carry the setting over to each page
        /// shown later.
        /// </summary>
        public bool DisplayBorder
        {
            get { return _displayBorder; }
            set
            {
                _displayBorder = value;
                if (_currentPage != null)
                {
                    _currentPage.DisplayBorder = value;
                }
            }
        }


        public bool SpringEventWhenScrollWorkSpace
        {
            get { return _wsm.SpringEventWhenScrollWorkSpace; }
            set { _wsm.SpringEventWhenScrollWorkSpace = value; }
        }

        WorkSpaceDevice _wsm;
        public WorkSpaceDevice WorkSpaceDevice
        {
            get { return _wsm; }
        }


        public SoltadexImage BackgroundImage
        {
            // Reads null and ignores writes while no page is set.
            get { return _currentPage == null ? null : _currentPage.BackImage; }
            set
            {
                if (_currentPage == null)
                {
                    return;
                }
                _currentPage.BackImage = value;
            }
        }

        Color _backColor;
        /// <summary>
        /// Kept so SetPage can restore it after a null page has painted the panel gray.
        /// </summary>
        public Color BackgroundColor
        {
            get { return _backColor; }
            set { _backColor = value; _pnlCanvas.BackColor = value; }
        }

        /// <summary>
        /// When set, views added by another party are selected and scrolled into view by
        /// OnViewAddedByOther.
        /// </summary>
        public bool FocusOnNewViewByOther
        {
            get;set;
        }
        
        public Page CurrentPage
        {
            get { return _currentPage; }
        }

        
        /// <summary>
        /// Hides the laser pointer whenever the given tool is not the default ViewType value.
        /// </summary>
        void CloseLaserPointer(ViewType old)
        {
            if (old != default(ViewType))
            {
                _wsm.LaserPointerVisible = false;
            }
        }
        /// <summary>
        /// Detaches from the previous page first, so its ViewAddedByOther no longer reaches this
        /// canvas. For a null page only the panel turns gray, and _currentPage keeps the old page
        /// with its handler already removed. Otherwise the page gets the border setting, the
        /// selection is cleared and the tool switches to Operation. The scroll area then becomes
        /// the page boundary times the scale, so an 800x600 boundary at scale 1.5 gives 1200x900.
        /// </summary>
        public void SetPage(Page mgr)
        {
            if (_currentPage != null)
            {
                _currentPage.ViewAddedByOther -= new CbView(OnViewAddedByOther);
            }

            if (mgr == null)
            {
                _pnlCanvas.BackColor = Color.Gray;
                return;
            }

            mgr.DisplayBorder = _displayBorder;
            _pnlCanvas.BackColor = _backColor;
            _currentPage = mgr;
            _currentPage.ViewAddedByOther += new CbView(OnViewAddedByOther);
            _paintArgument.SetPage(_currentPage);
            _currentPage.SelectNone();
            _paintArgument.SwitchView(ViewType.Operation);
            Rectangle rect = _currentPage.GetBoundary();
            _pnlCanvas.AutoScrollMinSize = new Size((int)(rect.Width * _matrix.Scale), (int)(rect.Height * _matrix.Scale));
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Runs once and returns when there is no page. Otherwise it resizes the scroll area to the
        /// scaled boundary as SetPage does, without the 5-pixel margin that SetScacle adds.
        /// </summary>
        public void OnPageBoundaryChanged()
        {
            do
            {
                while (_currentPage == null)
                {
                    return;
                }
                Rectangle rect = _currentPage.GetBoundary();
                _pnlCanvas.AutoScrollMinSize = new Size((int)(rect.Width * _matrix.Scale), (int)(rect.Height * _matrix.Scale));
                _pnlCanvas.Refresh();
            }
            while (false);
        }


        /// <summary>
        /// Divides every field by the current scale, so (300, 150, 800, 600) at scale 2 becomes
        /// (150, 75, 400, 300) in page coordinates.
        /// </summary>
        private Rectangle ToLogicalRectangle(Rectangle r,float scale)
        {
            return new Rectangle((int)(r.X / _matrix.Scale), (int)(r.Y / _matrix.Scale), (int)(r.Width / _matrix.Scale), (int)(r.Height / _matrix.Scale));
        }

        /// <summary>
        /// Does nothing unless FocusOnNewViewByOther is set, and nothing once the panel is
        /// disposed. Inside ActionOnUI the new view becomes the only selection. If the view is not
        /// fully inside the visible page area, the panel scrolls to leave a 100-unit margin, and
        /// SetScrollValue then syncs both matrices.
        /// </summary>
        private void OnViewAddedByOther(int type,IView view)
        {
            if (!FocusOnNewViewByOther)
            {
                return;
            }
            if (_pnlCanvas.IsDisposed)
            {
                return;
            }

            _pnlCanvas.ActionOnUI(delegate
            {
                _currentPage.SelectNone();
                view.Selected = true;

                //# scroll to the view
                Rectangle rect = new Rectangle(-_pnlCanvas.AutoScrollPosition.X, -_pnlCanvas.AutoScrollPosition.Y, _pnlCanvas.Width, _pnlCanvas.Height);
                // The visible area starts at the negated scroll position and spans the panel size.
                // Converting it gives the page region now on screen, which is compared with the
                // view's bounds.
                rect = ToLogicalRectangle(rect, 1.0f / _matrix.Scale);
                if (rect.Contains(view.Bounds))
                {
                    return;
                }

                //# left
                if (view.Bounds.X < rect.X)
                {
                    // Leaves 100 units left of the view and clamps at zero, so a view at X=250
                    // scrolls to 150 and one at X=60 scrolls to 0. The upward case below works the
                    // same way on Y.
                    int x = view.Bounds.X - 100;
                    if (x < 0)
                    {
                        x = 0;
                    }
                    _pnlCanvas.AutoScrollPosition = new Point(-x, -_pnlCanvas.AutoScrollPosition.Y);
                }

                //# up
                if (view.Bounds.Y < rect.Y)
                {
                    int y = view.Bounds.Y - 100;
                    if (y < 0)
                    {
                        y = 0;
                    }
                    _pnlCanvas.AutoScrollPosition = new Point(-_pnlCanvas.AutoScrollPosition.X, -y);
                }

                // Measures how far the view's right or bottom edge, plus a 100 margin, passes the
                // visible edge. With rect.X=0, a panel width of 800 and a view ending at 850, dx
                // is 150 and the panel scrolls to 150.
                int dx = view.Bounds.X + view.Bounds.Width - (rect.X + _pnlCanvas.Width) + 100;
                int dy = view.Bounds.Y + view.Bounds.Height - (rect.Y + _pnlCanvas.Height) + 100;

                //# right
                if (dx > 0)
                {
                    _pnlCanvas.AutoScrollPosition = new Point(rect.X + dx, -_pnlCanvas.AutoScrollPosition.Y);
                }

                //# down
                if (dy > 0)
                {
                    _pnlCanvas.AutoScrollPosition = new Point(-_pnlCanvas.AutoScrollPosition.X, rect.Y + dy);
                }

                SetScrollValue();
            });
        }

        /// <summary>
        /// Reads the zoom enum's numeric value as a percent, so a value of 150 gives scale 1.5, and
        /// writes it to both matrices. The scroll area becomes the scaled boundary plus 5 pixels,
        /// so 800x600 at 1.5 gives 1205x905. Scroll offsets are not recomputed here, and the loop
        /// runs exactly once.
        /// </summary>
        public void SetScacle(PageZoomFactor factor)
        {
            float scale;
            Rectangle rect;
            while (true)
            {
                scale = (int)factor / 100f;
                rect = _currentPage.GetBoundary();

                _matrix.Scale = scale;
                _pnlCanvas.Matrix.Scale = scale;
                _pnlCanvas.AutoScrollMinSize = new Size((int)(rect.Width * scale) + 5, (int)(rect.Height * scale) + 5);
                _pnlCanvas.Refresh();

                break;
            }
        }

        /// <summary>
        /// Scale at which the page height fits the panel with 20 pixels spare, so a 620-pixel panel
        /// and a 1200-high page give 0.5. It is only computed; SetScacle is not called.
        /// </summary>
        public float GetFitHeightScale()
        {
            do
            {
                Rectangle rect = _currentPage.GetBoundary();
                float scale = ((float)(_pnlCanvas.Height - 20)) / rect.Height;
                return scale;
            }
            while (true);
        }

        /// <summary>
        /// Same idea for width: a 820-pixel-wide panel and an 800-wide page give exactly 1.0.
        /// </summary>
        public float GetFitWidthScale()
        {
            while (true)
            {
                Rectangle rect = _currentPage.GetBoundary();
                float scale = ((float)(_pnlCanvas.Width - 20)) / rect.Width;
                return scale;
            }
        }

        /// <summary>
        /// Paint order is DrawFirst handlers, then the page, then DrawLast handlers, so what
        /// DrawLast draws sits on top. Any exception ends the pass silently and skips the steps
        /// after it.
        /// </summary>
        void Render(ISysRender render)
        {
            try
            {
                if (DrawFirst != null)
                {
                    DrawFirst.Invoke(render);
                }

                _currentPage.Draw(render);

                if (DrawLast != null)
                {
                    DrawLast.Invoke(render);
                }
            }
            catch (Exception)
            {
            }
        }

        //# event
        private void OnRightClick(bool original,Point pt)
        {
            if (ReadOnly)
            {
                return;
            }

            // Translates the panel point to page coordinates first. A call flagged original stops
            // here and does nothing else.
            Point ptConvert = _matrix.Translate(pt);
            if (original)
            {
                return;
            }

            // The hit test runs before the page handles the right click, so the menu choice
            // depends on the view under the point before the click. Both menu events receive the
            // page-coordinate point.
            IView ptView = _currentPage.HitTest(ptConvert);
            _currentPage.ClickRightMouseButton(ptConvert);
            _pnlCanvas.Refresh();

            if (ptView != null)
            {
                if (CallViewContextMenu != null)
                {
                    CallViewContextMenu(ptConvert, ptView);
                }
            }
            else
            {
                if (CallBlankContextMenu != null)
                {
                    CallBlankContextMenu(ptConvert);
                }
            }
        }

        /// <summary>
        /// Codes are checked in turn. 46 removes the selection, 27 hides the laser pointer and
        /// returns to the Operation tool, and 37 to 40 move the selection by KeyMoveDistance when
        /// arrows are enabled. With control, 65, 67, 86 and 88 select all, copy, paste and cut.
        /// These do not return; they fall through to the check for code 9, which then returns.
        /// </summary>
        private void OnKeyDown(int keyCode, bool control)
        {
            if (ReadOnly)
            {
                return;
            }

            if (keyCode == 46)
            {
                _currentPage.RemoveSelectedViews();
                _pnlCanvas.Refresh();
                return;
            }

            if (keyCode == 27)
            {
                _wsm.LaserPointerVisible = false;
                _paintArgument.SwitchView(ViewType.Operation);
                _pnlCanvas.Refresh();
                return;
            }

            if (keyCode == 38 || keyCode == 40 || keyCode == 37 || keyCode == 39)
            {
                if (!ArrowKeyEnabled)
                {
                    return;
                }

                if (keyCode == 37)
                {
                    _currentPage.MoveSlectedViews(-KeyMoveDistance, 0);
                }
                else if (keyCode == 39)
                {
                    _currentPage.MoveSlectedViews(KeyMoveDistance, 0);
                }
                else if (keyCode == 38)
                {
                    _currentPage.MoveSlectedViews(0, -KeyMoveDistance);
                }
                else if (keyCode == 40)
                {
                    _currentPage.MoveSlectedViews(0, KeyMoveDistance);
                }
                _pnlCanvas.Refresh();
                return;
            }

            if (keyCode == 65 && control)
            {
                _currentPage.SelectAll();
                _pnlCanvas.Refresh();
            }

            if (keyCode == 67 && control)
            {
                CopySelectedViews();
            }

            if (keyCode == 86 && control)
            {
                PasteCopyViews();
            }

            if (keyCode == 88 && control)
            {
                CutSelectedViews();
            }

            if (keyCode != 9)
            {
                return;
            }

            // For code 9 with a reference view present, a non-empty selection is cleared and the
            // panel repaints. With an empty selection nothing happens.
            if (_currentPage.ReferenceView != null)
            {
                if (_currentPage.SelectedViewList.Count == 0)
                {
                    return;
                }
                _currentPage.SelectNone();
                _pnlCanvas.Refresh();
            }
        }

        private void OnScrollValueChanged(int e)
        {
            SetScrollValue();
        }
        private void OnScrollChanged()
        {
            SetScrollValue();
        }
        /// <summary>
        /// Divides the panel's scroll position by the scale to get page offsets, so -300 at scale
        /// 1.5 gives -200. Both matrices get the offsets before repainting, and both nested loops
        /// run once.
        /// </summary>
        private void SetScrollValue()
        {
            while (true)
            {
                //# to align the scrled position.
                _matrix.HScrollValue = (int)(_pnlCanvas.AutoScrollPosition.X / _matrix.Scale);
                _matrix.VScrollValue = (int)(_pnlCanvas.AutoScrollPosition.Y / _matrix.Scale);
                while (true)
                {
                    _pnlCanvas.Matrix.OffsetY = _matrix.VScrollValue;
                    _pnlCanvas.Matrix.OffsetX = _matrix.HScrollValue;
                    _pnlCanvas.Refresh();
                    break;
                }
                break;
            }
        }
        /// <summary>
        /// Scrolls to the origin and copies the resulting zero offsets to both matrices without
        /// repainting.
        /// </summary>
        private void ResetScrollPosition()
        {
            _pnlCanvas.AutoScrollPosition = new Point(0, 0);
            _matrix.HScrollValue = _pnlCanvas.AutoScrollPosition.X;
            _matrix.VScrollValue = _pnlCanvas.AutoScrollPosition.Y;
            _pnlCanvas.Matrix.OffsetX = _matrix.HScrollValue;
            _pnlCanvas.Matrix.OffsetY = _matrix.VScrollValue;
        }

        /// <summary>
        /// Stores the page's selection list itself. With nothing selected, the previously stored
        /// views stay.
        /// </summary>
        public void CopySelectedViews()
        {
            if (_currentPage.SelectedViewList.Count == 0)
            {
                return;
            }

            _pasteViews = _currentPage.SelectedViewList;
        }

        /// <summary>
        /// Takes the selection into _pasteViews, then removes those views from the page. With
        /// nothing selected, nothing changes.
        /// </summary>
        public void CutSelectedViews()
        {
            if (_currentPage.SelectedViewList.Count == 0)
            {
                return;
            }

            _pasteViews = _currentPage.SelectedViewList;
            _currentPage.RemoveSelectedViews();
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Each stored view is cloned, moved 15 units right and down, and added to the page, and
        /// the clones then replace the stored list. A view at (100,100) therefore pastes at
        /// (115,115), then at (130,130) on the next paste.
        /// </summary>
        public void PasteCopyViews()
        {
            if (_pasteViews == null)
            {
                return;
            }

            _currentPage.SelectNone();

            List<IView> views = new List<IView>();
            // _pasteViews is set here, because an earlier copy or cut has filled it.
            foreach (IView src_view in _pasteViews)
            {
                IView dst = (IView)src_view.Clone();
                dst.Move(15, 15);
                _currentPage.NewView(dst);
                views.Add(dst);
            }
            _pasteViews = views;
            _pnlCanvas.Refresh();
        }

        public void RotateView(string viewID, RotateAngle angle)
        {
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.RotateView(viewID, angle, true);
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Rotates only when there is a first selected view that allows rotation. The loops act as
        /// a single conditional.
        /// </summary>
        public void RotateFirstSelectedView(RotateAngle angle)
        {
            do
            {
                while (_currentPage.FirstSelectedView != null)
                {
                    if (!_currentPage.FirstSelectedView.AllowRotate)
                    {
                        break;
                    }

                    _currentPage.RotateView(_currentPage.FirstSelectedView.ID, angle, true);
                    _pnlCanvas.Refresh();
                    break;
                }
            }
            while (false);
        }

        public void RemoveSelectedViews()
        {
            _currentPage.RemoveSelectedViews();
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Removes the view the page's hit test finds at the location. The point is passed as given
        /// and is not translated through _matrix.
        /// </summary>
        public void RemoveView(System.Drawing.Point location)
        {
            if (_currentPage == null)
            {
                return;
            }

            IView view = _currentPage.HitTest(location);
            if (view == null)
            {
                return;
            }

            _currentPage.RemoveView(view.ID);
            _pnlCanvas.Refresh();
        }

        public void RemoveView(string viewID)
        {
            while (_currentPage != null)
            {
                _currentPage.RemoveView(viewID);
                _pnlCanvas.Refresh();
                break;
            }
        }

        /// <summary>
        /// Brings each selected view to the top in the selection list's order, then repaints once.
        /// The three methods below follow the same pattern with their own page calls.
        /// </summary>
        public void TopMostSelectedViews()
        {
            foreach (IView view in _currentPage.SelectedViewList)
            {
                _currentPage.TopMost(view.ID, true);
            }
            _pnlCanvas.Refresh();
        }

        public void BottomMostSelectedViews()
        {
            foreach (IView view in _currentPage.SelectedViewList)
            {
                _currentPage.BottomMost(view.ID, true);
            }
            _pnlCanvas.Refresh();
        }

        public void TopStepSelectedViews()
        {
            foreach (IView view in _currentPage.SelectedViewList)
            {
                _currentPage.TopStep(view.ID, true);
            }
            _pnlCanvas.Refresh();
        }

        public void BottomStepSelectedViews()
        {
            foreach (IView view in _currentPage.SelectedViewList)
            {
                _currentPage.BottomStep(view.ID, true);
            }
            _pnlCanvas.Refresh();
        }

        public void Clear()
        {
            _currentPage.Clear(true);
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Raises DeletePageClicked once when it has subscribers; the canvas removes no page
        /// itself. NewPage below likewise only raises NewPageClicked.
        /// </summary>
        public void RemovePage()
        {
            while (DeletePageClicked != null)
            {
                DeletePageClicked();
                break;
            }
        }

        public void NewPage()
        {
            if (NewPageClicked != null)
            {
                NewPageClicked();
            }
        }

        /// <summary>
        /// Needs at least two selected views. The page's reference view supplies the Y value passed
        /// to the sort; SortV uses its X value instead.
        /// </summary>
        public void SortH()
        {
            if (ReadOnly)
            {
                return;
            }

            if (_currentPage.SelectedViewList.Count < 2)
            {
                return;
            }

            _currentPage.SortH(_currentPage.ReferenceView.Center.Y);
            _pnlCanvas.Refresh();
        }

        public void SortV()
        {
            if (ReadOnly)
            {
                return;
            }

            if (_currentPage.SelectedViewList.Count < 2)
            {
                return;
            }

            _currentPage.SortV(_currentPage.ReferenceView.Center.X);
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// In read-only mode the state is returned unchanged. Otherwise the tool switches to None,
        /// the pointer visibility flips, and the new state is returned.
        /// </summary>
        public bool ChangeLaserPointerState()
        {
            if (ReadOnly)
            {
                return _wsm.LaserPointerVisible;
            }

            _paintArgument.SwitchView(ViewType.None);
            _wsm.LaserPointerVisible = !_wsm.LaserPointerVisible;
            return _wsm.LaserPointerVisible;
        }

        public void SetCurrentViewType(ViewType viewType)
        {
            _paintArgument.SwitchView(viewType);
        }

        /// <summary>
        /// The dash setting is stored in the controller even with no page. With a page it is also
        /// applied to the selected views, and focus returns to the panel. Line width, fill colour,
        /// line colour and text font below follow the same order.
        /// </summary>
        public void SetLineDash(bool lineDash)
        {
            _paintArgument.SetLineDash(lineDash);
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SetLineDash4SelectedViews(lineDash);
            _pnlCanvas.Refresh();
            _pnlCanvas.Focus();
        }

        /// <summary>
        /// Reapplies the controller's stored dash setting to the current selection.
        /// SetLineWidth4SelectedViews does the same with the stored width.
        /// </summary>
        public void SetLineDash4SelectedViews()
        {
            _currentPage.SetLineDash4SelectedViews(_paintArgument.LineDash());
            _pnlCanvas.Refresh();
        }

        public void SetLineWidth(int lineWidth)
        {
            _paintArgument.SetLineWidth(lineWidth);
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SetLineWidth4SelectedViews(lineWidth);
            _pnlCanvas.Refresh();
            _pnlCanvas.Focus();
        }

        public void SetLineWidth4SelectedViews()
        {
            _currentPage.SetLineWidth4SelectedViews(_paintArgument.LineWidth());
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Unlike the other setters, this one stores nothing when no page is shown.
        /// </summary>
        public void SetTextBoxMinSize(Size minSize)
        {
            if (_currentPage == null)
            {
                return;
            }

            _paintArgument.SetTextSize(minSize);
        }

        public void SetFilledColor(System.Drawing.Color filledColor)
        {
            _paintArgument.SetFilledColor(filledColor);
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SetFilledColor4SelectedViews(filledColor);
            _pnlCanvas.Refresh();
            _pnlCanvas.Focus();
        }

        public void SetLineColor(System.Drawing.Color lineColor)
        {
            _paintArgument.SetLineColor(lineColor);
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SetLineColor4SelectedViews(lineColor);
            _pnlCanvas.Refresh();
            _pnlCanvas.Focus();
        }

        public void SetTextFormat(TextFont font)
        {
            _paintArgument.SetTextFont(font);
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SetTextFont4SelectedViews(font);
            _pnlCanvas.Refresh();
            _pnlCanvas.Focus();
        }

        /// <summary>
        /// Returns null in read-only mode and otherwise the new view's id from the page. Without a
        /// location, the PictureView constructor that takes no point is used.
        /// </summary>
        public string InsertImage(SoltadexImage image, System.Nullable<System.Drawing.Point> location = null)
        {
            if (ReadOnly)
            {
                return null;
            }

            PictureView pv = location == null? new PictureView(image) : new PictureView(image, location.Value);            
            string id= _currentPage.NewView(pv);
            _pnlCanvas.Refresh();
            return id;
        }

        /// <summary>
        /// Only a first selected view that is a PictureView is used; other view types are ignored.
        /// </summary>
        public void SetBackImageFirstSelectedView()
        {
            if (_currentPage.FirstSelectedView == null)
            {
                return;
            }

            PictureView pv = _currentPage.FirstSelectedView as PictureView;
            if (pv == null)
            {
                return;
            }

            _currentPage.SetPictureViewAsBackImage(pv.ID, true);
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Passing a null id to the page's setter clears the background image.
        /// </summary>
        public void ClearBackImage()
        {
            _currentPage.SetPictureViewAsBackImage(null, true);
            _pnlCanvas.Refresh();
        }

        /// <summary>
        /// Returns the boundary in page coordinates without scaling, and needs a current page.
        /// </summary>
        public Rectangle GetPageBoundary()
        {
            return _currentPage.GetBoundary();
        }
    }
}
