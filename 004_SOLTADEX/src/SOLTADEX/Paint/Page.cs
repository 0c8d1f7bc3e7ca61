/*
 * Holds one whiteboard page: an ordered list of drawable views with the bottom one first, two
 * optional background pictures, an optional warning boundary and the selection state of each view.
 * Editing methods such as NewView, RemoveView, ResizeView, RotateView, MoveSlectedViews and the
 * Z-order methods find views by ID and change them. They then raise the matching event delegate
 * with pageID, usually followed by viewChanged; the On-prefixed variants make similar changes but
 * raise fewer events or none. Every list change here swaps in a fresh copy of viewList instead of
 * editing the list in place, so a foreach already running over the old instance keeps its
 * contents, and so does a shallow copy from CopyAndClearEventHandler. Draw paints the backgrounds,
 * then the views from bottom to top, then the border and text, while HitTest searches from top to
 * bottom. Views report their own property changes through handlers that SubscribeViewEvent
 * attaches, and the page forwards those changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ESBasic;
using ESBasic.Geometry;
using ESBasic.ObjectManagement;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 白板页类。
    /// 管理图元的添加、删除、选择、移动、缩放、旋转及层次调整等功能。
    /// </summary>
    [Serializable]
    public class Page:PageEventBase,IPage,IDisposable
    {
         //图元列表（Z-order由底到顶排列）
        private List<IView> viewList = new List<IView>();//注意：若要将此list传到外面，一定要把它封装成AsReadOnlyCollection()

        /// <summary>
        /// Set only when NewView generates an ID (idIsValid false); views added with their own ID
        /// or through OnNewView leave it unchanged.
        /// </summary>
        private string lastViewID;
        /// <summary>
        /// 图元列表（Z-order由底到顶排列）
        /// </summary>
        public List<IView> ViewList
        {
            get { return viewList; }
            // Assigns the list directly: the new views get no page event handlers and no
            // CanvasBoundary here; those come from SubscribeAllViewsEvents and the Boundary
            // setter.
            set { viewList = value; }
        }

        public string LastViewID
        {
            get { return lastViewID; }
        }

        /// <summary>
        /// NonSerialized, so binary deserialization leaves this field null; the ViewIDCreator
        /// getter then builds a default creator on first use.
        /// </summary>
        [NonSerialized]
        private ICreator<string> viewIDCreator = new ViewIDCreator();
        [Annotations.MemberTag]
        public ICreator<string> ViewIDCreator
        {
            get
            {
                // Lazily recreates the default creator, covering a null field after
                // deserialization or after the setter was given null.
                if(this.viewIDCreator==null)
                {
                    this.viewIDCreator = new ViewIDCreator();
                }
                return this.viewIDCreator;
            }
            set { this.viewIDCreator = value; }
        }
        

        /// <summary>
        /// Passed as the first argument of each event this page raises, so listeners can tell which
        /// page changed.
        /// </summary>
        private int pageID = 0;
        /// <summary>
        /// 此页在白板控件里的序列ID
        /// </summary>
        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }

        public int ViewCount
        {
            get { return viewList.Count; }
        }

        /// <summary>
        /// Keeps the field defaults; the contract serializer builds a page with it before it sets
        /// the properties.
        /// </summary>
        public Page()
        {
        }

        /// <param name="_pageID">此页面的ID</param>
        /// <param name="_viewIDCreator">创建新图元的ID。为null时，采用默认值</param>
        public Page(int _pageID, ICreator<string> _viewIDCreator)
        {
            this.pageID = _pageID;
            // A null creator falls back to the default, so NewView has an instance to call Create
            // on.
            this.viewIDCreator = _viewIDCreator ?? new ViewIDCreator();
        }

        #region 处理图元事件

        /// <summary>
        /// Backing the event with an explicit field lets [NonSerialized] keep subscribers out of
        /// the serialized page; ViewAddedByOther below follows the same pattern.
        /// </summary>
        [NonSerialized]
        private CbView viewClicked;
        /// <summary>
        /// 当有图元被单击时，将被触发的事件
        /// </summary>
        public event CbView ViewClicked
        {
            add { viewClicked += value; }
            remove { viewClicked -= value; }
        }

        [NonSerialized]
        private CbView viewAddedByOther;
        /// <summary>
        /// 其他人添加了图元时，将触发的事件
        /// </summary>
        public event CbView ViewAddedByOther
        {
            add { viewAddedByOther += value; }
            remove { viewAddedByOther -= value; }
        }
        #endregion

        #region BackImage
        [Annotations.MemberTag]
        public SoltadexImage BackImage
        {
            // Returns the image wrapped by the internal PictureView, or null when no background is
            // set.
            get { return this.modelBackImage==null?null:this.modelBackImage.Image; }
            set
            {
                if (value == null)
                {
                    this.modelBackImage = null;
                    return;
                }

                // Assigning the same image object again returns early, so the existing PictureView
                // and its position are kept instead of being rebuilt.
                if(this.modelBackImage!=null && (value==this.modelBackImage.Image))//相同，就不再重设
                {
                    return;
                }

                // Each new image gets a new PictureView placed at the stored backImageLocation, so
                // the location can be set either before or after the image.
                this.modelBackImage = new PictureView(value);
                this.modelBackImage.ChangeLocation(this.backImageLocation);
            }
        }

        private Point backImageLocation = new Point(0, 0);
        /// <summary>
        /// 背景图片的位置
        /// </summary>
        public Point BackImageLocation
        {
            get { return backImageLocation; }
            set
            {
                // The location is stored even when there is no image, and it is applied when
                // BackImage is next set.
                this.backImageLocation = value;

                if (this.modelBackImage == null)
                {
                    return;
                }

                this.modelBackImage.ChangeLocation(this.backImageLocation);
            }

        }
        #endregion

        #region ReferenceView
        /// <summary>
        /// Set by SelectView and by ClickRightMouseButton (which can set it to null); otherwise the
        /// ReferenceView getter fills it lazily.
        /// </summary>
        [NonSerialized]
        private IView referenceView = null;

        /// <summary>
        /// 外部接口使用的参考图元。
        /// 当内部已有referenceView时，始终返回referenceView。反之，若有一个图元是选中的，则返回这个图元。
        /// 若没有选中的图元，返回null。
        /// </summary>
        public IView ReferenceView
        {
            get
            {
                // Fills the cache only when it is empty; once set, the reference stays until
                // SelectView or ClickRightMouseButton replaces it, even if the selection changes.
                // Example: with A and B selected and nothing cached, A is returned and then kept.
                if ((referenceView == null) && (this.SelectedViewList.Count > 0))
                {
                    this.referenceView = this.SelectedViewList[0];
                }

                return this.referenceView;
            }
        }

        public IList<IView> SelectedViewList
        {
            get
            {
                // Builds a new snapshot list on every read by walking all of viewList in Z-order,
                // so callers can iterate it while the page list is being replaced.
                IList<IView> viewList = new List<IView>();
                foreach (IView eachView in this.viewList)
                {
                    if (eachView.Selected)
                    {
                        viewList.Add(eachView);
                    }
                }

                return viewList;
            }
        }

        public IView FirstSelectedView
        {
            get
            {
                // Returns the lowest selected view in Z-order, without building the list that
                // SelectedViewList makes.
                foreach (IView eachView in this.viewList)
                {
                    bool selected = eachView.Selected;
                    if (selected)
                    {
                        return eachView;
                    }
                }

                return null;
            }
        }

        #endregion

        private Rectangle? boundary;
        /// <summary>
        /// 用于显示警告色的矩阵区域（其外部的图元将被显示为警告色）
        /// </summary>
        public Rectangle? Boundary
        {
            get
            {
                return boundary;
            }
            set
            {
                boundary = value;

                // Pushes the new boundary, null included, to each view already on the page; views
                // added later receive it in NewView and OnNewView.
                foreach (IView eachView in this.viewList)
                {
                    eachView.CanvasBoundary = boundary;
                }
            }
        }

        /// <summary>
        /// Controls only the red border that Draw paints; it has no effect on the Boundary value
        /// pushed to the views.
        /// </summary>
        private bool displayBorder = true;

        /// <summary>
        /// 是否显示边界
        /// </summary>
        public bool DisplayBorder
        {
            get { return displayBorder; }
            set { displayBorder = value; }
        }

        /// <summary>
        /// When true, NewView selects the added view through SelectView; when false, NewView clears
        /// every selection instead.
        /// </summary>
        private bool newViewSelected = false;
        public bool NewViewSelected
        {
            get { return newViewSelected; }
            set { newViewSelected = value; }
        }

        /// <summary>
        /// 让此page的所有图元的事件都生效
        /// </summary>
        public void SubscribeAllViewsEvents()
        {
            // Attaches the page handlers to each current view; calling it for views that are
            // already subscribed attaches them a second time, so each change would then be
            // forwarded twice.
            foreach (IView eachView in this.viewList)
            {
                SubscribeViewEvent(eachView);
            }
        }

        /// <summary>
        /// Adds a view as it is given: unlike NewView it skips the boundary check, keeps the view's
        /// ID, selects the view after clearing the others, and raises only viewAddedByOther, not
        /// viewAdded or viewChanged.
        /// </summary>
        public void OnNewView(IView view)
        {
            this.SelectNone();

            view.Selected = true;
            view.CanvasBoundary = this.boundary;
            // Copies before adding, so a foreach already running over the old list, such as the
            // one in Draw, is not broken by the Add.
            viewList = new List<IView>(this.viewList);
            this.SubscribeViewEvent(view);
            this.viewList.Add(view);

            if ((object)this.viewAddedByOther != null)
            {
                this.viewAddedByOther(this.pageID, view);
            }
        }

        #region IPage 成员

        public string NewView(IView view)
        {
            return NewView(view, false);
        }

        public string NewView(IView view, bool idIsValid)
        {
            //检查
            bool boundaryHasValue = this.boundary.HasValue;
            // Rejects the view, returning null and adding nothing, only when a boundary is set,
            // the view opts in through CheckBoundary, and its bounds are not wholly inside.
            // Example: with boundary (0,0,800,600), bounds (750,10,100,50) reach x 850, so the
            // view is refused.
            if (boundaryHasValue && view.CheckBoundary && !this.boundary.Value.Contains(view.Bounds))
            {
                return null;
            }

            viewList = new List<IView>(this.viewList);
            this.SubscribeViewEvent(view);

            // With idIsValid true the caller's ID is kept as it is, and LastViewID is not changed.
            if (!idIsValid)
            {
                lastViewID = this.ViewIDCreator.Create();
                view.ID = lastViewID;
            }

            view.CanvasBoundary = this.boundary;

            this.viewList.Add(view);

            // SelectView with ctrl false clears the other views only if the new view does not
            // already report Selected, and it then raises viewClicked for the new view.
            if (this.newViewSelected)
            {
                this.SelectView(view, false);
            }
            else
            {
                //一有新图元加入就立即将其它已选中的图元状态都改为未选中。
                this.SelectNone();
            }

            // viewAdded is raised first and viewChanged second; the returned ID is either the
            // generated one or the caller's.
            if ((object)this.viewAdded != null)
            {
                this.viewAdded(this.pageID, view);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);//更新
            }
            return view.ID;
        }

        /// <summary>
        /// Each call adds one handler per view event, all routed to the View_* methods below.
        /// </summary>
        private void SubscribeViewEvent(IView view)
        {
            view.LineColorChanged += new CbGeneric<string, Color>(this.View_LineColorChanged);
            view.LineWidthChanged += new CbGeneric<string, float>(this.View_LineWidthChanged);
            view.FilledColorChanged += new CbGeneric<string, Color>(this.View_FilledColorChanged);
            view.TextFontChanged += new CbGeneric<string, TextFont>(this.View_TextFontChanged);
            view.LineDashChanged += new CbGeneric<string, bool>(this.View_LineDashChanged);
            view.ContentChanged += new CbGeneric<string, string>(this.View_ContentChanged);
        }

        /// <summary>
        /// All six handlers follow one pattern: they forward the view's two arguments, prefixed
        /// with pageID, to the matching page delegate, then raise viewChanged for any property
        /// change.
        /// </summary>
        private void View_ContentChanged(string arg1, string arg2)
        {
            if ((object)this.contentChanged != null)
            {
                this.contentChanged(this.pageID, arg1, arg2);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        private void View_TextFontChanged(string arg1, TextFont arg2)
        {
            if ((object)this.textFontChanged != null)
            {
                this.textFontChanged(this.pageID, arg1, arg2);
            }

            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        private void View_LineWidthChanged(string arg1, float arg2)
        {
            if ((object)this.lineWidthChanged != null)
            {
                this.lineWidthChanged(this.pageID, arg1, arg2);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        private void View_LineDashChanged(string arg1, bool arg2)
        {
            if ((object)this.lineDashChanged != null)
            {
                this.lineDashChanged(this.pageID, arg1, arg2);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        private void View_LineColorChanged(string arg1, Color arg2)
        {
            if ((object)this.lineColorChanged != null)
            {
                this.lineColorChanged(this.pageID, arg1, arg2);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        private void View_FilledColorChanged(string arg1, Color arg2)
        {
            if ((object)this.filledColorChanged != null)
            {
                this.filledColorChanged(this.pageID, arg1, arg2);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// Removes the first view whose ID matches; an unknown ID is ignored and raises no events.
        /// Copying before removing keeps a running enumeration of the old list intact.
        /// </summary>
        public void RemoveView(string viewID)
        {
            //检查
            IView view = null;
            foreach (IView eachView in this.viewList)
            {
                if (eachView.ID == viewID)
                {
                    view = eachView;
                    break;
                }
            }
            if (view == null)
            {
                return;
            }

            viewList = new List<IView>(this.viewList);
            this.viewList.Remove(view);

            // viewRemoved comes before viewChanged, and both are raised after the view has left
            // the list.
            if ((object)this.viewRemoved != null)
            {
                this.viewRemoved(this.pageID, viewID);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// Clears every selection first, even when the ID is not found, and raises no events,
        /// unlike RemoveView.
        /// </summary>
        public void OnRemoveView(string viewID)
        {
            this.SelectNone();

            //检查
            IView view = null;
            foreach (IView eachView in this.viewList)
            {
                if (eachView.ID == viewID)
                {
                    view = eachView;
                    break;
                }
            }
            if (view == null)
            {
                return;
            }

            viewList = new List<IView>(this.viewList);
            this.viewList.Remove(view);
        }

        /// <summary>
        /// 改变某个图元的尺寸
        /// </summary>
        /// <param name="springEvent">是否触发事件</param>
        public string ResizeView(IResizeAction action, Point endPt, bool springEvent)
        {
            // The selection is cleared before the lookup, so an unknown ID still deselects
            // everything and returns null.
            this.SelectNone();

            //检查
            IView changedView = null;
            foreach (IView eachView in this.viewList)
            {
                if (eachView.ID == action.ViewID)
                {
                    changedView = eachView;
                    break;
                }
            }
            if (changedView == null)
            {
                return null;
            }

            // Only the resized view ends up selected; Resize receives the action and the end
            // point.
            changedView.Selected = true;
            changedView.Resize(action, endPt);

            // springEvent gates only viewResized; viewChanged is raised either way.
            if ((springEvent) && ((object)this.viewResized != null))
            {
                viewResized(this.pageID, action, endPt);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
            return changedView.ID;
        }

        /// <summary>
        /// Linear search that returns the lowest view in Z-order with the given ID, or null.
        /// </summary>
        public IView GetView(string viewID)
        {
            foreach (IView eachView in this.viewList)
            {
                if (eachView.ID == viewID)
                {
                    return eachView;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies a move without raising events: the selection becomes exactly the listed views,
        /// and each is shifted by the same delta. IDs with no view on the page are skipped.
        /// </summary>
        public void OnMoveViews(ICollection<string> viewIDs, int deltX, int deltY)
        {
            this.SelectNone();

            foreach (IView eachView in this.viewList)
            {
                if (viewIDs.Contains(eachView.ID))
                {
                    eachView.Selected = true;
                    eachView.Move(deltX, deltY);//根据deltLocation，把它“移动”而不是“放置”（因为它们的相对位置可能会变化）
                }
            }
        }

        /// <summary>
        /// Shifts each selected view by the delta and reports all their IDs in one viewsMoved call;
        /// with nothing selected the event still fires with an empty list.
        /// </summary>
        public void MoveSlectedViews(int deltX, int deltY)
        {
            List<string> viewIds = new List<string>();
            foreach (IView eachView in this.viewList)
            {
                if (eachView.Selected)
                {
                    eachView.Move(deltX, deltY);
                    viewIds.Add(eachView.ID);
                }
            }

            if ((object)viewsMoved != null)
            {
                viewsMoved(this.pageID,viewIds,deltX,deltY);
            }

            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        public void RotateView(string viewID, RotateAngle angle, bool springEvent)
        {
            //检查
            IView rotateView = null;
            foreach (IView eachView in this.viewList)
            {
                if (eachView.ID == viewID)
                {
                    rotateView = eachView;
                    break;
                }
            }
            // Both failure checks return before SelectNone, so an unknown or non-rotatable view
            // leaves the selection untouched and raises nothing.
            if (rotateView == null)
            {
                return;
            }
            if (!rotateView.AllowRotate)
            {
                return;
            }

            this.SelectNone();
            rotateView.Selected = true;
            rotateView.Rotate(angle);

            if ((springEvent) && ((object)this.viewRotated != null))
            {
                viewRotated(this.pageID, rotateView.ID, angle);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }


        #endregion

        #region Draw
        /// <summary>
        /// Only Draw takes this lock; list edits in this class swap viewList for a new instance
        /// instead.
        /// </summary>
        private object lockVar = new object();
        /// <summary>
        /// Compared with the boundary's location in Draw to choose between two edge lines and a
        /// full rectangle.
        /// </summary>
        private Point originPoint = new Point(0, 0);
        /// <summary>
        /// Area for the fixed text that Draw paints last: 180 by 20 at (2,2).
        /// </summary>
        private Rectangle markPositionArea = new Rectangle(2, 2, 180, 20);

        public void Draw(ISysRender g)
        {
            // Paint order sets stacking: background image, then the fixed background picture, then
            // the views from index 0 upward, so later views cover earlier ones.
            lock (lockVar)
            {
                //Draw Picture
                if (modelBackImage != null)
                {
                    this.modelBackImage.Draw(g);
                }

                if (modelBackImagePictureView4GC != null)
                {
                    this.modelBackImagePictureView4GC.Draw(g);
                }

                //Draw Views
                foreach (IView eachView in this.viewList)
                {
                    eachView.Draw(g);
                }

                //Draw Boundary
                if (this.displayBorder)
                {
                    Rectangle rect = this.GetBoundary();
                    // When the boundary starts at (0,0), only the right and bottom edges are
                    // drawn. Example: boundary (0,0,800,600) draws x=800 from y 0 to 600 and y=600
                    // from x 0 to 800.
                    if (rect.Location == this.originPoint)
                    {
                        g.DrawLine(Color.Red, 1, new Point(rect.Width, 0), new Point(rect.Width, rect.Height), true, LineArrowStyle.None);
                        g.DrawLine(Color.Red, 1, new Point(0, rect.Height), new Point(rect.Width, rect.Height), true, LineArrowStyle.None);
                    }
                    else
                    {
                        // Otherwise the full rectangle is drawn, and GetBoundary is computed a
                        // second time here.
                        g.DrawRectangle(Color.Red, this.GetBoundary(), 1, false);
                    }
                }
                // Drawn after everything else, so this blue text in the named font stays on top of
                // the views and border.
                g.DrawString(Color.Blue, "录课/评课2.0体验版", 10, this.markPositionArea, "宋体");
            }
        }

        /// <summary>
        /// Draws only the views in Z-order, without backgrounds, border or text, and without taking
        /// lockVar.
        /// </summary>
        public void Print(ISysRender g)
        {
            foreach (IView eachView in this.viewList)
            {
                eachView.Draw(g);
            }
        }
        #endregion

        public void Clear(bool springEvent)
        {
            // Replaces the list instead of clearing it, so any holder of the old instance, such as
            // a CopyAndClearEventHandler copy, keeps its views.
            this.viewList = new List<IView>();
            // pageCleared depends on springEvent; viewChanged is raised in every case.
            if (springEvent && (pageCleared != null))
            {
                pageCleared(this.pageID);
            }
            if ((object)viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        public void SelectAll()
        {
            this.ChangeViewSelectedState(true);
        }

        public void SelectNone()
        {
            this.ChangeViewSelectedState(false);
        }

        public IView HitTest(Point pt)
        {
            //Z-order是由底到顶的顺序，故应由顶到底检查是否有被点击的图元，找到的第一个就应返回了
            IView view = null;
            // Example: with [A,B] where both contain pt, B at index 1 is found first and returned.
            for (int i = viewList.Count - 1; i >= 0; i--)
            {
                if (viewList[i].Contains(pt))
                {
                    view = viewList[i];
                    break;
                }
            }
            return view;
        }

        public void GroupChoose(Rectangle rect, bool ctrlKeyUsed)
        {
            if (!ctrlKeyUsed)//如果Ctrl键被按下则使用“增加选择”模式，否则进行Reset selected状态
            {
                this.ChangeViewSelectedState(false);
            }
            foreach (IView eachView in this.viewList)
            {
                // Rectangle.Contains with a rectangle needs the whole Bounds inside, so a view the
                // box covers only partly is not selected; views that are already selected stay
                // selected.
                if (rect.Contains(eachView.Bounds))
                {
                    eachView.Selected = true;
                }
            }
        }

        /// <summary>
        /// OnClick runs on the hit view before the selection changes; a miss clears the whole
        /// selection.
        /// </summary>
        public void ClickAt(IPaintPanel panel, Point pt, bool ctrlKeyUsed, CoordinateTransformatter transformatter)
        {
            IView view = this.HitTest(pt);//hitTest会返回成功点击到的第一个图元（Z-order的顺序）

            if (view != null)
            {
                view.OnClick(panel, transformatter);
                this.SelectView(view, ctrlKeyUsed);

                return;
            }

            this.SelectNone();
        }

        private void SelectView(IView view, bool ctrlKeyUsed)
        {
            // Clicking an already selected view without Ctrl keeps the other selected views;
            // clicking an unselected one makes it the only selection.
            if (!ctrlKeyUsed && !view.Selected)
            {
                this.SelectNone();
            }

            view.Selected = true;
            // Returns when Selected still reads false after being set, so referenceView and
            // viewClicked follow only a view that reports itself selected.
            if (!view.Selected)
            {
                return;
            }

            this.referenceView = view;

            if ((this.viewClicked != null) && (view != null))
            {
                this.viewClicked(this.pageID, view);
            }        
        }

        /// <summary>
        /// Compares by reference against a fresh SelectedViewList snapshot, so an equal but
        /// distinct view object does not count.
        /// </summary>
        private bool isHasSelectedView(IView view)
        {
            foreach (IView eachView in this.SelectedViewList)
            {
                if(object.ReferenceEquals(eachView, view))
                {
                    return true;
                }
            }

            return false;
        }

        private void ChangeViewSelectedState(bool state)
        {
            foreach (IView eachView in this.viewList)
            {
                eachView.Selected = state;
            }
        }

        /// <summary>
        /// referenceView is set to the hit view, or to null on a miss, before any selection change.
        /// </summary>
        public void ClickRightMouseButton(Point pt)
        {
            IView view = this.HitTest(pt);
            this.referenceView = view;

            if (view != null)
            {                
                if (!this.isHasSelectedView(view))//若右击中在一个已被选中的图元上时，它不改变其已被选中的状态
                {
                    this.SelectNone();
                    view.Selected = true;
                }
            }
            else
            {
                // A miss clears the selection and raises nothing.
                this.ChangeViewSelectedState(false);

                return;
            }

            // viewClicked is raised even when the hit view was already selected and the selection
            // stayed as it was.
            if ((this.viewClicked != null) && (view != null))
            {
                this.viewClicked(this.pageID, view);
            }           
        }

        /// <summary>
        /// 根据ID列表设置图元的选中状态。
        /// </summary>
        public void SetSelectedViews(List<string> views)
        {
            // A null or empty list deselects everything. Otherwise each view is selected exactly
            // when its ID is listed, and listed IDs with no view are ignored. Example: IDs
            // {"a","z"} on views a and b select only a.
            if (views == null || views.Count <= 0)
            {
                this.ChangeViewSelectedState(false);
                return;
            }
            foreach (IView view in this.viewList)
            {
                view.Selected = views.Contains(view.ID);
            }            
        }

        public void RemoveSelectedViews()
        {
            IList<IView> viewList = this.SelectedViewList;
            if (viewList.Count == 0)
            {
                return;
            }

            List<IView> viewList_tmp = new List<IView>(this.viewList);
            foreach (IView eachView in viewList)
            {
                viewList_tmp.Remove(eachView);

                // viewRemoved fires for each view while this.viewList still holds the old list, so
                // a handler that reads the page still finds the views; the swap and a single
                // viewChanged follow.
                if (viewRemoved != null)
                {
                    viewRemoved(pageID, eachView.ID);
                }
            }

            this.viewList = viewList_tmp;
            if ((object)this.viewChanged != null)
            {
                this.viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// Aligns the centers of the selected views on the line y = centerY. Example: a view
        /// centered at y 40 with centerY 100 is moved by (0,60) and reported in its own viewsMoved
        /// call.
        /// </summary>
        public void SortH(int centerY)
        {
            IList<IView> viewList = this.SelectedViewList;
            foreach (IView view in viewList)
            {
                int deltY = centerY - view.Center.Y;
                // Views already on the line are skipped and get no viewsMoved; viewChanged is
                // raised once at the end, even when no view moved.
                if (deltY != 0)
                {
                    view.Move(0, deltY);
                    if ((object)this.viewsMoved != null)
                    {
                        this.viewsMoved(this.pageID, new List<string> { view.ID }, 0, deltY);
                    }
                }
            }
            if ((object)this.viewChanged != null)
            {
                this.viewChanged(this.pageID);
            }
        }

        public void SortV(int centerX)
        {
            IList<IView> viewList = this.SelectedViewList;
            foreach (IView view in viewList)
            {
                // Same scheme on the x axis: a view centered at x 300 with centerX 250 moves by
                // (-50,0).
                int deltX = centerX - view.Center.X;
                if (deltX != 0)
                {
                    view.Move(deltX, 0);
                    if ((object)this.viewsMoved != null)
                    {
                        this.viewsMoved(this.pageID, new List<string> { view.ID }, deltX, 0);
                    }
                }
            }

            if ((object)this.viewChanged != null)
            {
                this.viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// Sets the property on each view in a SelectedViewList snapshot; this and the four setters
        /// below raise no page event themselves.
        /// </summary>
        public void SetLineColor4SelectedViews(Color color)
        {
            foreach (IView view in this.SelectedViewList)
            {
                view.LineColor = color;
            }
        }

        public void SetFilledColor4SelectedViews(Color color)
        {
            foreach (IView view in this.SelectedViewList)
            {
                view.FilledColor = color;
            }
        }

        public void SetLineWidth4SelectedViews(float lineWidth)
        {
            foreach (IView view in this.SelectedViewList)
            {
                view.LineWidth = lineWidth;
            }
        }

        public void SetLineDash4SelectedViews(bool lineDash)
        {
            foreach (IView view in this.SelectedViewList)
            {
                view.LineDash = lineDash;
            }
        }

        public void SetTextFont4SelectedViews(TextFont font)
        {
            foreach (IView view in this.SelectedViewList)
            {
                view.TextFont = font;
            }
        }

        /// <summary>
        /// Moves the view to the end of a fresh copy, which is the top of the Z-order, and makes it
        /// the only selection; an unknown ID returns with no change.
        /// </summary>
        public void TopMost(string viewID, bool springEvent)
        {
            IView changedView = null;
            foreach (IView view in this.viewList)
            {
                if (view.ID == viewID)
                {
                    changedView = view;
                    break;
                }
            }
            if (changedView == null)
            {
                return;
            }
            viewList = new List<IView>(this.viewList);
            viewList.Remove(changedView);
            this.SelectNone();
            changedView.Selected = true;
            viewList.Add(changedView);

            if (springEvent && (this.viewTopMost != null))
            {
                viewTopMost(this.pageID, changedView.ID);
            }
            if ((object)this.viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// Same as TopMost, but the view is inserted at index 0, the bottom of the Z-order.
        /// </summary>
        public void BottomMost(string viewID, bool springEvent)
        {
            IView changedView = null;
            foreach (IView view in this.viewList)
            {
                if (view.ID == viewID)
                {
                    changedView = view;
                    break;
                }
            }
            if (changedView == null)
            {
                return;
            }
            viewList = new List<IView>(this.viewList);
            viewList.Remove(changedView);
            this.SelectNone();
            changedView.Selected = true;
            viewList.Insert(0, changedView);

            if (springEvent && (this.viewBotMost != null))
            {
                viewBotMost(this.pageID, changedView.ID);
            }

            if ((object)this.viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        public void TopStep(string viewID, bool springEvent)
        {
            IView changedView = null;
            foreach (IView view in this.viewList)
            {
                if (view.ID == viewID)
                {
                    changedView = view;
                    break;
                }
            }
            if (changedView == null)
            {
                return;
            }
            // The index comes from the current list; once the view is removed from the copy,
            // inserting at index+1 places it one step higher. Example: [A,B,C] with B at 1 becomes
            // [A,C], then [A,C,B].
            int index = viewList.IndexOf(changedView);

            //注意，Z-order越大，图像越靠顶
            if (index < 0)
            {
                return;
            }
            // 最大者，不动
            if (index == viewList.Count - 1)
            {
                return;
            }

            // Reached only when the view can move; a view already on top keeps the selection as it
            // was and raises no events.
            this.SelectNone();
            changedView.Selected = true;
            viewList = new List<IView>(this.viewList);
            viewList.Remove(changedView);
            viewList.Insert(index + 1, changedView);

            if (springEvent && (this.viewTopStep != null))
            {
                viewTopStep(this.pageID, changedView.ID);
            }

            if ((object)this.viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        public void BottomStep(string viewID,bool springEvent)
        {
            IView changedView = null;
            foreach (IView view in this.viewList)
            {
                if (view.ID == viewID)
                {
                    changedView = view;
                    break;
                }
            }
            if (changedView == null)
            {
                return;
            }

            int index = viewList.IndexOf(changedView);

            //注意，Z-order越大，图像越靠顶
            if (index < 0)
            {
                return;
            }
            // 最小者，不动
            if (index == 0)
            {
                return;
            }

            this.SelectNone();
            changedView.Selected = true;
            viewList = new List<IView>(this.viewList);
            viewList.Remove(changedView);
            // Example: [A,B,C] with B at 1 becomes [A,C], and inserting at 0 gives [B,A,C].
            viewList.Insert(index - 1, changedView);

            if (springEvent && (this.viewBotStep != null))
            {
                viewBotStep(this.pageID, changedView.ID);
            }

            if ((object)this.viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }

        /// <summary>
        /// 检测是否有矩形块被命中
        /// </summary>
        public IResizeAction HotPointTest(Point pt)
        {
            // Only selected views are tested, from bottom to top, and the first non-null action
            // wins; unselected views never yield an action.
            foreach (IView view in this.SelectedViewList)
            {
                IResizeAction action = view.HotPointTest(pt);
                if (action != null)
                {
                    return action;
                }
            }

            return null;
        }

        public List<IView> GetAllViews()
        {
            // Returns a new list, so changing it leaves the page untouched, though the view
            // objects themselves are shared.
            return new List<IView>(this.viewList);
        }

        public Rectangle GetBoundary()
        {
            // An explicit Boundary always wins; only without one is the area derived from the
            // views.
            if(this.boundary.HasValue)
            {
                return this.boundary.Value;
            }

            if (viewList.Count == 0)
            {
                // An empty page without a boundary yields a 1 by 1 rectangle at the origin.
                return new Rectangle(0, 0, 1, 1);
            }

            List<Point> ptList = new List<Point>();
            foreach (IView each in this.viewList)
            {
                ptList.Add(each.Bounds.Location);
                ptList.Add(new Point(each.Bounds.Right, each.Bounds.Bottom));
            }
            // Each view contributes its top-left and bottom-right corners to ComputeBounds.
            Rectangle rect = ESBasic.Geometry.GeometryHelper.ComputeBounds(ptList.ToArray());

            int Marg = 20;//距离Page边界的距离
            // Example: if rect is (10,30,100,50), rect2 is (-10,10,140,90); the X clamp below
            // makes it (0,10,140,90), and since Width is unchanged the right edge lands at 140.
            Rectangle rect2 = new Rectangle(rect.X - Marg, rect.Y - Marg, rect.Width + (2 * Marg), rect.Height + (2 * Marg));

            if (rect2.X < 0)//表示有图元过于靠近Page的左边界了，那就把边界限制在0处
            {
                rect2.X = 0;
            }
            if (rect2.Y < 0)
            {
                rect2.Y = 0;
            }

            return rect2;
        }

        public Page CopyAndClearEventHandler()
        {
            // MemberwiseClone is shallow: the copy shares the same list instance and view objects
            // until one side replaces viewList. viewClicked and viewAddedByOther are cleared in
            // addition to ClearEventHandler.
            Page page = (Page)this.MemberwiseClone();
            page.ClearEventHandler();
            page.viewClicked = null;
            page.viewAddedByOther = null;

            return page;
        }


        #region 缺省图片
        /// <summary>
        /// Wrapper built by the BackImage setter; because it is NonSerialized, a deserialized page
        /// has no background image until BackImage is set again, though backImageLocation is kept.
        /// </summary>
        [NonSerialized]
        private PictureView modelBackImage;
        #endregion

        #region 固定背景图片
        /// <summary>
        /// Not marked NonSerialized, unlike modelBackImage; Draw paints it above modelBackImage and
        /// below all views.
        /// </summary>
        private PictureView modelBackImagePictureView4GC;

        /// <summary>
        /// 用于外部设置一个固定背景图
        /// </summary>
        public PictureView BackImagePictureView4GC
        {
            get { return this.modelBackImagePictureView4GC; }
            set { this.modelBackImagePictureView4GC = value; }
        }

        /// <summary>
        /// 把指定的图元设置为BackImagePictureView
        /// </summary>
        public void SetPictureViewAsBackImage(string viewID, bool springEvent)
        {
            // A null ID clears the fixed background and still reaches the events below.
            if(viewID==null)//remove this picture view
            {
                this.modelBackImagePictureView4GC = null;
            }
            else
            {
                PictureView pv = this.GetView(viewID) as PictureView;
                // A missing ID, or a view that is not a PictureView, returns with no change and no
                // events.
                if (pv == null)
                {
                    return;
                }

                // The picture leaves the view list, so it is no longer hit-tested, selected or
                // reordered, and it is painted in the background step of Draw instead.
                viewList = new List<IView>(this.viewList);
                this.viewList.Remove(pv);
                this.modelBackImagePictureView4GC = pv;
                this.modelBackImagePictureView4GC.Selected = false;
                this.BottomMost(this.modelBackImagePictureView4GC.ID, false);
            }

            if ((springEvent) && (this.pictureViewSetAsBackImage != null))
            {
                // Listeners receive the viewID as it was passed, which is null when the background
                // was removed.
                this.pictureViewSetAsBackImage(this.pageID, viewID);
            }
            if ((object)this.viewChanged != null)
            {
                viewChanged(this.pageID);
            }
        }
        #endregion

        /// <summary>
        /// 及时释放picture资源
        /// </summary>
        public void Dispose()
        {
            // Disposes both background pictures and each view still in the list; the list itself
            // is left as it is.
            if (this.modelBackImage != null)
            {
                this.modelBackImage.Dispose();
            }

            if (this.modelBackImagePictureView4GC != null)
            {
                this.modelBackImagePictureView4GC.Dispose();
            }

            foreach (IView view in this.viewList)
            {
                view.Dispose();
            }
        }
    }

}
