/*
 * Holds a whole workbook of pages and tracks which page is current. It keeps an ordered page list
 * and a PageID lookup in step, and relays the page events it subscribes to through its own events.
 * Local actions such as NewPage, RemovePage, SetCurrentPage, Next, Prev and Clear raise events
 * with a true flag. The IWorkInputs On* methods instead apply incoming changes to the target page
 * with false passed down, raise the passive view events and the shared events with a false flag,
 * and then hand the same call to WorkInputsCallback. Shared settings such as boundary, back image
 * location and view ID creator are pushed into every page when set. Event delegates and creators
 * are NonSerialized, so Load rebuilds the view and page subscriptions before returning.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.ObjectManagement;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Paint.Annotations;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 整本练习册。描述所有页和整本练习册相关的属性。
    /// </summary>
    [Serializable]
    public class Work : PageEventBase, IWork, IWorkInputs
    {
        #region 成员变量等
        /// <summary>
        /// Ordered page list. currentPageIndex and preCurrentPageIndex refer to positions in this
        /// list, and every add or remove must also update pageDict so the two stay in step.
        /// </summary>
        private List<Page> pages = new List<Page>();       //所有的Page
        /// <summary>
        /// Lookup from PageID to the same Page objects held in pages. The On* handlers use it to
        /// find their target page, and Dictionary.Add throws if two pages share a PageID.
        /// </summary>
        private IDictionary<int, Page> pageDict = new Dictionary<int, Page>();       //所有的Page
        /// <summary>
        /// Tags keyed by an integer tag type. SetTag and OnTagChanged write them and GetTag reads
        /// them.
        /// </summary>
        private SafeDictionary<int, string> tagManager = new SafeDictionary<int, string>();       //附带信息

        /// <summary>
        /// Excluded from serialization, so whatever object is placed here is not kept by Save.
        /// </summary>
        [NonSerialized]
        private Object nonSerializedTag = null;

        private string name = "";            //名称

        /// <summary>
        /// Position of the page that was current before the last SetCurrentPage or
        /// OnCurrentPageIndexChanged. It is -1 at start and after a clear, and Next, Prev and page
        /// removal do not update it.
        /// </summary>
        int preCurrentPageIndex = -1;
        #endregion

        #region 属性
        /// <summary>
        /// 包含的所有页。
        /// </summary>
        public List<Page> Pages
        {
            get { return pages; }
            // Replacing the list rebuilds pageDict from scratch, and a null list leaves the lookup
            // empty. The pages in the new list are not subscribed here, and currentPageIndex keeps
            // its old value.
            set
            {
                pages = value;
                pageDict.Clear();
                if (pages != null)
                {
                    foreach (Page page in pages)
                    {
                        pageDict.Add(page.PageID, page);
                    }
                }
            }
        }

        //用户附加的信息
        public SafeDictionary<int, string> TagManager
        {
            get { return tagManager; }
            set { tagManager = value; }
        }

        [HiddenFromDesigner]
        public Object NonSerializedTag
        {
            get { return nonSerializedTag; }
            set { nonSerializedTag = value; }
        }
        /// <summary>
        /// Scans all pages for the largest PageID, starting from 0, so an empty work gives 0. For
        /// IDs 1, 4 and 2 it returns 4, and AddPage then gives the next page the ID 5.
        /// </summary>
        public int MaxPageID
        {
            get
            {
                int max = 0;
                foreach (Page page in pages)
                {
                    {
                        if (page.PageID > max)
                        {
                            max = page.PageID;
                        }
                    }
                }
                return max;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion

        #region 控件的事件
        /// <summary>
        /// Raised only by the On* input handlers, after a change from outside has been applied. It
        /// carries the page ID and the IDs of the views touched.
        /// </summary>
        [NonSerialized]
        private CbGeneric<int, List<String>> viewChangedPassive = null;
        /// <summary>
        /// int:PageID. List<string>: 变化的ViewID集合.
        /// </summary>
        public event CbGeneric<int, List<String>> ViewChangedPassive
        {
            add { this.viewChangedPassive += value; }
            remove { this.viewChangedPassive -= value; }
        }

        /// <summary>
        /// Raised by OnViewRemoved with the removed view ID. OnPageCleared also raises it, with a
        /// null view ID to stand for every view on that page.
        /// </summary>
        [NonSerialized]
        private CbGeneric<int, string> viewRemovedPassive = null;
        /// <summary>
        /// int:pageID. string:移除的ViewID.
        /// </summary>
        public event CbGeneric<int, string> ViewRemovedPassive
        {
            add { this.viewRemovedPassive += value; }
            remove { this.viewRemovedPassive -= value; }
        }
        #endregion


        #region IWork interface
        /// <summary>
        /// int:tagType. string:Tag;
        /// </summary>
        [NonSerialized]
        private CbGeneric<IWork, int, string, bool> tagChanged = null;
        //用户标签改变
        public event CbGeneric<IWork, int, string, bool> TagChanged
        {
            add { tagChanged += value; }
            remove { tagChanged -= value; }
        }

        public int PageCount
        {
            get { return pages.Count; }
        }

        /// <summary>
        /// Returns null while no page is current, as after construction or Clear. Otherwise it
        /// indexes pages directly, so the methods that change currentPageIndex must keep it within
        /// range.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                if (currentPageIndex < 0)
                {
                    return null;
                }
                return pages[currentPageIndex];
            }
        }

        /// <summary>
        /// Carries the new index. The bool is true for local navigation and removal, and false when
        /// the change came in through the On* handlers.
        /// </summary>
        [NonSerialized]
        private CbGeneric<int, bool> currentPageIndexChanged = null;

        public event CbGeneric<int, bool> CurrentPageIndexChanged
        {
            add { currentPageIndexChanged += value; }
            remove { currentPageIndexChanged -= value; }
        }

        /// <summary>
        /// AddPage raises this with true when springEvent is set, and OnPageAdded raises it with
        /// false.
        /// </summary>
        [NonSerialized]
        private CbPage pageAdded = null;
        public event CbPage PageAdded
        {
            add { pageAdded += value; }
            remove { pageAdded -= value; }
        }

        /// <summary>
        /// Carries the removed PageID, flagged true from RemovePage and false from OnPageRemoved.
        /// </summary>
        [NonSerialized]
        private CbGeneric<int, bool> pageRemoved = null;

        public event CbGeneric<int, bool> PageRemoved
        {
            add { pageRemoved += value; }
            remove { pageRemoved -= value; }
        }

        /// <summary>
        /// Raised only by Clear with springEvent set; OnWorkCleared does not raise it.
        /// </summary>
        [NonSerialized]
        private CbGeneric workCleared = null;
        public event CbGeneric WorkCleared
        {
            add { workCleared += value; }
            remove { workCleared -= value; }
        }

        private int currentPageIndex = -1;
        public int CurrentPageIndex
        {
            get { return this.currentPageIndex; }
            // Assigns directly, with no range check, no preCurrentPageIndex update and no
            // CurrentPageIndexChanged event, unlike SetCurrentPage.
            set { this.currentPageIndex = value; }
        }

        private bool landscape = true;
        /// <summary>
        /// 页面的翻页方向
        /// </summary>
        public bool Landscape
        {
            get { return landscape; }
            set
            {
                // Setting the same value returns early. The value is only stored here and is not
                // pushed into the pages.
                if (value == landscape)
                {
                    return;
                }
                landscape = value;
            }
        }


        [NonSerialized]
        private CbView viewClicked = null;      //View被点击
        public event CbView ViewClicked
        {
            add { this.viewClicked += value; }
            remove { this.viewClicked -= value; }
        }


        /// <summary>
        /// Shared generator of view IDs handed to every page. The constructor overwrites this
        /// initial value with its own argument.
        /// </summary>
        [NonSerialized]
        private ICreator<string> viewIDCreator = new ViewIDCreator();
        [HiddenFromDesigner]
        public ICreator<string> ViewIDCreator
        {
            get { return viewIDCreator; }
            set
            {
                // A null value is replaced by a new ViewIDCreator. The result is then pushed into
                // every existing page, so all pages draw view IDs from the same creator.
                viewIDCreator = value;
                if (viewIDCreator == null)
                {
                    viewIDCreator = new ViewIDCreator();
                }
                foreach (Page page in pages)
                {
                    page.ViewIDCreator = viewIDCreator;
                }
            }
        }

        [NonSerialized]
        private ICreator<int> pageIDCreator = null;
        [HiddenFromDesigner]
        public ICreator<int> PageIDCreator
        {
            get
            {
                // Built lazily from the current MaxPageID when no creator has been set. AddPage
                // does not use this creator; it derives IDs from MaxPageID itself.
                if (pageIDCreator == null)
                {
                    pageIDCreator = new DefaultCreator(this.MaxPageID);
                }
                return pageIDCreator;
            }
            set { pageIDCreator = value; }
        }

        public int PreCurrentPageIndex
        {
            get { return preCurrentPageIndex; }
        }

        /// <summary>
        /// Default page boundary of 1160 by 820 at the origin. Null is allowed and is passed on to
        /// the pages as is.
        /// </summary>
        private Rectangle? boundary = new Rectangle(0, 0, 1160, 820);
        public Rectangle? Boundary
        {
            get { return boundary; }
            set
            {
                // Stored for pages added later by AddPage, and pushed at once into every existing
                // page.
                boundary = value;

                foreach (Page page in pages)
                {
                    page.Boundary = value;
                }
            }
        }

        /// <summary>
        /// Next receiver of every IWorkInputs call. Each On* handler forwards to it after applying
        /// the change locally, so several IWorkInputs can be chained; null ends the chain.
        /// </summary>
        private IWorkInputs callBack;
        [HiddenFromDesigner]
        public IWorkInputs WorkInputsCallback
        {
            get { return callBack; }
            set { callBack = value; }
        }

        private System.Drawing.Point backImageLocationInPage = new System.Drawing.Point(0, 0);
        public System.Drawing.Point BackImageLocationInPage
        {
            get { return backImageLocationInPage; }
            set
            {
                // NewPage also gives this value to the pages it creates, while pages arriving
                // through OnPageAdded keep their own value.
                backImageLocationInPage = value;
                foreach (Page page in pages)
                {
                    page.BackImageLocation = backImageLocationInPage;
                }
            }
        }

        #endregion
        #region 构造函数
        /// <summary>
        /// Both creators are stored as given. A null page ID creator is built later by
        /// PageIDCreator, but a null view ID creator is stored as null here; only the ViewIDCreator
        /// setter replaces null.
        /// </summary>
        public Work(ICreator<string> _viewIDCreator, ICreator<int> _pageIDCreator)
        {
            this.viewIDCreator = _viewIDCreator;
            this.pageIDCreator = _pageIDCreator;
        }
        #endregion
        #region 插件方式的数据维护

        /// <summary>
        /// Lets each page hook up its own view events. Load calls this before the work subscribes
        /// to the pages.
        /// </summary>
        public void SubscribeViewEventInPage()
        {
            foreach (Page page in pages)
            {
                page.SubscribeAllViewsEvents();
            }
        }
        public void SubscribePageEvent()
        {
            foreach (Page page in pages)
            {
                this.SubscribePageEvent(page);
            }
        }

        /// <summary>
        /// Local tag change: stores the tag and raises TagChanged with true. OnTagChanged does the
        /// same with false and also forwards the call to the callback.
        /// </summary>
        public void SetTag(int tagType, string tag)
        {
            tagManager.Add(tagType, tag);
            if (tagChanged != null)
            {
                tagChanged.Invoke(this, tagType, tag, true);
            }
        }

        public string GetTag(int tagType)
        {
            return tagManager.Get(tagType);
        }

        //<param name="springEvent">后台消息还是主动消息</param>
        public Page NewPage(bool springEvent = true)

        {
            // The 0 passed here is not kept, because AddPage overwrites the PageID with MaxPageID
            // + 1.
            Page page = new Page(0, this.ViewIDCreator);

            page.BackImageLocation = backImageLocationInPage;

            AddPage(page, springEvent);

            return page;
        }
        /// <summary>
        /// Gives the page the next ID above the current maximum. With pages 1, 2 and 5 the new page
        /// gets 6, even though 3 and 4 are free. The ID is set before pageDict.Add so the key
        /// matches, and the page also receives the shared view ID creator and boundary and is
        /// subscribed before it is appended.
        /// </summary>
        private void AddPage(Page page, bool springEvent = true)
        {
            page.PageID = this.MaxPageID + 1;

            page.ViewIDCreator = viewIDCreator;

            page.Boundary = boundary;
            this.SubscribePageEvent(page);
            pages.Add(page);
            pageDict.Add(page.PageID, page);
            // With springEvent false the page is added without any event. When the event is
            // raised, PageAdded carries true to mark a local addition.
            if (springEvent && this.pageAdded != null)
            {
                this.pageAdded.Invoke(page, true);  //springEvent
            }
        }

        /// <summary>
        /// Hooks each page event listed here to a handler below that re-raises it on this work with
        /// the same arguments. Calling this twice for one page attaches the handlers twice, so each
        /// event would then be relayed twice.
        /// </summary>
        private void SubscribePageEvent(Page page)
        {
            page.TextFontChanged += new CbGeneric<int, string, TextFont>(page_TextFontChanged);
            page.PictureViewSetAsBackImage += new CbViewID(page_PictureViewSetAsBackImage);
            page.ViewChanged += new CbGeneric<int>(page_ViewChanged);
            page.PageCleared += new CbGeneric<int>(page_PageCleared);
            page.ViewRotated += new CbViewRotated(page_ViewRotated);
            page.ViewsMoved += new CbViewsMoved(page_ViewsMoved);
            page.ViewRemoved += new CbViewID(page_ViewRemoved);
            page.ViewTopStep += new CbViewID(page_ViewTopStep);
            page.ViewResized += new CbViewResized(page_ViewResized);
            page.ViewAdded += new CbView(page_ViewAdded);
            page.ContentChanged += new CbGeneric<int, string, string>(page_ContentChanged);
            page.LineWidthChanged += new CbGeneric<int, string, float>(page_LineWidthChanged);
            page.LineColorChanged += new CbGeneric<int, string, Color>(page_LineColorChanged);
            page.FilledColorChanged += new CbGeneric<int, string, Color>(page_FilledColorChanged);
            page.ViewBotMost += new CbViewID(page_ViewBotMost);
            page.ViewBotStep += new CbViewID(page_ViewBotStep);
            page.ViewTopMost += new CbViewID(page_ViewTopMost);
            page.ViewClicked += new CbView(page_ViewClicked);
            page.LineDashChanged += new CbGeneric<int, string, bool>(page_LineDashChanged);
        }

        /// <summary>
        /// The handlers from here down to page_ViewTopMost only relay. Each passes the page's
        /// arguments unchanged to the same-named delegate on this work, and does nothing when that
        /// delegate has no subscribers.
        /// </summary>
        private void page_PageCleared(int pageID)
        {
            this.pageCleared?.Invoke(pageID);
        }

        private void page_ViewChanged(int pageID)
        {
            this.viewChanged?.Invoke(pageID);
        }

        private void page_LineWidthChanged(int pageID, string viewID, float arg3)
        {
            lineWidthChanged?.Invoke(pageID, viewID, arg3);
        }
        private void page_LineDashChanged(int pageID, string viewID, bool arg3)
        {
            if (lineDashChanged != null)
            {
                lineDashChanged(pageID, viewID, arg3);
            }
        }
        private void page_LineColorChanged(int pageID, string viewID, Color color)
        {
            if (lineColorChanged != null)
            {
                lineColorChanged(pageID, viewID, color);
            }
        }
        private void page_FilledColorChanged(int pageID, string viewID, Color color)
        {
            if (filledColorChanged != null)
            {
                filledColorChanged(pageID, viewID, color);
            }
        }

        void page_TextFontChanged(int pageID, string viewID, TextFont t2)
        {
            if (textFontChanged != null)
            {
                textFontChanged(pageID, viewID, t2);
            }
        }

        void page_ContentChanged(int pageID, string viewID, string t2)
        {
            if (contentChanged != null)
            {
                contentChanged(pageID, viewID, t2);
            }
        }

        private void page_ViewTopStep(int pageID, string viewID)
        {
            if (viewTopStep != null)
            {
                viewTopStep(pageID, viewID);
            }
        }

        private void page_ViewRotated(int pageID, string viewID, RotateAngle angle)
        {
            if (viewRotated != null)
            {
                viewRotated(pageID, viewID, angle);
            }
        }

        private void page_PictureViewSetAsBackImage(int pageID, string viewID)
        {
            if (pictureViewSetAsBackImage != null)
            {
                pictureViewSetAsBackImage(pageID, viewID);
            }
        }

        private void page_ViewRemoved(int pageID, string viewID)
        {
            if (viewRemoved != null)
            {
                viewRemoved(pageID, viewID);
            }
        }

        private void page_ViewsMoved(int pageID, List<String> viewIDs, int deltX, int deltY)
        {
            if (viewsMoved != null)
            {
                viewsMoved(pageID, viewIDs, deltX, deltY);
            }
        }

        void page_ViewAdded(int pageID, IView v)
        {
            if (viewAdded != null)
            {
                viewAdded(pageID, v);
            }
        }

        private void page_ViewResized(int pageID, IResizeAction action, System.Drawing.Point endPt)
        {
            if (viewResized != null)
            {
                viewResized(pageID, action, endPt);
            }
        }


        void page_ViewBotStep(int pageID, string viewID)
        {
            if (viewBotStep != null)
            {
                viewBotStep(pageID, viewID);
            }
        }

        void page_ViewBotMost(int pageID, string viewID)
        {
            if (viewBotMost != null)
            {
                viewBotMost(pageID, viewID);
            }
        }

        void page_ViewTopMost(int pageID, string viewID)
        {
            if (viewTopMost != null)
            {
                viewTopMost(pageID, viewID);
            }
        }

        /// <summary>
        /// Relays the click through the ViewClicked event declared in this class.
        /// </summary>
        void page_ViewClicked(int pageID, IView view)
        {
            if (this.viewClicked != null)
            {
                this.viewClicked(pageID, view);
            }
        }

        //保留页码
        public void RemovePage(int pageID)
        {
            // Unknown IDs are ignored, and the last remaining page is never removed, so a work
            // that has pages always keeps at least one through this method.
            if (!this.pageDict.ContainsKey(pageID))
            {
                return;
            }
            if (pages.Count == 1)
            {
                return;
            }
            Page page = this.pageDict[pageID];

            // The list position is needed because currentPageIndex refers to positions, not to
            // IDs.
            int index = this.pages.IndexOf(page);

            pages.RemoveAt(index);
            pageDict.Remove(pageID);

            // Example with five pages and current index 3. Removing index 1 moves current to 2.
            // Removing index 3 keeps 3, which now shows the following page, and still reports a
            // change. Removing index 4 while current is 4 leaves 4 past the new count of 4, so it
            // drops to 3.
            bool indexChanged = this.currentPageIndex == index;
            if (index < this.currentPageIndex)
            {
                this.currentPageIndex--;
                indexChanged = true;
            }
            bool b = currentPageIndex >= pages.Count;
            if (b)
            {
                this.currentPageIndex--;
                indexChanged = true;
            }

            // PageRemoved is raised before CurrentPageIndexChanged, and the new index is already
            // stored when either runs.
            if (this.pageRemoved != null)
            {
                this.pageRemoved.Invoke(pageID, true);
            }
            if (indexChanged && this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged.Invoke(currentPageIndex, true);
            }
        }

        /// <summary>
        /// Throws for any index outside 0 to PageCount - 1, which means any index at all when there
        /// are no pages. Selecting the current page again does nothing. Otherwise the old index is
        /// saved as PreCurrentPageIndex before switching, and the event is raised only when
        /// springEvent is set.
        /// </summary>
        public void SetCurrentPage(int index, bool springEvent = true)
        {
            if (index < 0 || index > pages.Count - 1)
            {
                throw new Exception("只能是非负数");
            }
            if (index == currentPageIndex)
            {
                return;
            }
            preCurrentPageIndex = this.currentPageIndex;
            this.currentPageIndex = index;
            if (springEvent)
            {
                if (this.currentPageIndexChanged != null)
                {
                    this.currentPageIndexChanged(this.currentPageIndex, true);
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing.
        /// </summary>
        public Page GetPage(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (index > pages.Count - 1)
            {
                return null;
            }
            return pages[index];
        }

        /// <summary>
        /// Stops at the last page. From -1 with at least one page it moves to index 0.
        /// preCurrentPageIndex is left unchanged.
        /// </summary>
        public void Next()
        {
            bool b = currentPageIndex < pages.Count - 1;
            if (!b)
            {
                return;
            }
            this.currentPageIndex++;

            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged.Invoke(currentPageIndex, true);
            }
        }

        /// <summary>
        /// Does nothing at index 0 or when no page is current.
        /// </summary>
        public void Prev()
        {
            bool b = currentPageIndex > 0;
            if (!b)
            {
                return;
            }
            this.currentPageIndex--;

            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged.Invoke(currentPageIndex, true);
            }
        }

        /// <summary>
        /// Empties the lookup, disposes each page, then empties the list and resets both indexes to
        /// -1, so CurrentPage returns null afterwards. The callback is not called, and with
        /// springEvent false no event is raised either.
        /// </summary>
        public void Clear(bool springEvent = true)
        {
            pageDict.Clear();
            foreach (Page p in pages)
            {
                p.Dispose();
            }
            pages.Clear();
            currentPageIndex = -1;
            preCurrentPageIndex = -1;

            if (springEvent)
            {
                if (this.workCleared != null)
                {
                    this.workCleared.Invoke();
                }
            }
        }

        //保存整个工作对象
        public void Save(string path)
        {
            // Writes the whole object with SerializeHelper. Fields marked NonSerialized are left
            // out, including the event delegates, the creators and NonSerializedTag.
            SerializeHelper.SaveToFile(this, path);
        }

        //工作读档
        public static Work Load(string path)
        {
            // The cast throws if the file holds another type. Subscriptions are not stored, so
            // they are rebuilt here: first each page wires up its views, then this work subscribes
            // to every page.
            Work worksetJsonStructx = (Work)SerializeHelper.ReadFromFile(path);

            worksetJsonStructx.SubscribeViewEventInPage();
            worksetJsonStructx.SubscribePageEvent();
            return worksetJsonStructx;
        }

        #endregion

        #region IWorkInputxCallback
        /// <summary>
        /// Clears the page with false passed to Clear, then reports it through ViewRemovedPassive
        /// with a null view ID and forwards the call. An unknown page ID skips the clear but still
        /// notifies and forwards.
        /// </summary>
        public void OnPageCleared(int pageID)
        {
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].Clear(false);
            }

            if (viewRemovedPassive != null)
            {
                viewRemovedPassive(pageID, null);
            }
            if (callBack != null)
            {
                callBack.OnPageCleared(pageID);
            }
        }

        /// <summary>
        /// Incoming tag change: stored like SetTag, but announced with false and then forwarded.
        /// </summary>
        public void OnTagChanged(int tagType, string tag)
        {
            tagManager.Add(tagType, tag);
            if (tagChanged != null)
            {
                tagChanged.Invoke(this, tagType, tag, false);
            }
            if (callBack != null)
            {
                callBack.OnTagChanged(tagType, tag);
            }
        }

        /// <summary>
        /// Adds the view to the target page, reports its ID as changed, and then forwards. view is
        /// read through view.ID even when the page is unknown, so it must not be null.
        /// </summary>
        public void OnViewAdded(int pageID, IView view)
        {
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].OnNewView(view);
            }

            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { view.ID });
            }

            if (callBack != null)
            {
                callBack.OnViewAdded(pageID, view);
            }
        }

        /// <summary>
        /// //没有锁定v1.3.1
        /// </summary>
        public void OnViewRemoved(int pageID, string viewID)
        {
            // Removes the view through the page if the page is known, then raises
            // ViewRemovedPassive with the view ID and forwards.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].OnRemoveView(viewID);
            }

            if (viewRemovedPassive != null)
            {
                viewRemovedPassive(pageID, viewID);
            }
            if (callBack != null)
            {
                callBack.OnViewRemoved(pageID, viewID);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnViewsMoved(int pageID, List<string> viewIDs, int deltX, int deltY)
        {
            // The same viewIDs list object is handed to the page, to the passive event and to the
            // callback.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].OnMoveViews(viewIDs, deltX, deltY);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, viewIDs);
            }
            if (callBack != null)
            {
                callBack.OnViewsMoved(pageID, viewIDs, deltX, deltY);
            }
        }


        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnViewRotated(int pageID, string viewID, RotateAngle angle)
        {
            // Applies the rotation through the page with false as the last argument, as the other
            // incoming handlers do, then reports the view as changed and forwards.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].RotateView(viewID, angle, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }

            if (callBack != null)
            {
                callBack.OnViewRotated(pageID, viewID, angle);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnPictureViewSetAsBackImage(int pageID, string viewID)
        {
            // Sets the picture view as the page background with false, then reports that view as
            // changed and forwards.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].SetPictureViewAsBackImage(viewID, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnPictureViewSetAsBackImage(pageID, viewID);
            }
        }


        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnViewResized(int pageID, IResizeAction action, System.Drawing.Point endPt)
        {
            // The resized view's ID comes back from ResizeView. If the page exists but that call
            // returns null, the method stops and nothing is raised or forwarded. If the page ID is
            // unknown, id stays null, and the passive event receives a list holding one null entry
            // before the call is forwarded.
            string id = null;
            if (pageDict.ContainsKey(pageID))
            {
                id = pageDict[pageID].ResizeView(action, endPt, false);
                if (id == null)
                {
                    return;
                }
            }

            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { id });
            }

            if (callBack != null)
            {
                callBack.OnViewResized(pageID, action, endPt);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnViewTopMost(int pageID, string viewID)
        {
            // Moves the view to the top of the page's order with false, then reports and forwards
            // the change. OnViewBotMost below does the same for the bottom.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].TopMost(viewID, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnViewTopMost(pageID, viewID);
            }
        }
        public void OnViewBotMost(int pageID, string viewID)
        {
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].BottomMost(viewID, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnViewBotMost(pageID, viewID);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnViewTopStep(int pageID, string viewID)
        {
            // Moves the view one step up with false. OnViewBotStep below moves it one step down in
            // the same way.
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].TopStep(viewID, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnViewTopStep(pageID, viewID);
            }
        }
        public void OnViewBotStep(int pageID, string viewID)
        {
            if (pageDict.ContainsKey(pageID))
            {
                pageDict[pageID].BottomStep(viewID, false);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnViewBotStep(pageID, viewID);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnLineWidthChanged(int pageID, string viewID, float lineWith)
        {
            // The width is set directly on the view returned by GetView. A missing page or view
            // skips the change, but the passive event and the callback still fire.
            if (pageDict.ContainsKey(pageID))
            {
                IView idViewMap = pageDict[pageID].GetView(viewID);
                if ((idViewMap != null))
                {

                    idViewMap.SetLineWidth(lineWith);

                }

            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnLineWidthChanged(pageID, viewID, lineWith);
            }
        }

        public void OnLineDashChanged(int pageID, string viewID, bool isDash)
        {
            // Same lookup as above, written as one expression: a missing page or view gives null.
            var v = pageDict.ContainsKey(pageID) ? pageDict[pageID].GetView(viewID) : null;
            if (v != null)
            {
                v.SetLineDash(isDash);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnLineDashChanged(pageID, viewID, isDash);
            }

        }

        public void OnLineColorChanged(int pageID, string viewID, Color color)
        {
            // Sets the line colour on the view found, if any, then always reports and forwards.
            IView idViewMap = pageDict.ContainsKey(pageID) ? pageDict[pageID].GetView(viewID) : null;
            if (idViewMap != null)
            {

                idViewMap.SetLineColor(color);

            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }

            if (callBack != null)
            {
                callBack.OnLineColorChanged(pageID, viewID, color);
            }
        }
        public void OnFilledColorChanged(int pageID, string viewID, Color color)
        {
            // Sets the fill colour on the view found, if any, then always reports and forwards.
            IView idViewMap = pageDict.ContainsKey(pageID) ? pageDict[pageID].GetView(viewID) : null;
            if (idViewMap != null)
            {
                idViewMap.SetFilledColor(color);

            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnFilledColorChanged(pageID, viewID, color);
            }
        }

        public void OnTextFontChanged(int pageID, string viewID, TextFont t2)
        {
            // Sets the text font on the view found, if any, then always reports and forwards.
            IView idViewMap = pageDict.ContainsKey(pageID) ? pageDict[pageID].GetView(viewID) : null;
            if (idViewMap != null)
            {

                idViewMap.SetTextFont(t2);

            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }

            if (callBack != null)
            {
                callBack.OnTextFontChanged(pageID, viewID, t2);
            }
        }

        public void OnContentChanged(int pageID, string viewID, string t2)
        {
            // Replaces the view's content text if the view is found, then always reports and
            // forwards.
            IView idViewMap = pageDict.ContainsKey(pageID) ? pageDict[pageID].GetView(viewID) : null;
            if (idViewMap != null)
            {
                idViewMap.SetContent(t2);
            }
            if (viewChangedPassive != null)
            {
                viewChangedPassive(pageID, new List<string>() { viewID });
            }
            if (callBack != null)
            {
                callBack.OnContentChanged(pageID, viewID, t2);
            }
        }
        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnPageRemoved(int pageID)
        {
            // Mirrors RemovePage, with events flagged false and a forward to the callback, but
            // without the one-page guard. With one page at current index 0, removing it leaves 0
            // at or past the new count of 0, so currentPageIndex becomes -1. An unknown ID returns
            // before anything is forwarded.
            if (!pageDict.Keys.Contains(pageID))
            {
                return;
            }
            Page page = pageDict[pageID];
            int index = pages.IndexOf(page);
            pages.RemoveAt(index);
            pageDict.Remove(pageID);
            bool indexChanged = this.currentPageIndex == index;
            if (index < this.currentPageIndex)
            {
                currentPageIndex--;
                indexChanged = true;
            }
            bool b = this.currentPageIndex >= pages.Count;
            if (b)
            {
                currentPageIndex--;
                indexChanged = true;
            }
            if (pageRemoved != null)
            {
                pageRemoved(pageID, false);
            }
            if (indexChanged && this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(currentPageIndex, false);
            }
            if (this.callBack != null)
            {
                callBack.OnPageRemoved(pageID);
            }
        }

        /// <summary>
        /// 没有锁定v1.3.1
        /// </summary>
        public void OnPageAdded(Page page)
        {
            // A page whose PageID is already present replaces the old entry at the same list
            // position, so the current index stays valid; otherwise the page is appended. The
            // incoming PageID is kept, unlike in AddPage, and the page is not given this work's
            // creator, boundary or back image location.
            int oldIndex = -1;
            if (pageDict.ContainsKey(page.PageID))
            {
                oldIndex = pages.IndexOf(pageDict[page.PageID]);
                pageDict.Remove(page.PageID);
            }
            if (oldIndex >= 0)
            {
                pages[oldIndex] = page;
            }
            else
            {
                pages.Add(page);
            }
            // Subscribed before it enters pageDict, so its events are relayed from then on.
            SubscribePageEvent(page);
            pageDict.Add(page.PageID, page);
            if (pageAdded != null)
            {
                pageAdded(page, false);
            }
            if (callBack != null)
            {
                callBack.OnPageAdded(page);
            }
        }
        /// <summary>
        /// Performs the same reset as Clear in a different order, but raises no WorkCleared event;
        /// only the callback is told.
        /// </summary>
        public void OnWorkCleared()
        {
            foreach (Page p in pages)
            {
                p.Dispose();
            }
            pages.Clear();
            currentPageIndex = -1;
            preCurrentPageIndex = -1;
            pageDict.Clear();

            if (callBack != null)
            {
                callBack.OnWorkCleared();
            }
        }

        /// <summary>
        /// Unlike SetCurrentPage, an out-of-range index is ignored instead of throwing. An index
        /// equal to the current one is ignored too, and in both cases the callback is not called.
        /// </summary>
        public void OnCurrentPageIndexChanged(int index)
        {
            bool b = index < 0 || index > pages.Count - 1 || index == currentPageIndex;
            if (b)
            {
                return;
            }
            preCurrentPageIndex = this.currentPageIndex;
            this.currentPageIndex = index;
            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(index, false);
            }
            if (callBack != null)
            {
                callBack.OnCurrentPageIndexChanged(index);
            }
        }
        #endregion
    }


}
