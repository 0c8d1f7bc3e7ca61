/*
 * Holds an ordered list of drawable views for one page and manages their selection, stacking
 * order, background pictures and canvas boundary, raising page-level events as they are edited.
 * Adding or removing a view builds a new list and swaps it into viewList, while the stacking
 * methods reorder the current list in place. Each view added through NewView or OnNewView gets the
 * page's relay handlers attached, and those handlers forward every property change with the page
 * ID, followed by a general viewChanged notice. Draw paints the background pictures, then the
 * views in list order, then the border and a caption, so later entries appear on top and HitTest
 * scans from the end to match.
 */
namespace SOLTADEX.Paint
{
    [System.Serializable]
    public class Page: PageEventBase, IPage, System.IDisposable
    {
        /// <summary>
        /// The order of this list is the paint order. Index 0 is drawn first and sits at the
        /// bottom, and the last entry is drawn last and is the first one HitTest finds.
        /// </summary>
        private System.Collections.Generic.List<IView> viewList = new System.Collections.Generic.List<IView>();
        /// <summary>
        /// Set to the ID that NewView generates when it assigns one itself; views added with an
        /// already valid ID leave it unchanged.
        /// </summary>
        private string lastViewID;
        /// <summary>
        /// This field is non-serialized, so it is null after deserialization. The ViewIDCreator
        /// getter rebuilds it on first use.
        /// </summary>
        [System.NonSerialized]
        private ESBasic.ObjectManagement.ICreator<string> viewIDCreator = new ViewIDCreator();
        private int pageID = 0;
        /// <summary>
        /// viewClicked is not serialized while viewAddedByOther is; CopyAndClearEventHandler nulls
        /// both on the copy.
        /// </summary>
        [System.NonSerialized]
        private CbView viewClicked;
        private CbView viewAddedByOther;
        /// <summary>
        /// Picture built from the image given to BackImage. It is drawn first, beneath every view,
        /// and is not serialized.
        /// </summary>
        [System.NonSerialized]
        private PictureView backImageView = null;
        /// <summary>
        /// Kept apart from backImageView so that a location set before any image exists is still
        /// applied when BackImage later creates the picture.
        /// </summary>
        private System.Drawing.Point backImageLocation = new System.Drawing.Point(0, 0);
        /// <summary>
        /// Cached anchor view, set by clicks and filled lazily by the ReferenceView getter from the
        /// first selected view when null.
        /// </summary>
        [System.NonSerialized]
        private IView referenceView = null;
        /// <summary>
        /// When it has a value, NewView refuses views that fall outside it and GetBoundary returns
        /// it unchanged; when null, the boundary is computed from the views.
        /// </summary>
        private System.Drawing.Rectangle? boundary = null;
        private bool displayBorder = true;
        /// <summary>
        /// Decides whether NewView selects the added view or clears the selection.
        /// </summary>
        private bool newViewSelected = false;
        /// <summary>
        /// Taken only by Draw.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Draw compares the boundary's location with this point, (0,0), to choose between drawing
        /// two edges and drawing a full rectangle.
        /// </summary>
        private System.Drawing.Point borderOrigin = new System.Drawing.Point(0, 0);
        private string linkUrl;
        /// <summary>
        /// Area of 180 by 20 at (2,2) where Draw writes its blue caption together with linkUrl.
        /// </summary>
        private System.Drawing.Rectangle linkBounds = new System.Drawing.Rectangle(2, 2, 180, 20);
        /// <summary>
        /// A picture view moved out of viewList by SetPictureViewAsBackImage. It is drawn after
        /// backImageView and before the views.
        /// </summary>
        private PictureView backImagePictureView = null;
        /// <summary>
        /// Returns the live list. The setter replaces the list wholesale without subscribing to the
        /// new views' events, so SubscribeAllViewsEvents has to follow if their changes should be
        /// relayed.
        /// </summary>
        public System.Collections.Generic.List<IView> ViewList
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return viewList;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                viewList = value;
            }
        }

        public string LastViewID
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return lastViewID;
            }
        }

        /// <summary>
        /// Lazily recreates the creator when null, which is the state after deserialization because
        /// the field is non-serialized.
        /// </summary>
        [Annotations.HiddenFromDesigner]
        public ESBasic.ObjectManagement.ICreator<string> ViewIDCreator
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (viewIDCreator == null)
                {
                    viewIDCreator = new ViewIDCreator();
                }
                return viewIDCreator;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                viewIDCreator = value;
            }
        }

        public int PageID
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return pageID;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                pageID = value;
            }
        }

        public int ViewCount
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return viewList.Count;
            }
        }

