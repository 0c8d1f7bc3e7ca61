/*
 * A CPF control that shows a courseware page navigator with a status strip laid over it. It links
 * a CoursewareController to the current whiteboard Work and to a toolbar's context menu, which
 * lists courseware to open, delete or use as an underlay. InitializeComponent builds the control
 * tree and looks up the named elements. Initialize must follow, once, to hand those elements and
 * the toolbar to the controller. SetWork then supplies the Work; most actions return early while
 * it is null. The controller's callbacks reach the controls through UiSafeInvoker.ActionOnUI and
 * the matching Do* methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using SOLTADEX;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using SOLTADEX.Passive.WhiteBoard;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using CPF;
using CPF.Input;
using CPF.Drawing;
using CPF.Controls;
using CPF.Shapes;
using CPF.Platform;
using SOLTADEX.Cpf;
using PageNavigation;
using ImageConvertUi;
using App.CoursewareTransfer.Views;
using App.CoursewareTransfer.Imaging;
using App.Toolbar;
using Menus;
using Dialogs;
namespace Courseware
{
    [CPF.Design.DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    class CoursewarePanel : CPF.Controls.Control
    {
        #region 获取模板元素的方法
        /// <summary>
        /// Builds a bordered grid holding the navigator and a horizontal status strip; both share
        /// the grid's single cell, so the strip is drawn over the navigator's top-left corner. Each
        /// named element sets PresenterFor to this so FindPresenters can look it up; in design mode
        /// the lookup is skipped.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Size = CPF.SizeField.Fill;
            this.Background = CPF.Drawing.Color.White;

            {
                CPF.UIElementCollection rootChildren = this.Children;
                CPF.Controls.Border border = new CPF.Controls.Border() { };
                border.Size = CPF.SizeField.Fill;
                border.BorderFill = CPF.Drawing.Color.LightGray;
                border.BorderThickness = "0.5";
                CPF.Controls.Border outerBorder = border;

                CPF.Controls.Grid grid = new CPF.Controls.Grid() { };
                grid.Size = CPF.SizeField.Fill;
                grid.Children.Add(new PageNavigator() { Size = CPF.SizeField.Fill, Name = "uiCanvas", PresenterFor = this, MarginRight = 0 });
                {
                    CPF.UIElementCollection gridChildren = grid.Children;
                    CPF.Controls.StackPanel statusPanel = new CPF.Controls.StackPanel() { Orientation = CPF.Controls.Orientation.Horizontal, MarginLeft = 0 };
                    statusPanel.Children.Add(new CPF.Controls.TextBlock() { Name = "uiUnnamedTextBlock", PresenterFor = this });
                    statusPanel.Children.Add(new CPF.Controls.TextBlock() { Name = "logInfoTextBlock", PresenterFor = this, Visibility = CPF.Visibility.Collapsed, Foreground = CPF.Drawing.Color.Red, Margin = "3" });
                    statusPanel.Children.Add(new ImageConvertPanel() { Name = "uiConvertPanel", Height = 20, PresenterFor = this, Visibility = CPF.Visibility.Collapsed, Margin = "3" });
                    statusPanel.Children.Add(new CoursewareTransferView() { Name = "ConvertImageOptionPanel", Height = 20, PresenterFor = this, Visibility = CPF.Visibility.Collapsed, Margin = "3" });
                    gridChildren.Add(statusPanel);
                }
                outerBorder.Child = grid;
                rootChildren.Add(border);
            }

            if (!base.DesignMode)
            {
                FindPresenters();
            }
        }

        /// <summary>
        /// Fills the element fields from the names given in InitializeComponent; the two sets of
        /// names must stay identical.
        /// </summary>
        private void FindPresenters()
        {
            pageNavigator = base.FindPresenterByName<PageNavigator>("uiCanvas");
            captionTextBlock = base.FindPresenterByName<CPF.Controls.TextBlock>("uiUnnamedTextBlock");
            logInfoTextBlock = base.FindPresenterByName<CPF.Controls.TextBlock>("logInfoTextBlock");
            imageConvertPanel = base.FindPresenterByName<ImageConvertPanel>("uiConvertPanel");
            coursewareTransferView = base.FindPresenterByName<CoursewareTransferView>("ConvertImageOptionPanel");
        }
        #endregion

        PageNavigator pageNavigator;
        CPF.Controls.TextBlock captionTextBlock;
        CPF.Controls.TextBlock logInfoTextBlock;
        ImageConvertPanel imageConvertPanel;
        CoursewareTransferView coursewareTransferView;
        /// <summary>
        /// Created with the panel, so delegating members such as GetCoursewares or
        /// SetAutoAdaptiveImageSize can reach it before Initialize runs.
        /// </summary>
        SOLTADEX.Passive.WhiteBoard.CoursewareController coursewareController = new SOLTADEX.Passive.WhiteBoard.CoursewareController();
        /// <summary>
        /// Falls back to EmptyImageConverterFactory in Initialize, so the panel's own
        /// GetSupportedFileTypes calls always have an object to call on.
        /// </summary>
        SOLTADEX.Passive.WhiteBoard.IImageConverterFactory imageConverterFactory;
        SoltadexImageLoader imageLoader = new SoltadexImageLoader();
        string currentCoursewareUrl;
        ESBasic.Loggers.IAgileLogger logger;
        SOLTADEX.Paint.Work work;
        string subDirectory;
        bool isPending;
        ToolbarControl toolbar;
        CPF.Controls.MenuItem createMenuItem;
        CPF.Controls.MenuItem deleteMenuItem;
        CPF.Controls.MenuItem refreshMenuItem;
        CPF.Controls.MenuItem manageMenuItem;
        CPF.Controls.MenuItem underlayMenuItem;
        /// <summary>
        /// Raised on whatever thread the controller reports from; only the status visibility update
        /// is moved to the UI thread.
        /// </summary>
        internal event ESBasic.CbGeneric<string, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState> StateChanged;

        bool policyChangable;
        public event CbGeneric<string> CoursewareFileChnaged;

        public bool PolicyChangable
        {
            get { return policyChangable; }
            set { policyChangable = value; }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        void OnMenuItemOpen(CPF.Controls.MenuItem e)
        {
            OpenCoursewareFromMenuItem(e);
        }

        /// <summary>
        /// Used as the parent window of the file picker in UploadCourseware.
        /// </summary>
        CPF.Controls.Window owner;
        public CPF.Controls.Window Owner
        {
            get { return owner; }
            set { owner = value; } 
        }

        public void SetParentWindow(CPF.Controls.Window e) { Owner = e; }

        bool isTeacher;
        public bool IsTeacher { set { isTeacher = value; } }

        /// <summary>
        /// The manager is the teacher role that Policy holds: it may upload, open and delete courseware.
        /// </summary>
        public bool GetIsManager() { return Policy; }
        public void SetIsManager(bool e) { Policy = e; }
        public bool GetAutoAdaptiveImageSize() { return coursewareController.AutoAdaptiveCoursewareImageSize; }
        public void SetAutoAdaptiveImageSize(bool e) { coursewareController.AutoAdaptiveCoursewareImageSize = e; }
        public void SetLazyLoadImage(bool e) { coursewareController.LazyLoadCoursewareImage = e; }
        /// <summary>
        /// Reports true even after CloseCurrentCourseware, because that still leaves a tag 1 string
        /// on the work.
        /// </summary>
        public bool GetCoursewareUsed() { return IsWorkOpened; }
        public void AddCoursewareOpened(CbGeneric<string> e) { coursewareController.CoursewareOpened += e; }
        public void RemoveCoursewareOpened(CbGeneric<string> e) { coursewareController.CoursewareOpened -= e; }
        /// <summary>
        /// Handlers accumulate; there is no matching method to remove one.
        /// </summary>
        public void SetCoursewareProcessCallback(CbGeneric<string, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState> e) { StateChanged += e; }

        /// <summary>
        /// Busy while the controller downloads, converts or loads courseware images.
        /// </summary>
        public bool IsProcessing()
        {
            // Every other state, Idel included, counts as not busy.
            SOLTADEX.Passive.WhiteBoard.CoursewareProcessState s = coursewareController.State;
            return s == SOLTADEX.Passive.WhiteBoard.CoursewareProcessState.Downloading || s == SOLTADEX.Passive.WhiteBoard.CoursewareProcessState.ConvertToImage || s == SOLTADEX.Passive.WhiteBoard.CoursewareProcessState.LoadImages;
        }

        bool policy;
        public bool Policy
        {
            get { return policy; }
            set
            {
                policy = value;

                // The navigator's lock follows the manager flag, so changing roles also changes
                // whether pages are locked.
                pageNavigator.IsLocked = value;

                // Menu headers are only touched after Initialize has assigned the menu
                // items; an earlier set only stores the flag, and it is applied again during
                // initialization.
                if (createMenuItem != null)
                {
                    // The manager sees four labels: manage, delete, refresh and create. A
                    // non-manager gets empty headers on create and delete, and the manage and
                    // refresh entries are relabelled for opening or starting a presentation.
                    if (policy)
                    {
                        manageMenuItem.Header = contextMenuEnglish ? "Manage presentations..." : "打开演示管理...";
                        deleteMenuItem.Header = contextMenuEnglish ? "Delete courseware" : "删除课件";
                        refreshMenuItem.Header = contextMenuEnglish ? "Refresh coursewares" : "刷新课件组";
                        createMenuItem.Header = contextMenuEnglish ? "Create courseware" : "创建课件";
                    }
                    else
                    {
                        manageMenuItem.Header = contextMenuEnglish ? "New presentation..." : "新建演示...";
                        deleteMenuItem.Header = "";
                        refreshMenuItem.Header = contextMenuEnglish ? "Open presentation" : "打开演示";
                        createMenuItem.Header = "";
                    }
                }
            }
        }

        bool contextMenuEnglish;
        /// <summary>
        /// Headers of the role's menu entries in English or Chinese; the toolbar's own entries
        /// follow its ApplyLocalization, after which the role's headers are written again.
        /// </summary>
        public void SetContextMenuEnglish(bool e)
        {
            contextMenuEnglish = e;
            // Re-assigning the current value runs the setter again, which rewrites the headers in
            // the new language and sets IsLocked to the value it already had.
            Policy = policy;
        }

        /// <summary>
        /// Updates the navigator's status visibility first, then forwards the same name and state
        /// to the panel's subscribers.
        /// </summary>
        void RaiseStateChanged(string e, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState s)
        {
            UpdateStatusVisibility(e, s);
            if (StateChanged != null) StateChanged(e, s);
        }

        void UpdateStatusVisibility(string e, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState s)
        {
            UiSafeInvoker.ActionOnUI(DoUpdateStatusVisibility, e, s);
        }

        /// <summary>
        /// Runs on the UI thread. While idle, the status shows only when no background image is
        /// shown; in any busy state it is always shown.
        /// </summary>
        void DoUpdateStatusVisibility(string e, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState s)
        {
            if(s==SOLTADEX.Passive.WhiteBoard.CoursewareProcessState.Idel)
                pageNavigator.IsStatusVisible = !showBackgroundImage;
            else
                pageNavigator.IsStatusVisible = true;
        }
        bool showBackgroundImage;
        /// <summary>
        /// Setting this re-evaluates the background menu entries, the toolbar expansion and manage
        /// mode.
        /// </summary>
        public bool ShowBackgroundImage
        {
            get { return showBackgroundImage; }
            set 
            { 
                showBackgroundImage = value;

                RefreshBackgroundMenus();
            }
        }

        /// <summary>
        /// Recomputes menu visibility from showBackgroundImage,
        /// allowChangePageBackgroundByCourseware and whether the work names a current courseware.
        /// SetManageMode applies that courseware flag.
        /// </summary>
        void RefreshBackgroundMenus()
        {
            // Before initialization there is no toolbar, so only the field is updated;
            // Initialize re-runs this once the toolbar exists.
            if (toolbar == null) return;

            pageNavigator.IsStatusVisible = !showBackgroundImage;

            // Counts only MenuItem entries, so separators or other objects are skipped without
            // using up one of the four slots. The loop stops after the fourth menu item.
            int i = 0;
            foreach (object item in toolbar.BlankContextMenu().Items)
            {
                if (i > 3) break;

                CPF.Controls.MenuItem mi = item as CPF.Controls.MenuItem;
                if (mi == null) continue;

                // These entries show only when both flags are true; for example, a background
                // image with course changes disallowed hides all four.
                mi.Visibility = Imaging.ControlExtensions.ToVisibility(showBackgroundImage && allowChangePageBackgroundByCourseware);
                i++;
            }

            // SetManageMode below sets the expansion again, to expanded only when no courseware is
            // current and a background is shown.
            toolbar.SetExpanded(showBackgroundImage);

            bool hasCourseware = false;
            if (work != null)
            {
                // Tag 1 holds the current courseware's tag string; a work whose tag carries no
                // file name or URL counts as having no courseware.
                SOLTADEX.Contracts.CurrentCoursewareFileInfo currentCourseware = new SOLTADEX.Contracts.CurrentCoursewareFileInfo(work.GetTag(1));
                hasCourseware = currentCourseware.FileNameOrUrl != null;
            }
            SetManageMode(hasCourseware);
        }
        /// <summary>
        /// Like ShowBackgroundImage, every assignment re-runs RefreshBackgroundMenus.
        /// </summary>
        bool allowChangePageBackgroundByCourseware;
        public bool AllowChangePageBackgroundByCourseware
        {
            get { return allowChangePageBackgroundByCourseware; }
            set
            {
                allowChangePageBackgroundByCourseware = value;

                RefreshBackgroundMenus();
            }
        }

        /// <summary>
        /// A work counts as opened when it carries any tag 1 string, even one that names no file,
        /// such as the one CloseCurrentCourseware writes.
        /// </summary>
        public bool IsWorkOpened
        {
            get
            {
                if (work == null)
                    return false;
                else
                    return work.GetTag(1) != null ? true : false;
            }
        }
        internal SOLTADEX.Passive.WhiteBoard.CoursewareProcessState State { get { return coursewareController.State; } }

        bool initialized;

        /// <summary>
        /// Connects the controller, navigator and toolbar. FindPresenters must already have run,
        /// because the transfer view and convert panel are passed to the controller here. Later
        /// calls return at once, so handlers are never subscribed twice.
        /// </summary>
        internal void Initialize(string userID, ToolbarControl toolbarControl, SOLTADEX.Passive.WhiteBoard.IImageConverterFactory converterFactory, ESBasic.Loggers.IAgileLogger agileLogger)
        {
            if (initialized) return;

            logger = agileLogger;
            // The controller receives the argument as given, while the panel's own field receives
            // the fallback factory when it is null.
            this.imageConverterFactory = converterFactory ?? new SOLTADEX.Passive.WhiteBoard.EmptyImageConverterFactory();
            coursewareController.Initialize(userID, coursewareTransferView, imageConvertPanel, imageLoader, converterFactory, agileLogger);

            // Controller callbacks are routed to UI-thread helpers that redraw the toolbar, toggle
            // the wait cursor, show or hide the panel, and rebuild the courseware menu.
            coursewareController.StateChanged += OnControllerStateChanged;
            coursewareController.StateReset += OnStateReset;
            coursewareController.WaitCursorToShow += OnWaitCursorToShow;
            coursewareController.ViewEditorNeedRefresh += OnViewEditorNeedRefresh;
            coursewareController.CoursewarePanelVisiable += OnCoursewarePanelVisiable;
            coursewareController.CoursewareSubMenuItemNeedReload += OnCoursewareSubMenuItemNeedReload;

            pageNavigator.BindController(coursewareController);

            toolbar = toolbarControl;
            // Toolbar notifications map to page actions: Closed appends a page, SelectionChanged
            // removes the current page, ItemActivated starts an upload and Collapsing re-downloads
            // the current courseware.
            toolbar.AddClosed(AppendNewPage);
            toolbar.AddSelectionChanged(RemoveCurrentPage);
            toolbar.AddItemActivated(OnItemActivated);
            toolbar.AddContextMenuOpened(OnContextMenuOpened);
            toolbar.AddRefreshRequested(OnRefreshRequested);
            toolbar.AddCollapsing(OnCollapsing);

            // The four context menu items are remembered by role, and the Policy setter and
            // DoSetManageMode write through these references.
            createMenuItem = toolbar.ContextMenuItem01;
            deleteMenuItem = toolbar.ContextMenuItem02;
            refreshMenuItem = toolbar.ContextMenuItem03;
            manageMenuItem = toolbar.ContextMenuItem04;

            toolbar.ContextMenuItem01.Visibility = CPF.Visibility.Visible;
            toolbar.ContextMenuItem02.Visibility = CPF.Visibility.Visible;
            toolbar.ContextMenuItem03.Visibility = CPF.Visibility.Visible;
            // The manage entry starts collapsed; DoSetManageMode shows it once the work names a
            // current courseware.
            manageMenuItem.Visibility = CPF.Visibility.Collapsed;

            // Both self-assignments must come after the toolbar and menu fields are set, or their
            // setters would skip the menu work again.
            ShowBackgroundImage = ShowBackgroundImage;
            Policy = policy;

            initialized = true;
        }

        void OnCoursewareSubMenuItemNeedReload()
        {
            ReloadCoursewareMenu();
        }

        void OnCoursewarePanelVisiable(bool e)
        {
            SetPanelVisible(e);
        }

        void OnViewEditorNeedRefresh()
        {
            RefreshToolbar();
        }

        void OnWaitCursorToShow(bool e)
        {
            ShowWaitCursor(e);
        }

        void OnStateReset()
        {
            ResetStatus();
        }

        void OnControllerStateChanged(string e, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState s)
        {
            RaiseStateChanged(e, s);
        }

        void OnCollapsing()
        {
            RedownloadCourseware();
        }

        void OnContextMenuOpened()
        { }

        void OnRefreshRequested()
        { }

        void OnItemActivated()
        {
            UploadImage();
        }

        void RemoveCurrentPage()
        {
            if (work == null) return;

            //仅一页时不能删除
            if (work.PageCount == 1) return;

            // Removes by the current page's ID; the check just above keeps at least one page in
            // the work.
            work.RemovePage(work.CurrentPage.PageID);
        }

        void AppendNewPage()
        {
            if (work == null) return;

            // The new page is then selected by its index as the last page; for example, a
            // three-page work grows to four and page index 3 becomes current.
            SOLTADEX.Paint.Page page = work.NewPage(true);
            work.SetCurrentPage(work.PageCount - 1, true);
        }

        void UploadImage()
        {
            UploadCourseware();
        }

        /// <summary>
        /// Validates the extension, copies the file into the controller's current courseware
        /// directory, shows the panel and starts the upload. Any exception is logged and shown in a
        /// message box.
        /// </summary>
        public void UploadCourseware(string e)
        {
            try
            {
                if (work == null) return;

                String extendName = ESBasic.Helpers.FileHelper.GetExtendName(e);
                // Image extensions pass directly; any other extension must appear in the converter
                // factory's supported list, and a null list rejects it.
                if (!SOLTADEX.Passive.WhiteBoard.CoursewareFileHelper.IsImage(extendName))
                {
                    //支持的格式
                    List<string> supportedExt = imageConverterFactory.GetSupportedFileTypes();
                    if(supportedExt==null || !supportedExt.Contains(extendName))
                    {
                        string ee = policy ? "老师" : "学生";
                        CPF.Controls.MessageBox.Show(string.Format("抱歉，{0}端仅支持下列格式图片：{1}。", ee,extendName));
                        return;
                    }
                }

                // The copy keeps the source file name and overwrites any file of the same name;
                // the controller still receives the original path.
                string targetPath = coursewareController.GetCurrentCoursewareDir() + ESBasic.Helpers.FileHelper.GetFileNameNoPath(e);
                System.IO.File.Copy(e, targetPath, true);

                this.Visibility = Imaging.ControlExtensions.ToVisibility(true);
                coursewareController.StartUploadCourseware(e);
            }
            catch (Exception ex)
            {
                string msg = string.Format("打开图片文件{0}时遇到异常。教师机当前课件文件夹为：{1}", coursewareController.GetCurrentCoursewareDir(),e);
                logger.Log(ex, "Courseware 导入" + msg, ESBasic.Loggers.ErrorLevel.Standard);
                CPF.Controls.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick one file whose types come from the converter factory, then passes it
        /// to the path overload. The prompt wording depends on the manager flag.
        /// </summary>
        public async void UploadCourseware()
        {
            string selectedFile = null;

            List<string> types = imageConverterFactory.GetSupportedFileTypes();
            string welcome = policy?"老师请选择一个教学图片模板文件，如果无合适图片模板可取消上传":"学生请选择一个作业图片模板文件，如果无合适图片模板可取消上传";
            // A null type list produces an empty filter array rather than an error.
            string[] paths = new string[types != null ? types.Count : 0];
            if (types != null)
            {
                int i=0;
                foreach (string type in types)
                {
                    paths[i] = type;
                    i++;
                } 
            }

            var task = FileDialogs.PickFileAsync(Owner, welcome, paths);
            await task.ConfigureAwait(true);
            // Only the first selected path is used; an empty result leaves the upload unstarted.
            if (task.Result.Length > 0)
            {
                selectedFile = task.Result[0];
                if (selectedFile == null)
                    return;

                UploadCourseware(selectedFile);
            }
        }

        /// <summary>
        /// The clicked menu item's Tag must be a CoursewareItem; the cast and the deletion run
        /// inside the try, so a failure is logged and shown instead of thrown.
        /// </summary>
        async void DeleteCoursewareMenuItem(object sender, EventArgs e)
        {
            try
            {
                if (work == null) return;

                CPF.Controls.MenuItem submenu = (CPF.Controls.MenuItem)sender;
                SOLTADEX.Contracts.CoursewareItem ci = (SOLTADEX.Contracts.CoursewareItem)submenu.Tag;

                string message = policy ? string.Format("您确定要删除{0}吗?", ci.FileName) : string.Format("您确定要删除自己提交的{0}吗?", ci.FileName);
                var task = CPF.Controls.MessageBox.Show(message, null);
                await task.ConfigureAwait(true);
                // A null dialog result cancels the delete.
                if (task.Result == null)
                    return;

                //删除课件文件
                coursewareController.DeleteCourseware(ci.FileName);
            }
            catch (Exception ex)
            { 
                logger.Log(ex, "Courseware ClickMenuitemSendFile Error", ESBasic.Loggers.ErrorLevel.Standard);
                CPF.Controls.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Menu entries built from the courseware list carry a CoursewareItem as Tag; the underlay
        /// entry carries none, so it opens with a null file name.
        /// </summary>
        void OpenCoursewareFromMenuItem(CPF.Controls.MenuItem e)
        {
            if (work == null) return;

            SOLTADEX.Contracts.CoursewareItem item = (SOLTADEX.Contracts.CoursewareItem)e.Tag;
            string cwFileName = item != null ? item.FileName : null;
            OpenCourseware(cwFileName);
        }

        /// <summary>
        /// Writes a tag 1 string with a null file name and the stored URL, then clears the status
        /// strip.
        /// </summary>
        public void CloseCurrentCourseware()
        {
            SOLTADEX.Contracts.CurrentCoursewareFileInfo info = new SOLTADEX.Contracts.CurrentCoursewareFileInfo(null, currentCoursewareUrl);
            work.SetTag(1, info.ToTagString());
            ResetStatus();
        }
        /// <summary>
        /// When the work already has content (more than one page, or a first page with views or a
        /// background image), shows a message and waits. A null dialog result cancels; otherwise
        /// the controller opens the named courseware, or the underlay one when the name is null.
        /// </summary>
        public async void OpenCourseware(string coursewareFileName)
        {
            if (work == null) return;

            if (work.PageCount>1 || work.GetPage(0).GetAllViews().Count>0 || work.GetPage(0).BackImage!=null)
            {
                string message = "";
                if (coursewareFileName == null)
                {
                    message = policy ? "演示已加载成功。\r\n已加载原有演示,学生机不可全屏演示,学生机不会自动创建演示,打开演示管理可创建新演示。" : "演示已加载成功。\r\n请点击放映按钮进行演示,学生机需要您切换到可编辑视图后,才能继续操作";
                }
                else
                {
                    message = policy ? "演示已加载成功。\r\n学生机不可全屏演示,学生机不会自动创建演示,打开演示管理可创建新演示。" : "演示已加载成功。\r\n请点击放映按钮进行演示,学生机需要您切换到可编辑视图后,才能继续操作";
                }

                var task = CPF.Controls.MessageBox.Show(message, null);
                await task.ConfigureAwait(true);
                if (task.Result == null)
                    return;
            }

            coursewareController.OpenCourseware(coursewareFileName);
        }

        public void OpenCoursewareFromUrl(string e)
        {
            coursewareController.OpenCoursewareFromUrl(e);
        }

        void RedownloadCourseware()
        {
            coursewareController.RedownloadCurrentCourseware();
        }
        /// <summary>
        /// The panel and the controller keep separate references to the same work.
        /// </summary>
        public void SetWork(String selfId, string destUserId, SOLTADEX.Paint.Work currentWork)
        {
            work = currentWork;
            coursewareController.SetWork(selfId, destUserId, currentWork);
        }

        /// <summary>
        /// Clears the controller's work only; the panel's own work field keeps its value.
        /// </summary>
        public void ClearWork()
        {
            coursewareController.ClearWork();
        }

        void ReloadCoursewareMenu()
        {
            UiSafeInvoker.ActionOnUI(DoReloadCoursewareMenu);
        }
        /// <summary>
        /// Rebuilds the toolbar's context menu. Items 1 and 2 must be BorderedMenuItem submenus for
        /// opening and deleting, since the casts fail otherwise.
        /// </summary>
        void DoReloadCoursewareMenu()
        { 
            toolbar.InitializeContextMenu();

            CPF.Controls.ContextMenu menu = toolbar.BlankContextMenu();
            BorderedMenuItem openMenu = (BorderedMenuItem)menu.Items[1];
            BorderedMenuItem deleteMenu = (BorderedMenuItem)menu.Items[2];

            // The underlay entry is added even when no work or courseware list exists, so the open
            // submenu always offers it.
            BorderedMenuItem underlayItem = new BorderedMenuItem();
            underlayItem.Header = contextMenuEnglish ? (policy ? "Underlay the current courseware" : "Underlay the last courseware") : (policy ? "底衬当前演示课件" : "底衬上一次演示课件");
            underlayItem.MouseDown += UnderlayMenuItem_MouseDown;
            underlayMenuItem = underlayItem;
            openMenu.Items.Add(underlayItem);

            if (work == null) return;

            // Tag 0 holds the serialized courseware list; without it only the underlay entry is
            // shown.
            String coursewaresTag = work.GetTag(0);
            if (coursewaresTag == null) return;

            SOLTADEX.Contracts.CurrentCoursewareFileInfo currentCourseware = new SOLTADEX.Contracts.CurrentCoursewareFileInfo(work.GetTag(1));
            // With no current file name or URL, the underlay entry is the checked one.
            if (currentCourseware.FileNameOrUrl == null)
            {
                underlayMenuItem.IsChecked = true;
            }

            SOLTADEX.Contracts.Coursewares cs = SOLTADEX.Contracts.Coursewares.Deserialize(coursewaresTag);

            for (int y = 0; y < cs.Items.Count; y++)
            { 
                SOLTADEX.Contracts.CoursewareItem item = cs.Items[y];

                BorderedMenuItem openItem = new BorderedMenuItem();
                openItem.Tag = item;

                // The tooltip keeps the full name with the size and upload date on a second line;
                // the header is that text cut to a width of 130 at 14pt.
                string tip = string.Format("{0}\r\n大小:{1},上传时间:{2}", item.FileName, ESBasic.Helpers.PublicHelper.GetSizeString((ulong)item.Size), item.UploadTime.ToShortDateString());
                string limitFName = SOLTADEX.Cpf.CpfRenderHelper.LimitText(tip, new CPF.Drawing.Font("Microsoft Sans Serif", 14f), 130);
                openItem.Header = limitFName;
                openItem.ToolTip = tip;
                openItem.PreviewMouseDown += OpenMenuItem_PreviewMouseDown;
                openMenu.Items.Add(openItem);

                // The open entry whose file name matches the current courseware is checked, so at
                // most one list entry is marked unless the list has duplicate names.
                if (item.FileName == currentCourseware.FileNameOrUrl)
                {
                    openItem.IsChecked = true;
                }

                // Each courseware also gets a delete entry with the same header, tooltip and Tag,
                // so both submenus list the same items in the same order.
                BorderedMenuItem deleteItem = new BorderedMenuItem();
                deleteItem.Header = limitFName;
                deleteItem.ToolTip = tip;
                deleteItem.Tag = item;
                deleteItem.PreviewMouseDown += DeleteMenuItem_PreviewMouseDown;
                deleteMenu.Items.Add(deleteItem);
            }
        }

        /// <summary>
        /// Runs on preview mouse down, before the menu item handles the click itself.
        /// </summary>
        void DeleteMenuItem_PreviewMouseDown(object sender, CPF.Input.MouseButtonEventArgs e)
        {
            DeleteCoursewareMenuItem(sender, null);
        }

        void UnderlayMenuItem_MouseDown(object sender, CPF.RoutedEventArgs e)
        {
            OpenCoursewareFromMenuItem(sender as CPF.Controls.MenuItem);
        }

        void OpenMenuItem_PreviewMouseDown(object sender, CPF.Input.MouseButtonEventArgs e)
        {
            OpenCoursewareFromMenuItem(sender as CPF.Controls.MenuItem);
        }
        //<summary>
        //获取当前工作现有课件列表
        //<summary>
        public List<SOLTADEX.Contracts.CoursewareItem> GetCoursewares()
        {
            return coursewareController.GetCoursewares();
        }

        /// <summary>
        /// Builds the courseware directory plus subDirectory plus a path separator, creating the
        /// folder if needed; returns null without a work.
        /// </summary>
        string GetWorkDirectory()
        {
            if (work == null) return null;

            string workDirectory = string.Format("{0}{1}{2}", coursewareController.GetCurrentCoursewareDir(), subDirectory, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar());

            if (!System.IO.Directory.Exists(workDirectory))
            {
                System.IO.Directory.CreateDirectory(workDirectory);
            }

            return workDirectory; 
        }

        internal void DeleteCourseware(string e)
        {
            coursewareController.DeleteCourseware(e);
        }

        /// <summary>
        /// A true argument means the work names a current courseware.
        /// </summary>
        void SetManageMode(bool e)
        {
            UiSafeInvoker.ActionOnUI(DoSetManageMode, e);
        }

        void DoSetManageMode(bool e)
        {
            manageMenuItem.Visibility = Imaging.ControlExtensions.ToVisibility(e);
            // Item 4 of the blank context menu is assumed to be a MenuItem; it shows with a
            // current courseware, or when background changes by courseware are allowed and shown.
            CPF.Controls.MenuItem menuItem = (CPF.Controls.MenuItem)toolbar.BlankContextMenu().Items[4];

            menuItem.Visibility = Imaging.ControlExtensions.ToVisibility(e || (showBackgroundImage && allowChangePageBackgroundByCourseware));
            // For example, with a background shown and no courseware the toolbar expands, and with
            // a courseware it collapses.
            toolbar.SetExpanded(!e && showBackgroundImage);
        }

        void CheckCurrentCourseware(string e)
        {
            UiSafeInvoker.ActionOnUI(DoCheckCurrentCourseware, e);
        }

        /// <summary>
        /// Checks the entry in deleteMenuItem's items whose CoursewareItem file name equals the
        /// argument. Entries without a CoursewareItem tag are checked only when the argument is
        /// null.
        /// </summary>
        void DoCheckCurrentCourseware(string e)
        {
            foreach(CPF.Controls.MenuItem t in deleteMenuItem.Items)
            {
                SOLTADEX.Contracts.CoursewareItem ci = t.Tag as SOLTADEX.Contracts.CoursewareItem;
                bool isChecked = false;
                if (ci != null)
                    isChecked = (ci.FileName == e);
                else
                    isChecked = (e == null) ? true : false;

                t.IsChecked = isChecked;
            } 
        }

        void SetPanelVisible(bool e)
        {
            UiSafeInvoker.ActionOnUI(DoSetPanelVisible, e);
        }

        void DoSetPanelVisible(bool e)
        {
            this.Visibility = Imaging.ControlExtensions.ToVisibility(e);
        }

        void ResetStatus()
        {
            UiSafeInvoker.ActionOnUI(DoResetStatus);
        }

        /// <summary>
        /// Hides the convert panel, the transfer view and the error text, and empties the text so
        /// an old error does not reappear.
        /// </summary>
        void DoResetStatus()
        {
            imageConvertPanel.Visibility = Imaging.ControlExtensions.ToVisibility(false);
            coursewareTransferView.Visibility = Imaging.ControlExtensions.ToVisibility(false);
            logInfoTextBlock.Visibility = Imaging.ControlExtensions.ToVisibility(false);
            logInfoTextBlock.Text = "";
        }

        void RefreshToolbar()
        {
            UiSafeInvoker.ActionOnUI(DoRefreshToolbar);
        }

        void DoRefreshToolbar()
        {
            toolbar.Invalidate();
        }

        void ShowWaitCursor(bool e)
        {
            UiSafeInvoker.ActionOnUI(DoShowWaitCursor, e);
        }

        /// <summary>
        /// Sets the panel's and the toolbar's cursors together, so both show the wait cursor or
        /// both show the arrow.
        /// </summary>
        void DoShowWaitCursor(bool e)
        {
            this.Cursor = e ? CPF.Cursors.Wait : CPF.Cursors.Arrow;
            toolbar.Cursor = e ? CPF.Cursors.Wait : CPF.Cursors.Arrow;
        }

        /// <summary>
        /// Safe to call from any thread, because it routes through UiSafeInvoker to DoShowLogInfo.
        /// </summary>
        public void DisplayErrorMessage(string e)
        {
            UiSafeInvoker.ActionOnUI(DoShowLogInfo, e);
        }

        /// <summary>
        /// Touches controls directly, so callers off the UI thread must go through
        /// DisplayErrorMessage. It also makes the whole panel visible so the red text can be seen.
        /// </summary>
        public void DoShowLogInfo(string e)
        {
            logInfoTextBlock.Text = e;
            logInfoTextBlock.Visibility = Imaging.ControlExtensions.ToVisibility(true);

            this.Visibility = Imaging.ControlExtensions.ToVisibility(true);
        }
	}

}
