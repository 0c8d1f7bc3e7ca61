/*
 * Holds a work made of pages: an ordered page list, a dictionary from page ID to the same Page
 * objects, a tag map, the current and previous page indexes, and settings (boundary, background
 * image location, ID creators) that it copies into its pages. Local operations such as NewPage,
 * RemovePage, SetCurrentPage, Next, Prev, Clear and SetTag change this state and raise events with
 * true as the local flag. Events that a subscribed page raises are passed on unchanged through the
 * handlers hooked in SubscribeEventInPage. The On... methods apply input that arrives from
 * elsewhere to the matching page, raise the passive events or pass false as the local flag, then
 * forward the same call to WorkInputsCallback when it is set. Load deserializes a work, resets its
 * view ID creator and re-hooks view and page events, because delegate fields are not saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ESBasic;
using ESBasic.ObjectManagement;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Helpers;
using Annotations;
using Resources;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 创作内容的抽象，可包含若干页面（Page类型）。
    /// </summary>
    [Serializable]
    public class Work : PageEventBase,IWork,IWorkInputs
    {
        #region 成员变量
        /// <summary>
        /// The list order defines the page indexes that currentPageIndex refers to, and
        /// dicID_2_page holds the same Page objects keyed by PageID, so every add, remove or
        /// replace below updates both.
        /// </summary>
        private List<Page> pages = new List<Page>();
        /// <summary>
        /// Used by the On... methods to find a page by ID; Dictionary.Add throws on a repeated key,
        /// so two pages with the same PageID cannot both be registered.
        /// </summary>
        private IDictionary<int, Page> dicID_2_page = new Dictionary<int, Page>();
        private SafeDictionary<int, string> tagManager = new SafeDictionary<int, string>();
        /// <summary>
        /// Skipped when the work is saved, so a loaded work starts with this tag null.
        /// </summary>
        [NonSerialized]
        private Object nonSerializedTag = null;
        private string name = "";
        #endregion

        #region 公共属性
        /// <summary>
        /// 页面列表
        /// </summary>
        public List<Page> Pages
        {
            get { return this.pages; }
            set
            {
                // The list is stored as given and the dictionary is rebuilt from it; this setter
                // does not hook page events or change currentPageIndex, and SubscribePageEvent is
                // what hooks the pages' events.
                this.pages = value;

                //重建页面字典
                this.dicID_2_page.Clear();
                // A null list is accepted and leaves the dictionary empty.
                if (this.pages != null)
                {
                    foreach (Page page in this.pages)
                    {
                        // Add throws ArgumentException when two pages share a PageID; at that
                        // point pages already refers to the new list and the dictionary is only
                        // partly filled.
                        this.dicID_2_page.Add(page.PageID, page);
                    }
                }
            }
        }

        /// <summary>
        /// 用于存储与该创作内容相关的一些属性信息。
        /// </summary>
        public SafeDictionary<int, string> TagManager
        {
            get { return this.tagManager; }
            set { this.tagManager = value; }
        }

        /// <summary>
        /// 非序列化属性，用户可“随意”存储数据。
        /// </summary>
        [MemberTag]
        public object NonSerializedTag
        {
            get { return this.nonSerializedTag; }
            set { this.nonSerializedTag = value; }
        }

       /// <summary>获取最大页面ID。供PageIDCreator创建新的pageID使用。</summary>
        public int MaxPageID
        {
            get
            {
                // Starts at 0, so an empty work yields 0 and its first new page gets ID 1; for
                // pages with IDs 3, 7 and 5 the scan returns 7.
                int maxID = 0;
                foreach (Page page in this.pages)
                {
                    if (page.PageID > maxID)
                    {
                        maxID = page.PageID;
                    }
                }

                return maxID;
            }
        }
        /// <summary>工作对象的名称。</summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        #endregion

        #region 公共事件
        /// <summary>
        /// Delegate fields carry [NonSerialized], so subscribers are not saved and must attach
        /// again after Load.
        /// </summary>
        [NonSerialized]
        private CbGeneric<int, List<string>> viewChangedPassive = null;
        /// <summary>
        /// 被动输入导致视图变化时发生。
        /// </summary>
        public event CbGeneric<int, List<string>> ViewChangedPassive {
            add
            {
                // The explicit accessors keep the delegate in the marked field; Delegate.Combine
                // returns the other operand when one is null, so the first subscriber works while
                // the field is still null.
                this.viewChangedPassive = (CbGeneric<int, List<string>>)Delegate.Combine(this.viewChangedPassive, value);
            }
            remove
            {
                // When the last subscriber is removed, Delegate.Remove leaves null, and every
                // raise in this class checks for null before invoking.
                this.viewChangedPassive = (CbGeneric<int, List<string>>)Delegate.Remove(this.viewChangedPassive, value);
            }
        }

        [NonSerialized]
        private CbGeneric<int, string> viewRemovedPassive = null;
        /// <summary>
        /// 被动输入导致视图移除时发生。
        /// </summary>
        public event CbGeneric<int, string> ViewRemovedPassive {
            add
            {
                this.viewRemovedPassive = (CbGeneric<int, string>)Delegate.Combine(this.viewRemovedPassive, value);
            }
            remove
            {
                this.viewRemovedPassive = (CbGeneric<int, string>)Delegate.Remove(this.viewRemovedPassive, value);
            }
        }

        [NonSerialized]
        private CbGeneric<IWork, int, string, bool> tagChanged = null;
        /// <summary>
        /// TagManager中添加元素时发生。
        /// </summary>
        public event CbGeneric<IWork, int, string, bool> TagChanged {
            add
            {
                this.tagChanged = (CbGeneric<IWork, int, string, bool>)Delegate.Combine(this.tagChanged, value);
            }
            remove
            {
                this.tagChanged = (CbGeneric<IWork, int, string, bool>)Delegate.Remove(this.tagChanged, value);
            }
        }

        [NonSerialized]
        private CbGeneric<int, bool> currentPageIndexChanged = null;
        /// <summary>
        /// 当前页面下标变化时发生。参数表示新的下标；第二个参数为true表示由本地操作引发，false表示由被动输入引发。
        /// </summary>
        public event CbGeneric<int, bool> CurrentPageIndexChanged {
            add
            {
                this.currentPageIndexChanged = (CbGeneric<int, bool>)Delegate.Combine(this.currentPageIndexChanged, value);
            }
            remove
            {
                this.currentPageIndexChanged = (CbGeneric<int, bool>)Delegate.Remove(this.currentPageIndexChanged, value);
            }
        }

        [NonSerialized]
        private CbPage pageAdded = null;
        /// <summary>
        /// 添加页面时发生。参数为新页面；第二个参数表示该事件是否由操作本地Work而发生：true表示该事件来自本地Work对象，false表示来自被动输入。
        /// </summary>
        public event CbPage PageAdded {
            add
            {
                // += on a delegate field performs the same Delegate.Combine as the other
                // accessors.
                this.pageAdded += value;
            }
            remove
            {
                this.pageAdded -= value;
            }
        }

        [NonSerialized]
        private CbGeneric<int, bool> pageRemoved = null;
        /// <summary>
        /// 移除页面时发生。参数为ID；第二个参数表示该事件是否由操作本地Work而发生：true表示该事件来自本地Work对象，false表示来自被动输入。
        /// </summary>
        public event CbGeneric<int, bool> PageRemoved {
            add
            {
                this.pageRemoved = (CbGeneric<int, bool>)Delegate.Combine(this.pageRemoved, value);
            }
            remove
            {
                this.pageRemoved = (CbGeneric<int, bool>)Delegate.Remove(this.pageRemoved, value);
            }
        }

        [NonSerialized]
        private CbGeneric workCleared = null;
        /// <summary>
        /// Work被清空时发生。
        /// </summary>
        public event CbGeneric WorkCleared {
            add
            {
                this.workCleared = (CbGeneric)Delegate.Combine(this.workCleared, value);
            }
            remove
            {
                this.workCleared = (CbGeneric)Delegate.Remove(this.workCleared, value);
            }
        }

        [NonSerialized]
        private CbView viewClicked = null;
        /// <summary>
        /// 页面中的视图被点击时发生。
        /// </summary>
        public event CbView ViewClicked {
            add
            {
                this.viewClicked += value;
            }
            remove
            {
                this.viewClicked -= value;
            }
        }
        #endregion

        #region 公共只读属性
        /// <summary>页面数量。</summary>
        public int PageCount
        {
            get { return this.pages.Count; }
        }

        /// <summary>当前页面。</summary>
        public Page CurrentPage
        {
            get
            {
                // -1 means no page is selected, which is the case for a new or cleared work.
                if (this.currentPageIndex < 0)
                {
                    return null;
                }

                // Any other index is used directly, so a value past the end set through
                // CurrentPageIndex makes this getter throw ArgumentOutOfRangeException.
                return this.pages[currentPageIndex];
            }
        }

        /// <summary>
        /// Stays -1 after NewPage, because adding a page does not select it; SetCurrentPage, Next
        /// or OnCurrentPageIndexChanged move it.
        /// </summary>
        private int currentPageIndex = -1;

        /// <summary>当前页面在pages中的下标。</summary>
        public int CurrentPageIndex
        {
            get { return this.currentPageIndex; }
            // Unlike SetCurrentPage, this setter does no range check, leaves preCurrentPageIndex
            // unchanged and raises no event.
            set { this.currentPageIndex = value; }
        }

        private bool landscape = true;
        /// <summary>横向为true，竖向为false。</summary>
        public bool Landscape
        {
            get { return this.landscape; }
            set
            {
                // Only the stored flag changes; no page is told about the new orientation here.
                if (this.landscape != value)
                {
                    this.landscape = value;
                }
            }
        }

        [NonSerialized]
        private ICreator<string> viewIDCreator = new ViewIDCreator();
        /// <summary>用于创建ViewID的对象。</summary>
        [MemberTag]
        public ICreator<string> ViewIDCreator
        {
            get { return this.viewIDCreator; }
            set
            {
                //null则采用默认生成的
                this.viewIDCreator = value ?? new ViewIDCreator();

                //赋给Page
                foreach (Page page in this.pages)
                {
                    page.ViewIDCreator = this.viewIDCreator;
                }
            }
        }

        [NonSerialized]
        private ICreator<int> pageIDCreator = null;
        /// <summary>用于创建页面ID的对象，由用户给出。</summary>
        [MemberTag]
        public ICreator<int> PageIDCreator
        {
            get
            {
                // Created lazily on first read and seeded with MaxPageID at that moment, e.g.
                // DefaultCreator(5) for pages with IDs 1, 2 and 5; after Load the field is null
                // again, so the seed comes from the loaded pages. AddNewPage assigns MaxPageID + 1
                // itself and does not read this creator.
                if (this.pageIDCreator == null)
                {
                    this.pageIDCreator = new DefaultCreator(this.MaxPageID);
                }
                return this.pageIDCreator;
            }
            set { this.pageIDCreator = value; 
            }
        }

        /// <summary>
        /// Updated only by SetCurrentPage and OnCurrentPageIndexChanged and reset to -1 by Clear
        /// and OnWorkCleared; Next, Prev and page removal leave it as it was.
        /// </summary>
        private int preCurrentPageIndex = -1;
        /// <summary>前一个CurrentPage的下标。用于记录当前页面的变化过程。</summary>
        public int PreCurrentPageIndex
        {
            get { return this.preCurrentPageIndex; }
        }

        /// <summary>
        /// Nullable; the summary documents null as an unbounded area.
        /// </summary>
        private Rectangle? boundary = new Rectangle(0, 0, 1160, 820);
        /// <summary>可视区域的边界。无界则输出null。</summary>
        public Rectangle? Boundary
        {
            get { return this.boundary; }
            set
            {
                //将Boundary通知给Page
                this.boundary = value;
                // The setter updates pages that already exist, and AddNewPage copies the value
                // into each new local page; a page arriving through OnPageAdded keeps its own
                // Boundary.
                foreach (Page page in this.pages)
                {
                    page.Boundary = value;
                }
            }
        }

        private IWorkInputs passiveInputs;
        /// <summary>被动输入转发的回调对象。</summary>
        [MemberTag]
        public IWorkInputs WorkInputsCallback
        {
            get { return this.passiveInputs; }
            set { this.passiveInputs = value; }
        }

        private Point backImageLocationInPage = new Point(0, 0);
        /// <summary>页面中背景图片的位置，设置时同步到所有页面。</summary>
        public Point BackImageLocationInPage
        {
            get { return this.backImageLocationInPage; }
            set
            {
                // Existing pages get the new location; NewPage copies it into pages it creates,
                // while pages arriving through OnPageAdded keep their own.
                this.backImageLocationInPage = value;
                foreach (Page page in this.pages)
                {
                    page.BackImageLocation = this.backImageLocationInPage;
                }
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Keeps the field defaults: a new ViewIDCreator and no page ID creator.
        /// </summary>
        public Work()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_viewIDCreator">用于创建ViewID的对象</param>
        /// <param name="_pageIDCreator">用于创建页面ID的对象</param>
        public Work(ICreator<string> _viewIDCreator, ICreator<int> _pageIDCreator)
        {
            // The arguments are stored as given: a null view creator is not replaced as the
            // property setter would replace it, and a null page creator is built lazily on first
            // read of PageIDCreator.
            this.viewIDCreator = _viewIDCreator;
            this.pageIDCreator = _pageIDCreator;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 反序列化之后需要调用该方法，向其中的View挂接事件。
        /// </summary>
        public void SubscribeViewEventInPage()
        {
            // Load calls this before SubscribePageEvent, so each page's views are hooked before
            // the work hooks the page itself.
            foreach (Page page in this.pages)
            {
                page.SubscribeAllViewsEvents();
            }
        }

        /// <summary>
        /// 反序列化之后需要调用该方法，向其中的Page挂接事件。
        /// </summary>
        public void SubscribePageEvent()
        {
            foreach (Page page in this.pages)
            {
                // Each call adds the handlers again, so calling it twice on the same pages passes
                // every page event on twice; call it once per loaded work.
                this.SubscribeEventInPage(page);
            }
        }

        /// <summary>
        /// 设置Tag
        /// </summary>
        /// <param name="tagType">tag类型</param>
        /// <param name="tag">tag字符串</param>
        public void SetTag(int tagType, string tag)
        {
            // Raises TagChanged with true as the local flag; OnTagChanged performs the same store
            // but passes false.
            this.tagManager.Add(tagType, tag);
            if (this.tagChanged != null)
            {
                this.tagChanged(this, tagType, tag, true);
            }
        }

        /// <summary>
        /// 获取Tag
        /// </summary>
        /// <param name="tagType">tag类型</param>
        public string GetTag(int tagType)
        {
            return this.tagManager.Get(tagType);
        }

        /// <summary>
        /// 添加新的页面，被添加到pages的尾部
        /// </summary>
        /// <param name="springEvent">触发页面添加事件</param>
        public Page NewPage(bool springEvent = true)
        {
            // The ID 0 given here is replaced by AddNewPage, which also sets the view creator and
            // boundary.
            Page newP = new Page(0, this.ViewIDCreator);
            newP.BackImageLocation = this.backImageLocationInPage;
            // The page is appended without being selected, so callers use SetCurrentPage to show
            // it.
            this.AddNewPage(newP, springEvent);
            return newP;
        }

        private void AddNewPage(Page p, bool springEvent = true)
        {
            // The new ID is one above the highest in use: with IDs 1, 2 and 4 the page gets 5, and
            // if page 5 is later removed the next page gets 5 again.
            p.PageID = this.MaxPageID + 1;
            p.ViewIDCreator = this.viewIDCreator;
            p.Boundary = this.boundary;

            //挂钓监听事件
            this.SubscribeEventInPage(p);

            this.pages.Add(p);
            // MaxPageID + 1 is above every key already present, so this Add cannot hit a
            // duplicate.
            this.dicID_2_page.Add(p.PageID, p);

            // springEvent false only suppresses PageAdded; the page is still hooked and listed.
            if (springEvent && this.pageAdded != null)
            {
                this.pageAdded(p, true);
            }
        }

        /// <summary>
        /// Hooks nineteen page events to handlers that pass each one on to the work's matching
        /// event, so a subscriber to the work hears every hooked page.
        /// </summary>
        private void SubscribeEventInPage(Page p)
        {
            p.ViewChanged += this.ViewChangedInPage;
            p.PictureViewSetAsBackImage += this.PictureViewSetAsBackImageInPage;
            p.FilledColorChanged += this.FilledColorChangedInPage;
            p.ViewResized += this.ViewResizedInPage;
            p.ViewBotStep += this.ViewBotStepInPage;
            p.TextFontChanged += this.TextFontChangedInPage;
            p.ViewAdded += this.ViewAddedInPage;
            p.ViewTopMost += this.ViewTopMostInPage;
            p.ViewsMoved += this.ViewsMovedInPage;
            p.LineColorChanged += this.LineColorChangedInPage;
            p.ContentChanged += this.ContentChangedInPage;
            p.ViewTopStep += this.ViewTopStepInPage;
            p.ViewRotated += this.ViewRotatedInPage;
            p.PageCleared += this.PageClearedInPage;
            p.ViewClicked += this.ViewClickedInPage;
            p.ViewBotMost += this.ViewBotMostInPage;
            p.ViewRemoved += this.ViewRemovedInPage;
            p.LineDashChanged += this.LineDashChangedInPage;
            p.LineWidthChanged += this.LineWidthChangedInPage;
        }

        

        /// <summary>
        /// Each handler below passes its arguments on unchanged, and only when the work-level event
        /// has a subscriber.
        /// </summary>
        private void PageClearedInPage(int pageID)
        {
            if (this.pageCleared != null)
            { 
                this.pageCleared(pageID); 
            }
        }

        private void ViewChangedInPage(int pageID)
        {
            if (this.viewChanged != null)
            {
                this.viewChanged(pageID);
            }
        }

        private void LineWidthChangedInPage(int arg1, string arg2, float arg3)
        {
            if (this.lineWidthChanged != null) 
            {
                this.lineWidthChanged(arg1, arg2, arg3);
            }
        }

        private void LineDashChangedInPage(int arg1, string arg2, bool arg3)
        {
            if (this.lineDashChanged != null)
            {
                this.lineDashChanged(arg1, arg2, arg3);
            }
        }

        private void LineColorChangedInPage(int arg1, string arg2, Color arg3)
        {
            if (this.lineColorChanged != null)
            {
                this.lineColorChanged(arg1, arg2, arg3);
            }
        }

        private void FilledColorChangedInPage(int arg1, string arg2, Color arg3)
        {
            if (this.filledColorChanged != null)
            {
                this.filledColorChanged(arg1, arg2, arg3);
            }
        }

        private void TextFontChangedInPage(int arg1, string arg2, TextFont arg3)
        {
            if (this.textFontChanged != null)
            {
                this.textFontChanged(arg1, arg2, arg3);
            }
        }

        private void ContentChangedInPage(int arg1, string arg2, string arg3)
        {
            if (this.contentChanged != null)
            {
                this.contentChanged(arg1, arg2, arg3);
            }
        }

        private void ViewTopStepInPage(int arg1, string arg2)
        {
            if (this.viewTopStep != null) 
            {
                this.viewTopStep(arg1, arg2);
            }
        }

        private void ViewRotatedInPage(int arg1, string arg2, RotateAngle arg3)
        {
            if (this.viewRotated != null)
            { 
                this.viewRotated(arg1, arg2, arg3); 
            }
        }

        private void PictureViewSetAsBackImageInPage(int arg1, string arg2)
        {
            if (this.pictureViewSetAsBackImage != null)
            {
                this.pictureViewSetAsBackImage(arg1, arg2);
            }
        }

        private void ViewTopMostInPage(int arg1, string arg2)
        {
            if (this.viewTopMost != null) 
            {
                this.viewTopMost(arg1, arg2);
            }
        }

        private void ViewRemovedInPage(int arg1, string arg2)
        {
            if (this.viewRemoved != null)
            { 
                this.viewRemoved(arg1, arg2); 
            }
        }

        private void ViewsMovedInPage(int arg1, List<string> arg2, int arg3, int arg4)
        {
            if (this.viewsMoved != null) 
            {
                this.viewsMoved(arg1, arg2, arg3, arg4);
            }
        }

        private void ViewAddedInPage(int arg1, IView arg2)
        {
            if (this.viewAdded != null)
            { 
                this.viewAdded(arg1, arg2); 
            }
        }
        
        private void ViewResizedInPage(int arg1, IResizeAction arg2, Point arg3)
        {
            if (this.viewResized != null)
            {
                this.viewResized(arg1, arg2, arg3);
            }
        }

        private void ViewBotStepInPage(int arg1, string arg2)
        {
            if (this.viewBotStep != null)
            {
                this.viewBotStep(arg1, arg2);
            }
        }

        private void ViewBotMostInPage(int arg1, string arg2)
        {
            if (this.viewBotMost != null) 
            {
                this.viewBotMost(arg1, arg2);
            }
        }

        /// <summary>
        /// Passes clicks on to this class's own viewClicked field, which ViewClicked manages.
        /// </summary>
        private void ViewClickedInPage(int pageID, IView view)
        { 
            if (this.viewClicked != null) 
            {
                this.viewClicked(pageID, view);
            }
        }

        /// <summary>
        /// 移除指定pageID下的Page
        /// </summary>
        public void RemovePage(int pageID)
        {
            // An unknown ID returns without doing anything or raising any event.
            if (!this.dicID_2_page.ContainsKey(pageID))
            {
                return;
            }

            // A work with one page keeps it, so local removal always leaves at least one page;
            // OnPageRemoved has no such check.
            if (this.pages.Count == 1)
            {
                return;
            }

            Page p = this.dicID_2_page[pageID];
            int index = this.pages.IndexOf(p);
            this.pages.RemoveAt(index);
            this.dicID_2_page.Remove(pageID);

            // The index is kept on the same page where possible. For pages [A,B,C] with current 2,
            // removing index 0 gives current 1. Removing current index 1 keeps 1, which now shows
            // C. Removing index 2 while current is 2 gives 2 ≥ 2, so it drops to 1. With current
            // -1, nothing changes.
            bool needSetCurrentPageIndex = this.currentPageIndex == index;
            if (index < this.currentPageIndex)
            {
                this.currentPageIndex--;
                needSetCurrentPageIndex = true;
            }
            if (this.currentPageIndex >= this.pages.Count)
            {
                this.currentPageIndex--;
                needSetCurrentPageIndex = true;
            }

            // PageRemoved fires before CurrentPageIndexChanged, so listeners see the removal
            // first; the removed page is not disposed here, whereas Clear disposes every page.
            if (this.pageRemoved != null)
            {
                this.pageRemoved(pageID, true);
            }

            if (needSetCurrentPageIndex && this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, true);
            }
        }

        /// <summary>
        /// 根据下标来切换CurrentPage
        /// </summary>
        /// <param name="index">页面下标</param>
        /// <param name="springEvent">触发页面切换事件</param>
        public void SetCurrentPage(int index, bool springEvent = true)
        {
            // An out-of-range index, including any index on an empty work, throws an exception
            // whose message comes from the resource decoder.
            if (index < 0 || index > this.pages.Count - 1)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(20448));
            }

            // Selecting the page that is already current changes nothing, not even
            // preCurrentPageIndex, and raises no event.
            if (this.currentPageIndex == index)
            {
                return;
            }

            this.preCurrentPageIndex = this.currentPageIndex;
            this.currentPageIndex = index;

            if (springEvent && this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, true);
            }
        }
        
        /// <summary>
        /// 获取指定下标处的页面
        /// </summary>
        /// <param name="index">下标</param>
        public Page GetPage(int index)
        {
            // Returns null for an out-of-range index instead of throwing, unlike SetCurrentPage.
            if (index < 0 || index > this.pages.Count - 1)
            {
                return null;
            }

            return this.pages[index];
        }

        /// <summary>
        /// 下一个页面
        /// </summary>
        public void Next()
        {
            // This is a no-op on the last page and on an empty work (-1 ≥ -1); with current -1 and
            // three pages, -1 ≥ 2 is false, so the index moves to 0.
            if (this.currentPageIndex >= this.pages.Count - 1)
            {
                return;
            }

            this.currentPageIndex++;
            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, true);
            }
        }

        /// <summary>
        /// 前一个页面
        /// </summary>
        public void Prev()
        {
            // Both -1 and 0 stop here, so Prev never selects from an unselected state.
            if (this.currentPageIndex <= 0)
            {
                return;
            }

            this.currentPageIndex--;
            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, true);
            }
        }

        /// <summary>
        /// 清除所有页面
        /// </summary>
        public void Clear(bool springEvent = true)
        {
            // Pages are disposed before the list is emptied; springEvent false clears everything
            // but skips WorkCleared.
            foreach (Page page in this.pages)
            {
                page.Dispose();
            }
            this.pages.Clear();
            this.dicID_2_page.Clear();
            this.currentPageIndex = -1;
            this.preCurrentPageIndex = -1;

            if (springEvent && this.workCleared != null)
            {
                this.workCleared();
            }
        }

        /// <summary>
        /// 保存到文件
        /// </summary>
        public void Save(string path)
        {
            // Fields marked NonSerialized (events, the free tag and both ID creators) are left out
            // of the saved object graph.
            SerializeHelper.SaveToFile(this, path);
        }

        /// <summary>
        /// 从文件加载
        /// </summary>
        public static Work Load(string path)
        {
            // The cast throws InvalidCastException if the file holds another type. The following
            // steps run in order: the creator reset, then view hooks, then page hooks.
            Work work = (Work)SerializeHelper.ReadFromFile(path);
            work.ViewIDCreator = null;
            work.SubscribeViewEventInPage();
            work.SubscribePageEvent();
            return work;
        }

        #endregion

        #region PageEvent

        public void OnPageCleared(int pageID)
        {
            // Like every On... method below: apply the change to the page if its ID is known,
            // raise the passive event even when it is not, then forward to WorkInputsCallback.
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].Clear(false);
            }

            if (this.viewRemovedPassive != null)
            {
                // null as the view ID is how a whole-page clear reaches ViewRemovedPassive
                // subscribers, so handlers must accept a null view ID.
                this.viewRemovedPassive(pageID, null);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnPageCleared(pageID);
            }
        }

        public void OnTagChanged(int tagType, string tag)
        {
            // Stores the tag as SetTag does but reports false as the local flag, then forwards the
            // change.
            this.tagManager.Add(tagType, tag);
            if (this.tagChanged != null)
            {
                this.tagChanged(this, tagType, tag, false);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnTagChanged(tagType, tag);
            }
        }

        public void OnViewAdded(int pageID, IView view)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].OnNewView(view);
            }

            if (this.viewChangedPassive != null)
            {
                // The view's ID is read even when the page is unknown, so a null view throws
                // NullReferenceException here.
                this.viewChangedPassive(pageID, new List<string> { view.ID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewAdded(pageID, view);
            }
        }
        
        public void OnViewRemoved(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].OnRemoveView(viewID);
            }

            if (this.viewRemovedPassive != null)
            {
                this.viewRemovedPassive(pageID, viewID);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewRemoved(pageID, viewID);
            }
        }

        public void OnViewsMoved(int pageID, List<string> viewIDs, int deltX, int deltY)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                // The same viewIDs list instance goes to the page, the passive event and the
                // callback.
                this.dicID_2_page[pageID].OnMoveViews(viewIDs, deltX, deltY);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, viewIDs);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewsMoved(pageID, viewIDs, deltX, deltY);
            }
        }

        public void OnViewRotated(int pageID, string viewID, RotateAngle angle)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                // Each page call in these methods passes false, matching the false local flag used
                // for input that arrives from elsewhere.
                this.dicID_2_page[pageID].RotateView(viewID, angle, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewRotated(pageID, viewID, angle);
            }
        }

        public void OnPictureViewSetAsBackImage(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].SetPictureViewAsBackImage(viewID, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnPictureViewSetAsBackImage(pageID, viewID);
            }
        }

        public void OnViewResized(int pageID, IResizeAction action, Point endPt)
        {
            // The string ResizeView returns is reported as the changed view's ID. If the page is
            // known and it returns null, the method stops before any event or forwarding. If the
            // page is unknown, text stays null and the event gets a list holding null.
            string text = null;
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                text = this.dicID_2_page[pageID].ResizeView(action, endPt, false);
                if (text == null)
                {
                    return;
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { text });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewResized(pageID, action, endPt);
            }
        }

        public void OnViewTopMost(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].TopMost(viewID, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewTopMost(pageID, viewID);
            }
        }

        public void OnViewBotMost(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].BottomMost(viewID, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewBotMost(pageID, viewID);
            }
        }

        public void OnViewTopStep(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].TopStep(viewID, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewTopStep(pageID, viewID);
            }
        }

        public void OnViewBotStep(int pageID, string viewID)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                this.dicID_2_page[pageID].BottomStep(viewID, false);
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnViewBotStep(pageID, viewID);
            }
        }

        public void OnLineWidthChanged(int pageID, string viewID, float lineWith)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                // A missing view skips only the change itself; the passive event and the
                // forwarding still happen.
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetLineWidth(lineWith);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnLineWidthChanged(pageID, viewID, lineWith);
            }
        }

        public void OnLineDashChanged(int pageID, string viewID, bool isDash)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetLineDash(isDash);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnLineDashChanged(pageID, viewID, isDash);
            }
        }

        public void OnLineColorChanged(int pageID, string viewID, Color color)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetLineColor(color);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnLineColorChanged(pageID, viewID, color);
            }
        }

        public void OnFilledColorChanged(int pageID, string viewID, Color color)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetFilledColor(color);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnFilledColorChanged(pageID, viewID, color);
            }
        }

        public void OnTextFontChanged(int pageID, string viewID, TextFont t2)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetTextFont(t2);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnTextFontChanged(pageID, viewID, t2);
            }
        }

        public void OnContentChanged(int pageID, string viewID, string t2)
        {
            if (this.dicID_2_page.ContainsKey(pageID))
            {
                IView view = this.dicID_2_page[pageID].GetView(viewID);
                if (view != null)
                {
                    view.SetContent(t2);
                }
            }

            if (this.viewChangedPassive != null)
            {
                this.viewChangedPassive(pageID, new List<string> { viewID });
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnContentChanged(pageID, viewID, t2);
            }
        }

        public void OnPageRemoved(int pageID)
        {
            // Unlike RemovePage, this can remove the last page: for [A] with current 0, the index
            // becomes 0 ≥ 0 and drops to -1, and CurrentPageIndexChanged reports -1 with false.
            if (!this.dicID_2_page.ContainsKey(pageID))
            {
                return;
            }

            Page p = this.dicID_2_page[pageID];
            int index = this.pages.IndexOf(p);
            this.pages.RemoveAt(index);
            this.dicID_2_page.Remove(pageID);

            bool needSetCurrentPageIndex = this.currentPageIndex == index;
            if (index < this.currentPageIndex)
            {
                this.currentPageIndex--;
                needSetCurrentPageIndex = true;
            }
            if (this.currentPageIndex >= this.pages.Count)
            {
                this.currentPageIndex--;
                needSetCurrentPageIndex = true;
            }

            if (this.pageRemoved != null)
            {
                this.pageRemoved(pageID, false);
            }

            // Order matters to listeners: the removal event, then the index change, then the
            // callback, all with false as the local flag.
            if (needSetCurrentPageIndex && this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, false);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnPageRemoved(pageID);
            }
        }

        public void OnPageAdded(Page page)
        {
            // Hooked before storing; when the ID already exists, the old Page object is neither
            // unhooked nor disposed here.
            this.SubscribeEventInPage(page);

            if (this.dicID_2_page.ContainsKey(page.PageID))
            {
                // The incoming page takes the old one's list position, so indexes and
                // currentPageIndex still match: replacing ID 4 at index 1 keeps index 1, and
                // CurrentPage then returns the new object.
                this.pages[this.pages.IndexOf(this.dicID_2_page[page.PageID])] = page;
                this.dicID_2_page.Remove(page.PageID);
            }
            else
            {
                this.pages.Add(page);
            }
            // The old key was removed just above, so this Add cannot hit a duplicate whether the
            // page was replaced or appended.
            this.dicID_2_page.Add(page.PageID, page);

            if (this.pageAdded != null)
            {
                // PageAdded fires with false for both a replaced page and an appended page.
                this.pageAdded(page, false);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnPageAdded(page);
            }
        }

        /// <summary>
        /// Clears and disposes every page as Clear does, but raises no WorkCleared event before
        /// forwarding.
        /// </summary>
        public void OnWorkCleared()
        {
            foreach (Page page in this.pages)
            {
                page.Dispose();
            }
            this.pages.Clear();
            this.dicID_2_page.Clear();
            this.currentPageIndex = -1;
            this.preCurrentPageIndex = -1;

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnWorkCleared();
            }
        }

        public void OnCurrentPageIndexChanged(int index)
        {
            // Out-of-range or unchanged indexes are ignored silently, where SetCurrentPage would
            // throw, and an ignored call is not forwarded to WorkInputsCallback either.
            if (index < 0 || index > this.pages.Count - 1 || index == this.currentPageIndex)
            {
                return;
            }

            this.preCurrentPageIndex = this.currentPageIndex;
            this.currentPageIndex = index;

            if (this.currentPageIndexChanged != null)
            {
                this.currentPageIndexChanged(this.currentPageIndex, false);
            }

            if (this.passiveInputs != null)
            {
                this.passiveInputs.OnCurrentPageIndexChanged(index);
            }
        }

        #endregion
    }
}