/// <summary>
/// Loads lastViewID and linkUrl from embedded resources and falls back to a new ViewIDCreator when
/// the caller passes null.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Page(int _pageID, ESBasic.ObjectManagement.ICreator<string> _viewIDCreator)
        {
            ContractRuntime.Bootstrapper.Prepare();
            lastViewID = Localization.ResourceCipher.ReadEmbeddedString(20782);
            linkUrl = Localization.ResourceCipher.ReadEmbeddedString(20796);
            pageID = _pageID;
            viewIDCreator = _viewIDCreator ?? new ViewIDCreator();
        }
        public event CbView ViewClicked
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                viewClicked+= value;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                viewClicked-= value;
            }
        }
        public event CbView ViewAddedByOther
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                viewAddedByOther+= value;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                viewAddedByOther-= value;
            }
        }

        /// <summary>
        /// The getter returns null when no background picture exists. Setting null drops the
        /// picture, setting the image it already shows keeps the current view, and any other image
        /// gets a new PictureView placed at BackImageLocation.
        /// </summary>
        [Annotations.HiddenFromDesigner]
        public SOLTADEX.Passive.SoltadexImage BackImage
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return backImageView != null ? backImageView.Image : null;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (value == null)
                {
                    backImageView = null;
                    return;
                }
                if (!(backImageView != null && value == backImageView.Image))
                {
                    backImageView = new PictureView(value);
                    backImageView.ChangeLocation(backImageLocation);
                }
            }
        }

        /// <summary>
        /// Setting the location also moves an existing background picture, so BackImage and
        /// BackImageLocation can be set in either order.
        /// </summary>
        public System.Drawing.Point BackImageLocation
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return backImageLocation;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                backImageLocation = value;
                if (backImageView != null)
                {
                    backImageView.ChangeLocation(backImageLocation);
                }
            }
        }

        /// <summary>
        /// Returns the cached reference view. When none is cached, it takes the first selected view
        /// and caches it, and it returns null if nothing is selected. A cached view stays cached
        /// even after it is deselected, because SelectNone does not reset this field.
        /// </summary>
        public IView ReferenceView
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (referenceView == null && SelectedViewList.Count > 0)
                {
                    referenceView = SelectedViewList[0];
                }
                return referenceView;
            }
        }

        /// <summary>
        /// Builds a new list on every read by scanning viewList, so callers may change the result
        /// freely. Each read inside a loop rescans the whole page.
        /// </summary>
        public System.Collections.Generic.IList<IView> SelectedViewList
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Collections.Generic.IList<IView> selected = new System.Collections.Generic.List<IView>();
                foreach (IView view in viewList)
                {
                    if (view.Selected)
                    {
                        selected.Add(view);
                    }
                }
                return selected;
            }
        }

        /// <summary>
        /// Returns the lowest-stacked selected view, the same one SelectedViewList puts first, or
        /// null.
        /// </summary>
        public IView FirstSelectedView
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                foreach (IView view in viewList)
                {
                    if (view.Selected)
                    {
                        return view;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Setting the boundary pushes it to every current view's CanvasBoundary. Views added later
        /// receive it in NewView and OnNewView.
        /// </summary>
        public System.Nullable<System.Drawing.Rectangle> Boundary
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return boundary;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                boundary = value;
                foreach (IView view in viewList)
                {
                    view.CanvasBoundary = boundary;
                }
            }
        }

        public bool DisplayBorder
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return displayBorder;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                displayBorder = value;
            }
        }

        public bool NewViewSelected
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return newViewSelected;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                newViewSelected = value;
            }
        }

/// <summary>
/// Attaches the page's relay handlers to every view in the list. Calling it for views that are
/// already subscribed attaches a second copy, and each of their changes is then relayed twice.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAllViewsEvents()
        {
            foreach (IView view in viewList)
            {
                SubscribeViewEvents(view);
            }
        }

/// <summary>
/// Adds a view without a boundary check, without assigning an ID, and without raising viewAdded or
/// viewChanged. It ends with that view as the only selection and raises viewAddedByOther instead.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnNewView(IView view)
        {
            SelectNone();
            view.Selected = true;
            view.CanvasBoundary = boundary;
            // Copying before adding means a foreach already running over the old list, such as the
            // one in Draw, keeps enumerating an unchanged list instead of failing.
            System.Collections.Generic.List<IView> newList = new System.Collections.Generic.List<IView>(viewList);
            newList.Add(view);
            viewList = newList;
            SubscribeViewEvents(view);
            if (viewAddedByOther != null)
            {
                viewAddedByOther(pageID, view);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string NewView(IView view)
        {
            return NewView(view, false);
        }

/// <summary>
/// Returns the view's ID on success. It returns null, changing nothing, when the page has a
/// boundary, the view asks for the check and its bounds are not fully inside. With idIsValid false,
/// a fresh ID is taken from ViewIDCreator and also stored as LastViewID. viewAdded fires before
/// viewChanged.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string NewView(IView view, bool idIsValid)
        {
            System.Collections.Generic.List<IView> newList;
            bool hasBoundary = boundary.HasValue;
            if (hasBoundary)
            {
                System.Drawing.Rectangle rect = boundary.Value;
                // Example: with boundary (0,0,800,600), view bounds (780,10,40,40) reach x=820, so
                // Contains is false and the view is refused. A view with CheckBoundary false is
                // accepted anywhere.
                if (view.CheckBoundary && !rect.Contains(view.Bounds))
                {
                    return null;
                }
            }
            if (!idIsValid)
            {
                lastViewID = this.ViewIDCreator.Create();
                view.ID = lastViewID;
            }
            view.CanvasBoundary = boundary;
            newList = new System.Collections.Generic.List<IView>(viewList);
            newList.Add(view);
            viewList = newList;
            SubscribeViewEvents(view);
            // When the new view is to be selected, SelectClickedView with ctrl false clears other
            // selections unless the new view arrived already marked selected. It also caches the
            // view as the reference view and raises viewClicked.
            bool selectNew = newViewSelected;
            if (selectNew)
            {
                SelectClickedView(view, false);
            }
            else
            {
                SelectNone();
            }
            if (viewAdded != null)
            {
                viewAdded(pageID, view);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
            string newViewID = null;
            newViewID = view.ID;
            return newViewID;
        }

/// <summary>
/// Hooks the six property-change events of a view to handlers that add the page ID and forward
/// them; each call adds one more subscription.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SubscribeViewEvents(IView view)
        {
            view.FilledColorChanged+= new ESBasic.CbGeneric<string, System.Drawing.Color>(View_FilledColorChanged);
            view.LineColorChanged+= new ESBasic.CbGeneric<string, System.Drawing.Color>(View_LineColorChanged);
            view.LineWidthChanged+= new ESBasic.CbGeneric<string, float>(View_LineWidthChanged);
            view.LineDashChanged+= new ESBasic.CbGeneric<string, bool>(View_LineDashChanged);
            view.TextFontChanged+= new ESBasic.CbGeneric<string, TextFont>(View_TextFontChanged);
            view.ContentChanged+= new ESBasic.CbGeneric<string, string>(View_ContentChanged);
        }

/// <summary>
/// Each relay handler below follows this pattern: raise the specific event with pageID, viewID and
/// the new value, then raise viewChanged with pageID.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_ContentChanged(string viewID, string content)
        {
            if (contentChanged != null)
            {
                contentChanged(pageID, viewID, content);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_TextFontChanged(string viewID, TextFont font)
        {
            if (textFontChanged != null)
            {
                textFontChanged(pageID, viewID, font);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_LineWidthChanged(string viewID, float width)
        {
            if (lineWidthChanged != null)
            {
                lineWidthChanged(pageID, viewID, width);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_LineDashChanged(string viewID, bool dash)
        {
            if (lineDashChanged != null)
            {
                lineDashChanged(pageID, viewID, dash);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_LineColorChanged(string viewID, System.Drawing.Color color)
        {
            if (lineColorChanged != null)
            {
                lineColorChanged(pageID, viewID, color);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void View_FilledColorChanged(string viewID, System.Drawing.Color color)
        {
            if (filledColorChanged != null)
            {
                filledColorChanged(pageID, viewID, color);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Removes the first view whose ID matches and raises viewRemoved, then viewChanged. An unknown ID
/// does nothing and raises nothing, and the selection is left as it is.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveView(string viewID)
        {
            IView view = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    view = candidate;
                    break;
                }
            }
            bool found = view != null;
            if (found)
            {
                System.Collections.Generic.List<IView> newList = new System.Collections.Generic.List<IView>(viewList);
                newList.Remove(view);
                viewList = newList;
                if (viewRemoved != null)
                {
                    viewRemoved(pageID, viewID);
                }
                if (viewChanged != null)
                {
                    viewChanged(pageID);
                }
            }
        }

/// <summary>
/// Performs the same removal as RemoveView but raises no events. It clears every view's selection
/// first, even when the ID is not found.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnRemoveView(string viewID)
        {
            IView view = null;
            SelectNone();
            System.Collections.Generic.List<IView> newList;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    view = candidate;
                    break;
                }
            }
            if (view != null)
            {
                newList = new System.Collections.Generic.List<IView>(viewList);
                newList.Remove(view);
                viewList = newList;
            }
            else
            {
                return;
            }
        }

/// <summary>
/// Finds the view named by the action's ViewID, makes it the only selection and resizes it toward
/// endPt. Returns its ID, or null when no view matches, in which case the selection has still been
/// cleared. springEvent gates only viewResized; viewChanged fires whenever a view was found.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ResizeView(IResizeAction action, System.Drawing.Point endPt, bool springEvent)
        {
            SelectNone();
            IView target = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == action.ViewID)
                {
                    target = candidate;
                    break;
                }
            }
            if (target == null)
            {
                return null;
            }
            target.Selected = true;
            target.Resize(action, endPt);
            if (springEvent && viewResized != null)
            {
                viewResized(pageID, action, endPt);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
            string resizedViewID = null;
            resizedViewID = target.ID;
            return resizedViewID;
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IView GetView(string viewID)
        {
            foreach (IView view in viewList)
            {
                if (view.ID == viewID)
                {
                    return view;
                }
            }
            return null;
        }

/// <summary>
/// Selects exactly the listed views and moves each by the offset, raising no event. IDs not on the
/// page are ignored. Example: IDs {a, c} with (5,-3) move a and c by +5 in X and -3 in Y, and view
/// b ends up unselected.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnMoveViews(System.Collections.Generic.ICollection<string> viewIDs, int deltX, int deltY)
        {
            SelectNone();
            foreach (IView view in viewList)
            {
                if (viewIDs.Contains(view.ID))
                {
                    view.Selected = true;
                    view.Move(deltX, deltY);
                }
            }
        }

/// <summary>
/// Moves every selected view by the same offset, then reports the moved IDs in one viewsMoved call
/// and raises viewChanged. Both events fire even when nothing is selected, with an empty ID list.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MoveSlectedViews(int deltX, int deltY)
        {
            System.Collections.Generic.List<string> movedIDs = new System.Collections.Generic.List<string>();
            foreach (IView view in viewList)
            {
                if (view.Selected)
                {
                    view.Move(deltX, deltY);
                    movedIDs.Add(view.ID);
                }
            }
            if (viewsMoved != null)
            {
                viewsMoved(pageID, movedIDs, deltX, deltY);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Does nothing for an unknown ID or for a view whose AllowRotate is false. Otherwise the view
/// becomes the only selection before it rotates, and springEvent gates only viewRotated.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RotateView(string viewID, RotateAngle angle, bool springEvent)
        {
            IView view = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    view = candidate;
                    break;
                }
            }
            if (view == null)
            {
                return;
            }
            if (!view.AllowRotate)
            {
                return;
            }
            SelectNone();
            view.Selected = true;
            view.Rotate(angle);
            if (springEvent && viewRotated != null)
            {
                viewRotated(pageID, view.ID, angle);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Holds locker for the whole paint, so two Draw calls do not interleave. The paint order gives the
/// layering: BackImage picture, the picture set by SetPictureViewAsBackImage, the views from bottom
/// to top, the red border, then the caption.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Draw(SOLTADEX.Passive.ISysRender g)
        {
            object lockObject = locker;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (backImageView != null)
                {
                    backImageView.Draw(g);
                }
                if (backImagePictureView != null)
                {
                    backImagePictureView.Draw(g);
                }
                foreach (IView view in viewList)
                {
                    view.Draw(g);
                }
                // With the boundary at (0,0), only the right and bottom edges are drawn. For a
                // GetBoundary result of (0,0,150,90), that is the line x=150 from y 0 to 90 and
                // the line y=90 from x 0 to 150. Any other origin gets a full rectangle.
                if (displayBorder)
                {
                    System.Drawing.Rectangle bounds = GetBoundary();
                    if (bounds.Location == borderOrigin)
                    {
                        g.DrawLine(System.Drawing.Color.Red, 1f, new System.Drawing.Point(bounds.Width, 0), new System.Drawing.Point(bounds.Width, bounds.Height), true, SOLTADEX.Passive.LineArrowStyle.None);
                        g.DrawLine(System.Drawing.Color.Red, 1f, new System.Drawing.Point(0, bounds.Height), new System.Drawing.Point(bounds.Width, bounds.Height), true, SOLTADEX.Passive.LineArrowStyle.None);
                    }
                    else
                    {
                        g.DrawRectangle(System.Drawing.Color.Red, GetBoundary(), 1f, false);
                    }
                }
                g.DrawString(System.Drawing.Color.Blue, Localization.ResourceCipher.ReadEmbeddedString(20770), 10, linkBounds, linkUrl);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }

/// <summary>
/// Paints only the views. It leaves out both background pictures, the border and the caption, and
/// takes no lock.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Print(SOLTADEX.Passive.ISysRender g)
        {
            foreach (IView view in viewList)
            {
                view.Draw(g);
            }
        }

/// <summary>
/// Swaps in an empty list without disposing the old views or touching the background pictures.
/// springEvent gates pageCleared, while viewChanged fires regardless.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Clear(bool springEvent)
        {
            viewList = new System.Collections.Generic.List<IView>();
            if (springEvent && pageCleared != null)
            {
                pageCleared(pageID);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SelectAll()
        {
            SetAllSelected(true);
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SelectNone()
        {
            SetAllSelected(false);
        }

/// <summary>
/// Scans from the last view to the first, so where views overlap, the one painted on top wins.
/// Returns null when no view contains the point.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IView HitTest(System.Drawing.Point pt)
        {
            int index = viewList.Count - 1;
            IView hitView;
            while (index >= 0)
            {
                IView view = viewList[index];
                if (view.Contains(pt))
                {
                    return view;
                }
                index--;
            }
            hitView = null;
            return hitView;
        }

/// <summary>
/// Selects only views whose whole bounds lie inside rect; a view crossing the edge is not picked.
/// Without ctrl the old selection is cleared first, and with ctrl the hits are added to it.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GroupChoose(System.Drawing.Rectangle rect, bool ctrlKeyUsed)
        {
            bool clearFirst = !ctrlKeyUsed;
            if (clearFirst)
            {
                SetAllSelected(false);
            }
            foreach (IView view in viewList)
            {
                bool inside = rect.Contains(view.Bounds);
                if (inside)
                {
                    view.Selected = true;
                }
            }
        }

/// <summary>
/// A click on empty space clears the selection. On a hit, the view first handles the click through
/// OnClick, and then the selection is updated.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClickAt(IPaintPanel panel, System.Drawing.Point pt, bool ctrlKeyUsed, CoordinateTransformatter transformatter)
        {
            IView hitView = HitTest(pt);
            bool hit = hitView != null;
            if (!hit)
            {
                SelectNone();
                return;
            }
            hitView.OnClick(panel, transformatter);
            SelectClickedView(hitView, ctrlKeyUsed);
        }

/// <summary>
/// Without ctrl, clicking an unselected view makes it the only selection, while clicking an already
/// selected view keeps the whole group selected. With ctrl, the view is added to the selection. The
/// reference view is updated and viewClicked fires only if the view reports Selected after the
/// assignment.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SelectClickedView(IView view, bool ctrlKeyUsed)
        {
            if (!ctrlKeyUsed && !view.Selected)
            {
                SelectNone();
            }
            view.Selected = true;
            bool selected = view.Selected;
            if (selected)
            {
                referenceView = view;
                if (viewClicked != null)
                {
                    viewClicked(pageID, view);
                }
            }
        }

/// <summary>
/// Compares by reference against a freshly built SelectedViewList, so each call rescans the page.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsSelected(IView view)
        {
            foreach (IView selected in SelectedViewList)
            {
                if (selected == view)
                {
                    return true;
                }
            }
            return false;
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetAllSelected(bool selected)
        {
            foreach (IView view in viewList)
            {
                view.Selected = selected;
            }
        }

/// <summary>
/// A right-click on a view keeps an existing multi-selection if that view is part of it, otherwise
/// makes it the only selection; viewClicked is raised in both cases. A miss clears the selection.
/// The reference view becomes the hit view, or null on a miss.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClickRightMouseButton(System.Drawing.Point pt)
        {
            IView view = HitTest(pt);
            referenceView = view;
            bool hit = view != null;
            if (hit)
            {
                bool notSelected = !IsSelected(view);
                if (notSelected)
                {
                    SelectNone();
                    view.Selected = true;
                }
                if (viewClicked != null)
                {
                    viewClicked(pageID, view);
                }
                return;
            }
            SetAllSelected(false);
        }

/// <summary>
/// Sets the selection to exactly the listed IDs; null or an empty list clears it, and IDs not on
/// the page are ignored.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetSelectedViews(System.Collections.Generic.List<string> views)
        {
            if (views == null || views.Count == 0)
            {
                SetAllSelected(false);
                return;
            }
            foreach (IView view in viewList)
            {
                view.Selected = views.Contains(view.ID);
            }
        }

/// <summary>
/// viewRemoved is raised for each view while viewList still holds the old list, so handlers reading
/// the page during these events still see the removed views. viewChanged follows once, after the
/// swap.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveSelectedViews()
        {
            System.Collections.Generic.IList<IView> selectedViews = SelectedViewList;
            if (selectedViews.Count == 0)
            {
                return;
            }
            System.Collections.Generic.List<IView> newList = new System.Collections.Generic.List<IView>(viewList);
            foreach (IView view in selectedViews)
            {
                newList.Remove(view);
                if (viewRemoved != null)
                {
                    viewRemoved(pageID, view.ID);
                }
            }
            viewList = newList;
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Aligns the selected views on a horizontal line by moving each one vertically until its center Y
/// equals centerY. Example: center Y 40 and centerY 100 give deltY 60 and Move(0, 60). Aligned
/// views are skipped. Each moved view raises its own viewsMoved with a one-item list, and
/// viewChanged fires once at the end even when nothing moved.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SortH(int centerY)
        {
            foreach (IView view in SelectedViewList)
            {
                int deltY = centerY - view.Center.Y;
                bool noMove = deltY == 0;
                if (noMove)
                {
                    continue;
                }
                view.Move(0, deltY);
                if (viewsMoved != null)
                {
                    viewsMoved(pageID, new System.Collections.Generic.List<string>(new string[] { view.ID }), 0, deltY);
                }
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Works like SortH along the other axis: each selected view moves horizontally until its center X
/// equals centerX. For example, center X 250 with centerX 200 gives Move(-50, 0).
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SortV(int centerX)
        {
            foreach (IView view in SelectedViewList)
            {
                int deltX = centerX - view.Center.X;
                bool noMove = deltX == 0;
                if (noMove)
                {
                    continue;
                }
                view.Move(deltX, 0);
                if (viewsMoved != null)
                {
                    viewsMoved(pageID, new System.Collections.Generic.List<string>(new string[] { view.ID }), deltX, 0);
                }
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Sets the property on each selected view. Unlike the move and resize methods, the page itself
/// raises no event here.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetLineColor4SelectedViews(System.Drawing.Color color)
        {
            foreach (IView view in SelectedViewList)
            {
                view.LineColor = color;
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFilledColor4SelectedViews(System.Drawing.Color color)
        {
            foreach (IView view in SelectedViewList)
            {
                view.FilledColor = color;
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetLineWidth4SelectedViews(float lineWidth)
        {
            foreach (IView view in SelectedViewList)
            {
                view.LineWidth = lineWidth;
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetLineDash4SelectedViews(bool lineDash)
        {
            foreach (IView view in SelectedViewList)
            {
                view.LineDash = lineDash;
            }
        }

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetTextFont4SelectedViews(TextFont font)
        {
            foreach (IView view in SelectedViewList)
            {
                view.TextFont = font;
            }
        }

/// <summary>
/// Moves the view to the end of the list, where it is drawn last and hit first. Unlike adding and
/// removing, this reorders the existing list rather than swapping in a copy. An unknown ID does
/// nothing; otherwise the view becomes the only selection, and springEvent gates viewTopMost.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TopMost(string viewID, bool springEvent)
        {
            IView target = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    target = candidate;
                    break;
                }
            }
            if (target == null)
            {
                return;
            }
            SelectNone();
            target.Selected = true;
            viewList.Remove(target);
            viewList.Add(target);
            bool notify = springEvent && viewTopMost != null;
            if (notify)
            {
                viewTopMost(pageID, target.ID);
            }
            bool changedSubscribed = viewChanged != null;
            if (changedSubscribed)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Moves the view to index 0, so it is drawn first, under every other view. Otherwise it follows
/// the same rules as TopMost.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BottomMost(string viewID, bool springEvent)
        {
            IView target = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    target = candidate;
                    break;
                }
            }
            if (target == null)
            {
                return;
            }
            SelectNone();
            target.Selected = true;
            viewList.Remove(target);
            viewList.Insert(0, target);
            bool notify = springEvent && viewBotMost != null;
            if (notify)
            {
                viewBotMost(pageID, target.ID);
            }
            bool changedSubscribed = viewChanged != null;
            if (changedSubscribed)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Moves the view one place up the stack. Example: [A, B, C] with B at index 1 becomes [A, C] after
/// Remove and [A, C, B] after Insert(2). A view that is already last is left alone, with no
/// selection change and no events.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TopStep(string viewID, bool springEvent)
        {
            IView target = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    target = candidate;
                    break;
                }
            }
            if (target == null)
            {
                return;
            }
            int index = viewList.IndexOf(target);
            bool atTop = index < 0 || index == viewList.Count - 1;
            if (atTop)
            {
                return;
            }
            SelectNone();
            target.Selected = true;
            viewList.Remove(target);
            viewList.Insert(index + 1, target);
            bool notify = springEvent && viewTopStep != null;
            if (notify)
            {
                viewTopStep(pageID, target.ID);
            }
            bool changedSubscribed = viewChanged != null;
            if (changedSubscribed)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Moves the view one place down the stack. Example: [A, B, C] with B at index 1 becomes [A, C] and
/// then [B, A, C] after Insert(0). A view already at index 0 is left alone without events.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BottomStep(string viewID, bool springEvent)
        {
            IView target = null;
            foreach (IView candidate in viewList)
            {
                if (candidate.ID == viewID)
                {
                    target = candidate;
                    break;
                }
            }
            if (target == null)
            {
                return;
            }
            int index = viewList.IndexOf(target);
            bool atBottom = index <= 0;
            if (atBottom)
            {
                return;
            }
            SelectNone();
            target.Selected = true;
            viewList.Remove(target);
            viewList.Insert(index - 1, target);
            bool notify = springEvent && viewBotStep != null;
            if (notify)
            {
                viewBotStep(pageID, target.ID);
            }
            bool changedSubscribed = viewChanged != null;
            if (changedSubscribed)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Asks only the selected views, in stacking order from the bottom, for a resize handle under the
/// point. The first non-null action wins, and null is returned when there is none.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IResizeAction HotPointTest(System.Drawing.Point pt)
        {
            foreach (IView view in SelectedViewList)
            {
                IResizeAction action = view.HotPointTest(pt);
                if (action != null)
                {
                    return action;
                }
            }
            return null;
        }

/// <summary>
/// Returns a new list holding the same view objects, so reordering the result does not affect the
/// page, but changing a view does.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Collections.Generic.List<IView> GetAllViews()
        {
            System.Collections.Generic.List<IView> cloned = new System.Collections.Generic.List<IView>(viewList);
            return cloned;
        }

/// <summary>
/// Returns Boundary when it is set. With no boundary and no views it returns a 1 by 1 rectangle at
/// the origin; otherwise it returns the views' extent plus a 20-pixel margin.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Drawing.Rectangle GetBoundary()
        {
            System.Drawing.Rectangle emptyBounds = new System.Drawing.Rectangle(0, 0, 1, 1);
            bool hasBoundary = boundary.HasValue;
            if (hasBoundary)
            {
                return boundary.Value;
            }
            bool noViews = viewList.Count == 0;
            if (noViews)
            {
                return emptyBounds;
            }
            // Example: views at (10,10,50,30) and (100,40,20,20) give corners (10,10), (60,40),
            // (100,40) and (120,60). If ComputeBounds returns their enclosing box (10,10,110,50),
            // the margin yields (-10,-10,150,90), and clamping gives (0,0,150,90).
            System.Collections.Generic.List<System.Drawing.Point> pts = new System.Collections.Generic.List<System.Drawing.Point>();
            foreach (IView view in viewList)
            {
                pts.Add(view.Bounds.Location);
                pts.Add(new System.Drawing.Point(view.Bounds.Right, view.Bounds.Bottom));
            }
            System.Drawing.Rectangle bounds = ESBasic.Geometry.GeometryHelper.ComputeBounds(pts.ToArray());
            int margin = 20;
            System.Drawing.Rectangle result = new System.Drawing.Rectangle(bounds.X - margin, bounds.Y - margin, bounds.Width + 2 * margin, bounds.Height + 2 * margin);
            // Clamping moves only X and Y, without shrinking width or height, so the right and
            // bottom edges shift outward by the clamped amount. In the example, the right edge
            // moves from 140 to 150.
            bool negativeX = result.X < 0;
            if (negativeX)
            {
                result.X = 0;
            }
            bool negativeY = result.Y < 0;
            if (negativeY)
            {
                result.Y = 0;
            }
            return result;
        }

/// <summary>
/// MemberwiseClone makes a shallow copy, so the copy shares viewList, the views and the background
/// pictures with this page. Nulling the delegate fields on the copy leaves this page's own
/// subscribers attached.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Page CopyAndClearEventHandler()
        {
            Page clone;
            clone = (Page)MemberwiseClone();
            Page copy = clone;
            copy.viewClicked = null;
            copy.viewAddedByOther = null;
            copy.ClearEventHandler();
            return copy;
        }
        /// <summary>
        /// Exposes the picture set by SetPictureViewAsBackImage. The setter replaces it without
        /// touching viewList.
        /// </summary>
        public PictureView BackImagePictureView4GC
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return backImagePictureView;
            }
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                backImagePictureView = value;
            }
        }

/// <summary>
/// A null ID clears the background picture. Otherwise the named view must be a PictureView; it is
/// taken out of viewList, deselected and then drawn behind the views by Draw. A missing or
/// non-picture ID returns early with no events. springEvent gates pictureViewSetAsBackImage, which
/// receives the ID (null when clearing), and viewChanged fires in both remaining cases.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetPictureViewAsBackImage(string viewID, bool springEvent)
        {
            bool clearBackImage = viewID == null;
            PictureView pictureView;
            if (clearBackImage)
            {
                backImagePictureView = null;
            }
            else
            {
                pictureView = GetView(viewID) as PictureView;
                bool notFound = pictureView == null;
                if (notFound)
                {
                    return;
                }
                System.Collections.Generic.List<IView> newList = new System.Collections.Generic.List<IView>(viewList);
                newList.Remove(pictureView);
                viewList = newList;
                backImagePictureView = pictureView;
                backImagePictureView.Selected = false;
                BottomMost(backImagePictureView.ID, false);
            }
            bool notify = springEvent && pictureViewSetAsBackImage != null;
            if (notify)
            {
                pictureViewSetAsBackImage(pageID, viewID);
            }
            if (viewChanged != null)
            {
                viewChanged(pageID);
            }
        }

/// <summary>
/// Disposes both background pictures and every view still in the list. Views already removed from
/// the list are not reached.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            bool hasBackImage = backImageView != null;
            if (hasBackImage)
            {
                backImageView.Dispose();
            }
            bool hasBackPicture = backImagePictureView != null;
            if (hasBackPicture)
            {
                backImagePictureView.Dispose();
            }
            foreach (IView view in viewList)
            {
                view.Dispose();
            }
        }
    }
}
