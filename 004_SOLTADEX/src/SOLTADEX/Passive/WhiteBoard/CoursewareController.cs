/*
 * Drives a whiteboard Work's courseware. Tag 0 of the Work carries the serialized courseware list,
 * and tag 1 carries the current file name or URL with its managing user. Open, close and URL calls
 * write tag 1, and OnWorkTagChanged answers by running CheckCurCourseware. That method either
 * starts a download or an image conversion whose completion handlers run it again, or loads page
 * images into the Work. The constructor creates the transfer and conversion managers, Initialize
 * wires their events once, and SetWork binds the Work for a room.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

using SOLTADEX;
using ESBasic;
using SOLTADEX.Paint;
using ESBasic.Widget;
using ESBasic.Loggers;
using ESBasic.Helpers;
using ESBasic.ObjectManagement;
using SOLTADEX.Contracts;
using SOLTADEX.CoursewareTransfer.Passive;
using Naming;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// 课件控制类。
    /// </summary>
    public class CoursewareController : IPageController
    {
        /// <summary>
        /// 文件状态改变事件。
        /// </summary>
        public event CbGeneric<string,CoursewareProcessState> StateChanged;
        /// <summary>
        /// 课件打开事件,仅当有课件时触发。
        /// </summary>
        public event CbGeneric<string> CoursewareOpened;
        /// <summary>
        /// 错误事件。
        /// </summary>
        public event CbGeneric<string> ErrorOccured;
        /// <summary>
        /// 界面状态重置事件，如果下载了新课件，调用了发送课件的接口。
        /// </summary>
        public event CbGeneric StateReset;
        /// <summary>
        /// 等待状态显示事件,参数指示是开启还是关闭
        /// </summary>
        public event CbGeneric<bool> WaitCursorToShow;

        ///<summary>
        /// 课件面板状态改变事件,参数指示是显示还是隐藏。
        ///</summary>
        public event CbGeneric<bool> CoursewarePanelVisiable;
        /// <summary>
        /// 界面编辑区更新事件.
        /// </summary>
        public event CbGeneric ViewEditorNeedRefresh;
        /// <summary>
        /// 课件是否被使用了状态改变事件.
        /// </summary>
        public event CbGeneric<bool> CoursewareUsedChanged;
        /// <summary>
        /// 当前课件项被选中,参数是课件的文件名或Url。
        /// </summary>
        public event CbGeneric<string> CoursewareItemChecked;
        /// <summary>
        /// 课件二级菜单需要刷新。
        /// </summary>
        public event CbGeneric CoursewareSubMenuItemNeedReload;
        #region "Properties"
        /// <summary>
        /// 获取或设置是否将图片自动适应到面板。
        /// </summary>
        public bool AutoAdaptiveCoursewareImageSize { get; set; }
        /// <summary>
        /// 是否启用课件懒加载。此属性必须在OpenCourseware()之前设置。
        /// </summary>
        public bool LazyLoadCoursewareImage
        {
            set
            {
                this.isLazyLoadCoursewareImage = value;
            }
        }
        /// <summary>
        /// 当前所处状态,不能改变
        /// </summary>
        public CoursewareProcessState State
        {
            get
            {
                return this.state;
            }
        }
        /// <summary>
        /// 是否正在使用中, 当实例与Work绑定时为true。
        /// </summary>
        public bool CoursewareUsed
        {
            get
            {
                return null != this.work && null != this.work.GetTag(1);
            }
        }
        #endregion

        #region "Fields"
        /// <summary>
        /// Passed to the transfer manager when SetWork initializes it for a room.
        /// </summary>
        private CoursewareTransfer.Passive.ICoursewareTransferView view;
        private CoursewareTransfer.Passive.CoursewareTransferManager transferManager;
        /// <summary>
        /// Converts non-image courseware into page images; its completion leads back to
        /// CheckCurCourseware.
        /// </summary>
        private ImageConvertManager converter;
        private string coursewareRootPath;
        /// <summary>
        /// Supplies one image per page index; when null, page changes and RefreshBackImages skip
        /// image handling.
        /// </summary>
        private ICoursewareImageManager imageManager;
        /// <summary>
        /// Matched against the managing user in tag 1 to decide who rebuilds pages.
        /// </summary>
        private string curUsrID;
        private IImageConverterFactory imageConverterFactory;
        private IAgileLogger logger;
        private Work work;
        private string curRoomID;
        /// <summary>
        /// Set when tag 1 changes and cleared after the managing user rebuilds the pages; SetWork
        /// clears it, so binding a Work never rebuilds.
        /// </summary>
        private bool working;
        private bool isLazyLoadCoursewareImage;
        private CoursewareProcessState state;
        /// <summary>
        /// Makes Initialize run once, so the event handlers are not attached twice.
        /// </summary>
        private bool callbacked;
        
        /// <summary>
        /// The state is stored before StateChanged is raised, so handlers already see it through
        /// State.
        /// </summary>
        private void SetState(string fileName, CoursewareProcessState state)
        {
            this.state = state;
            if (this.StateChanged != null)
            {
                this.StateChanged.Invoke(fileName, state);
            }
        }
        #endregion

        /// <summary>
        /// A controller has its own transfer manager and converter.
        /// </summary>
        public CoursewareController()
        {
            // Both managers exist from construction, which lets Initialize wire their completion
            // events.
            this.transferManager = new CoursewareTransfer.Passive.CoursewareTransferManager();
            this.converter = new ImageConvertManager();
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="coursewareRootPath">课件根路径</param>
        /// <param name="view">传输层用户界面</param>
        /// <param name="panel">转换器界面面板</param>
        /// <param name="mgr">课件素材管理器</param>
        /// <param name="factory">图片转换器工厂实现</param>
        /// <param name="logger">日志器</param>
        public void Initialize(string coursewareRootPath,CoursewareTransfer.Passive.ICoursewareTransferView view,IImageConvertPanel panel,ICoursewareImageManager mgr,IImageConverterFactory factory,IAgileLogger logger)
        {
            // Later calls return at once and keep the first set of arguments.
            if (this.callbacked)
            {
                return;
            }

            this.coursewareRootPath = coursewareRootPath;
            this.view = view;
            this.imageManager = mgr;
            // A null factory becomes EmptyImageConverterFactory, so the converter always gets a
            // factory.
            this.imageConverterFactory =factory==null?new EmptyImageConverterFactory():factory;
            this.logger = logger;
            // BeforInitialize runs once here; the per-room Initialize of the transfer manager is
            // done in SetWork.
            this.transferManager.BeforInitialize();
            this.transferManager.SynchronizeCompleted += new CbGeneric<string, bool, bool>(OnSynchronizeCompleted);
            this.converter.Initialzie(panel, this.imageConverterFactory, this.logger);
            this.converter.ConvertCompleted += new CbGeneric<string, bool>(OnConvertCompleted);
            this.callbacked = true;
        }

        #region "Transfer Callback"     
        private void OnConvertCompleted(string srcPath, bool success)
        {
            // Success reruns CheckCurCourseware, which now finds the images folder filled; failure
            // marks the source path Damaged.
            if (success)
            {
                this.CheckCurCourseware();
                return;
            }
            this.SetState(srcPath, CoursewareProcessState.Damaged);
        }

        /// <summary>
        /// 删除本地课件。
        /// </summary>
        /// <param name="coursewareFileName">课件的文件名(带后缀)。</param>
        public void DeleteCourseware(string coursewareFileName)
        {
            if (null == this.work)
            {
                return;
            }
            CurrentCoursewareFileInfo curInfo = new CurrentCoursewareFileInfo(this.work.GetTag(1));
            // The open courseware, matched by the exact name or URL in tag 1, cannot be deleted.
            if (curInfo.FileNameOrUrl == coursewareFileName)
            {
                throw new Exception("不能删除正在使用的课件");
            }
            // Local files are deleted first and regardless of the list; a name that resolves
            // outside the room folder throws from GetPathInCurrentCoursewareDir.
            this.DeleteLocalCourseware(coursewareFileName);

            string coursewaresList = this.work.GetTag(0);
            if (null!=coursewaresList)
            {
                Coursewares coursewares = Coursewares.Deserialize(coursewaresList);
                List<CoursewareItem> ls = new List<CoursewareItem>();
                // Each while with break acts as an if: entries whose FileName differs are kept, so
                // every matching entry, duplicates included, is dropped.
                for (int i = 0; i < coursewares.Items.Count; i++)
                {
                    while(coursewares.Items[i].FileName != coursewareFileName)
                    {
                        ls.Add(coursewares.Items[i]);                     
                        break;
                    }
                }

                Coursewares newCwList = new Coursewares(ls);
                string str = newCwList.Serialize();
                // The rebuilt list replaces tag 0, keeping the remaining entries in their order.
                this.work.SetTag(0, str);
            }
        }

        /// <summary>
        /// 关闭当前课件。
        /// </summary>
        public void CloseCurrentCourseware()
        {
            // The loop runs at most once; it records no file but this user as manager, and
            // StateReset is raised even when no Work is bound.
            while (this.work != null)
            {
                CurrentCoursewareFileInfo inf = new CurrentCoursewareFileInfo(null, this.curUsrID);
                this.work.SetTag(1, inf.ToTagString());
                break;
            }
            CbGeneric file = this.StateReset;
            if (file!=null)
            {
                file.Invoke();
            }
        }

        /// <summary>
        /// 打开课件。
        /// </summary>
        /// <param name="coursewareFileName">课件的文件名(带后缀)。</param>
        public void OpenCourseware(string coursewareFileName)
        {
            if (this.work == null)
            {
                return;
            }
            try
            {
                // StateReset fires before tag 1 is written, so the view resets before the load the
                // tag change triggers.
                CbGeneric file = this.StateReset;
                if (file!=null)
                {          
                    file.Invoke();
                }
                // A null name records no courseware, which CheckCurCourseware treats the same as
                // closing.
                CurrentCoursewareFileInfo curInfo = new CurrentCoursewareFileInfo(coursewareFileName, this.curUsrID);
                this.work.SetTag(1, curInfo.ToTagString());
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "CoursewareController#OpenCourseware", ErrorLevel.Standard);
                CbGeneric<string> generic = this.ErrorOccured;
                if (generic != null)
                {
                    generic("课件打开错误：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 打开网络课件。
        /// </summary>
        /// <param name="coursewareUrl">课件的url。</param>
        public void OpenCoursewareFromUrl(string coursewareUrl)
        {
            if (this.work==null)
            {
                return;
            }
            if (string.IsNullOrEmpty(coursewareUrl) || !coursewareUrl.ToLower().StartsWith("http"))
            {
                throw new Exception("Url必须以http开头");
            }
            CurrentCoursewareFileInfo curInfo = new CurrentCoursewareFileInfo(coursewareUrl, this.curUsrID);
            this.work.SetTag(1, curInfo.ToTagString());
        }

        /// <summary>
        /// 重新下载当前课件。
        /// </summary>
        public void RedownloadCurrentCourseware()
        {
            // The loop runs at most once and acts as an if on a bound Work whose tag 1 names a
            // courseware.
            while (this.work!=null)
            {
                CurrentCoursewareFileInfo curInfo = new CurrentCoursewareFileInfo(this.work.GetTag(1));
                if (curInfo.FileNameOrUrl == null)
                {
                    break;
                }
                CbGeneric file = this.StateReset;
                if (file!=null)
                {
                    file();
                }
                // A URL is kept locally under the name FileHelper.GetFileNameNoPath takes from it.
                bool isUrl = curInfo.FileNameOrUrl.ToLower().StartsWith("http");
                this.DeleteLocalCourseware(isUrl ? FileHelper.GetFileNameNoPath(curInfo.FileNameOrUrl) : curInfo.FileNameOrUrl);
                // For a URL the local file is now missing, so CheckCurCourseware starts the URL
                // download itself; local courseware is fetched by DownloadCourseware.
                if (isUrl)
                {
                    this.CheckCurCourseware();
                }
                else
                {
                    this.DownloadCourseware(curInfo.FileNameOrUrl);
                }
                break;
            }
        }

        private void OnSynchronizeCompleted(string srcPath, bool success, bool onlySynchronize)
        {
            // A failed transfer is ignored; otherwise onlySynchronize chooses between reloading
            // through CheckCurCourseware and marking the path Damaged.
            if (!success)
            {
                return;
            }
            if (onlySynchronize)
            {
                this.CheckCurCourseware();
                return;
            }
            this.SetState(srcPath, CoursewareProcessState.Damaged);
        }

        /// <summary>
        /// 开始上传课件。
        /// </summary>
        public void StartUploadCourseware(string filePath)
        {
            // Wraps the single path in an array; no bound Work is checked for.
            this.transferManager.StartUpload(new string[] { filePath });
        }
        #endregion
        /// <summary>
        /// 设置讨论组。
        /// </summary>
        public void SetWork(string curUserID, string roomID, Paint.Work work)
        {
            // Detaches from the previous Work before binding the new one.
            this.ClearWork();
            this.working = false;
            this.curUsrID = curUserID;
            this.curRoomID = roomID;
            this.work = work;
            // The transfer manager is reinitialized per room with the path
            // PathUtil.PrependSeparator returns for the room ID.
            string roomPath = PathUtil.PrependSeparator(this.curRoomID);
            this.transferManager.Initialize(this.curRoomID, roomPath, this.view);
            this.work.PageAdded += new CbPage(OnPageAdded);
            this.work.PageRemoved += new CbGeneric<int, bool>(OnPageRemoved);
            this.work.CurrentPageIndexChanged += new CbGeneric<int, bool>(OnCurrentPageIndexChanged);
            this.work.TagChanged += new CbGeneric<IWork, int, string, bool>(OnWorkTagChanged);
            CbGeneric file = this.CoursewareSubMenuItemNeedReload;
            if (file != null)
            {
                file.Invoke();
            }
            // NotifyPageCountChanged reads work.PageCount, so it must come after the assignment.
            this.NotifyPageCountChanged();
            CbGeneric<bool> generic = this.CoursewarePanelVisiable;
            if (generic != null)
            {
                generic(this.work.PageCount > 1);
            }
            // Loads whatever tag 1 already records, so existing courseware appears right after
            // binding.
            this.CheckCurCourseware();
        }

        private void OnWorkTagChanged(IWork sender, int tagIndex, string tagValue, bool flag)
        {
            try
            {
                if (tagIndex == 0)
                {
                    if (this.CoursewareSubMenuItemNeedReload != null)
                    {
                        this.CoursewareSubMenuItemNeedReload.Invoke();
                    }
                    string value = tagValue;
                    Coursewares coursewares = Coursewares.Deserialize(value);
                    string currentCoursewareDir = this.GetCurrentCoursewareDir();
                    if (!Directory.Exists(currentCoursewareDir))
                    {
                        return;
                    }
                    // Top-level file names are collected before anything is deleted, so the folder
                    // is not changed while listed; each file missing from the new list is deleted
                    // with its images folder.
                    List<string> list = new List<string>();
                    DirectoryInfo directoryInfo = new DirectoryInfo(currentCoursewareDir);
                    FileInfo[] files = directoryInfo.GetFiles();
                    foreach (FileInfo fileInfo in files)
                    {
                        list.Add(fileInfo.Name);
                    }
                    foreach (string text in list)
                    {
                        while (!coursewares.Contains(text))
                        {
                            this.DeleteLocalCourseware(text);
                            break;
                        }
                    }
                    return;
                }
                // A tag 1 change means the current courseware was switched. Until its pages are
                // rebuilt, the managing user may rebuild them.
                if (tagIndex == 1)
                {
                    this.working = true;
                    this.CheckCurCourseware();
                }
            }
            catch (Exception ex)
            {
                // Errors, including a path that DeleteLocalCourseware rejects, are only logged.
                this.logger.Log(ex, "CoursewareController#OnWorkTagChanged", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 处理当前页改变的事件。
        /// </summary>
        private void OnCurrentPageIndexChanged(int pageIndex, bool flag)
        {
            if (this.imageManager != null)
            {
                if (this.isLazyLoadCoursewareImage)
                {
                    // With lazy loading only the current page keeps an image, and the wait cursor
                    // is shown around the fetch.
                    CbGeneric<bool> generic = this.WaitCursorToShow;
                    if (generic != null)
                    {
                        generic(true);
                    }
                    Page prePage = null;
                    SoltadexImage preImage = null;
                    if (this.work.PreCurrentPageIndex >= 0)
                    {
                        prePage = this.work.GetPage(this.work.PreCurrentPageIndex);//把上次的清空，解决问题：图片加载卡慢时点击课件取消，然后继续翻页时会加载未加载完的图片
                        preImage = prePage != null ? prePage.BackImage : null;
                    }
                    if (preImage != null)
                    {
                        // The previous image's Target is disposed only when it implements
                        // IDisposable.
                        IDisposable disposable = preImage.Target as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    if (prePage != null)
                    {
                        prePage.BackImage = null;
                    }
                    SoltadexImage coursewareImage = this.imageManager.GetCoursewareImage(pageIndex);
                    this.work.CurrentPage.BackImage = coursewareImage;
                    CbGeneric<bool> generic2 = this.WaitCursorToShow;
                    if (generic2 != null)
                    {
                        generic2(false);
                    }
                }
                // The boundary is the image size plus 20 on each axis; for example, 1024x768 gives
                // a rectangle of 0, 0, 1044, 788.
                if (this.AutoAdaptiveCoursewareImageSize)
                {
                    SoltadexImage backImage = this.work.CurrentPage.BackImage;
                    if (backImage != null)
                    {
                        this.work.Boundary = new Rectangle?(new Rectangle(0, 0, backImage.Size.Width + 20, backImage.Size.Height + 20));
                    }
                }
                CbGeneric cbGeneric = this.ViewEditorNeedRefresh;
                if (cbGeneric != null)
                {
                    cbGeneric();
                }
            }
            // Raised even when no image manager is set.
            if (this.CurrentPageIndexChanged != null)
            {
                this.CurrentPageIndexChanged.Invoke();
            }
        }

        /// <summary>
        /// 清空work保存的对work的引用。
        /// </summary>
        public void ClearWork()
        {
            if (this.work != null)
            {
                // Removing newly created delegates works because delegates for the same method on
                // the same instance compare equal.
                this.work.PageAdded -= new CbPage(OnPageAdded);
                this.work.PageRemoved -= new CbGeneric<int, bool>(OnPageRemoved);
                this.work.CurrentPageIndexChanged -= new CbGeneric<int, bool>(OnCurrentPageIndexChanged);
                this.work.TagChanged -= new CbGeneric<IWork, int, string, bool>(OnWorkTagChanged);
            }
            this.work = null;
        }

        /// <summary>
        /// 处理删除页的事件。
        /// </summary>  
        private void OnPageRemoved(int pageIndex, bool flag)
        {
            this.NotifyPageCountChanged();
        }
        private void OnPageAdded(Page page, bool flag)
        {
            // The loop runs once. The page ID creator is rebuilt from MaxPageID after each
            // addition, then images are reapplied by page index.
            while (true)
            {
                this.work.PageIDCreator = new DefaultCreator(this.work.MaxPageID);
                this.RefreshBackImages();
                this.NotifyPageCountChanged();
                break;
            }
        }

        private void NotifyPageCountChanged()
        {
            // Needs a bound Work; the panel is shown only when there is more than one page.
            CbGeneric<bool> generic = this.CoursewarePanelVisiable;
            if (generic != null)
            {
                generic(this.work.PageCount > 1);
            }
            if (this.PageCountChanged != null)
            {
                this.PageCountChanged.Invoke();
            }
        }

        #region "Work Chappa"
        private void DownloadCourseware(string curFileName)
        {
            CbGeneric<bool> generic = this.CoursewarePanelVisiable;
            if (generic!=null)
            {
                generic(true);
            }
            this.transferManager.Cancel();
            // The target is the same room folder GetCurrentCoursewareDir returns, so
            // CheckCurCourseware finds the finished file there.
            string xml = this.coursewareRootPath + this.curRoomID + Constants.DownloadFolderEndWithSeperator;
            this.transferManager.StartDownload(xml, new string[] { curFileName });
            // The state becomes Downloading after StartDownload has been called.
            this.SetState(curFileName, CoursewareProcessState.Downloading);
        }

        private void CheckCurCourseware()
        {
            // The outer loop runs once and acts as an if on a bound Work; the try covers the whole
            // load, so a path rejected by GetPathInCurrentCoursewareDir ends in ErrorOccured.
            while (this.work!=null)
            {
                try
                {
                    CurrentCoursewareFileInfo curInfo = new CurrentCoursewareFileInfo(this.work.GetTag(1));
                    // flag is true when this user manages the courseware in tag 1; only then are
                    // pages rebuilt.
                    bool flag = curInfo.ManagerUserID == this.curUsrID;
                    bool flag2 = this.imageManager != null;
                    // Before loading, every page loses its back image and the image manager is
                    // disposed.
                    if (flag2)
                    {
                        foreach (Page page in this.work.Pages)
                        {
                            page.BackImage = null;
                        }
                        this.imageManager.Dispose();
                    }
                    CbGeneric<bool> generic = this.CoursewarePanelVisiable;
                    if (generic!=null)
                    {
                        generic(false);
                    }
                    CbGeneric<bool> generic2 = this.CoursewareUsedChanged;
                    if (generic2!=null)
                    {
                        generic2(curInfo.FileNameOrUrl != null);
                    }
                    bool flag3 = curInfo.FileNameOrUrl == null;
                    // With no courseware, the managing user's Work is reset to one blank page
                    // after a change, the state becomes Idel and CoursewareOpened receives null.
                    while (flag3)
                    {
                        if (this.working && flag)
                        {
                            this.work.Clear(true);
                            this.work.NewPage(true);
                            this.work.SetCurrentPage(0, true);
                        }
                        CbGeneric<string> generic3 = this.CoursewareItemChecked;
                        if (generic3!=null)
                        {
                            generic3(curInfo.FileNameOrUrl);
                        }
                        CbGeneric<bool> generic4 = this.CoursewarePanelVisiable;
                        if (generic4!=null)
                        {
                            generic4(this.work.PageCount > 1);
                        }
                        this.SetState(null, CoursewareProcessState.Idel);
                        if (this.CoursewareOpened != null)
                        {
                            this.CoursewareOpened(null);
                        }
                        return;
                    }
                    // flag4 marks a URL by an http prefix in lower case; a URL is looked up
                    // locally under its last path part.
                    bool flag4 = curInfo.FileNameOrUrl.ToLower().StartsWith("http");
                    string text = curInfo.FileNameOrUrl;
                    bool flag5 = flag4;
                    while (flag5)
                    {
                        text = FileHelper.GetFileNameNoPath(curInfo.FileNameOrUrl);
                        break;
                    }
                    string text2 = this.GetPathInCurrentCoursewareDir(text);
                    bool flag6 = !File.Exists(text2);
                    // A missing file starts a download, by URL or by name, and returns;
                    // OnSynchronizeCompleted calls this method again when it ends.
                    while (flag6)
                    {
                        CbGeneric<bool> generic5 = this.CoursewarePanelVisiable;
                        if (generic5 != null)
                        {
                            generic5(true);
                        }
                        this.transferManager.Cancel();
                        string value = this.coursewareRootPath + this.curRoomID + Constants.DownloadFolderEndWithSeperator;
                        this.SetState(curInfo.FileNameOrUrl, CoursewareProcessState.Downloading);
                        if (flag4)
                        {
                            this.transferManager.StartDownloadUrl(value, curInfo.FileNameOrUrl);
                        }
                        else
                        {
                            this.transferManager.StartDownload(value, new string[] { curInfo.FileNameOrUrl });
                        }
                        return;
                    }
                    List<string> list = new List<string>();
                    // An image file is a one-page courseware; anything else needs its page images
                    // in a folder.
                    bool flag7 = CoursewareFileHelper.IsImage(text2);
                    if (flag7)
                    {
                        list.Add(text2);
                    }
                    else
                    {
                        // The images folder name replaces .swf with Constants.ImagesFolderPostfix;
                        // for example, lesson.swf becomes lesson followed by that postfix.
                        string text3 = this.GetPathInCurrentCoursewareDir(text.Replace(".swf", Constants.ImagesFolderPostfix));
                        bool flag8 = !Directory.Exists(text3);
                        if (flag8)
                        {
                            Directory.CreateDirectory(text3);
                        }
                        List<string> offspringFiles = FileHelper.GetOffspringFiles(text3);
                        // An empty folder means the file is not converted yet: the folder is
                        // removed, conversion starts, and the state becomes ConvertToImage, or
                        // Damaged when Start returns false.
                        bool flag9 = offspringFiles.Count == 0;
                        while (flag9)
                        {
                            CbGeneric<bool> generic6 = this.CoursewarePanelVisiable;
                            if(generic6!=null)
                            {
                                generic6(true);
                            }
                            FileHelper.DeleteDirectory(text3);
                            bool flag10 = this.converter.Start(text2, text3);
                            this.SetState(curInfo.FileNameOrUrl, flag10 ? CoursewareProcessState.ConvertToImage : CoursewareProcessState.Damaged);
                            return;
                        }
                        // Each name from GetOffspringFiles is appended to the folder path, one
                        // page per image, in the order returned.
                        foreach (string path in offspringFiles)
                        {
                            string item = text3 + path;
                            list.Add(item);
                        }
                    }
                    this.SetState(curInfo.FileNameOrUrl, CoursewareProcessState.LoadImages);
                    this.imageManager.Reset(list, this.isLazyLoadCoursewareImage);
                    // The & on two bools gives the same result as &&. Only the managing user,
                    // after a change, rebuilds the pages; for example, four images give four pages
                    // with page 0 current.
                    bool flag11 = this.working & flag;
                    if (flag11)
                    {
                        this.work.Clear(true);
                        for (int i = 0; i < list.Count; i++)
                        {
                            this.work.NewPage(true);
                        }
                        this.work.SetCurrentPage(0, true);
                        this.working = false;
                    }
                    // Images are applied after any rebuild, so new pages receive them.
                    this.RefreshBackImages();
                    CbGeneric<string> generic7 = this.CoursewareItemChecked;
                    if (generic7!=null)
                    {
                        generic7(curInfo.FileNameOrUrl);
                    }
                    CbGeneric<bool> generic8 = this.CoursewarePanelVisiable;
                    if (generic8!=null)
                    {
                        generic8(list.Count > 1);
                    }
                    this.SetState(curInfo.FileNameOrUrl, CoursewareProcessState.Idel);
                    if (this.CoursewareOpened != null)
                    {
                        this.CoursewareOpened(curInfo.FileNameOrUrl);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported through ErrorOccured, and the state is left
                    // unchanged.
                    this.logger.Log(ex, "SwitchCourseware", ErrorLevel.Standard);
                    CbGeneric<string> generic2 = this.ErrorOccured;
                    if (generic2 != null)
                    {
                        generic2("课件访问出错：" + ex.Message);
                    }
                }
                break;
            }
        }

        #endregion

        #region "Tool Function"

        /// <summary>
        /// 获取当前课件的所在目录。
        /// </summary>
        /// <returns>null表示不存在。</returns>
        public string GetCurrentCoursewareDir()
        {
            if (this.work == null)
            {
                return null;
            }
            // The room folder is the root path, the room ID and a separator, the folder the
            // downloads go to. The folder is created when it is missing.
            string strpath = this.coursewareRootPath + this.curRoomID + Constants.DownloadFolderEndWithSeperator;
            if (!Directory.Exists(strpath))
            {
                Directory.CreateDirectory(strpath);
            }
            return strpath;
        }

        /// <summary>
        /// 获取课件项集合。
        /// </summary>
        /// <returns>null-未设置Work</returns>
        public List<CoursewareItem> GetCoursewares()
        {
            while (true)
            {
                if (this.work == null)
                {
                    break;
                }
                string tag = this.work.GetTag(0);
                List<CoursewareItem> result;
                // Returns null when tag 0 is unset, just as when no Work is bound.
                while (tag == null)
                {
                    result = null;
                    return result;
                }
                Coursewares coursewares = Coursewares.Deserialize(tag);
                // A new list is returned, so a caller changing it does not alter the deserialized
                // Coursewares.
                result = new List<CoursewareItem>(coursewares.Items);
                return result;
            }
            return null;
        }

        /// <summary>
        /// 删除本地的课件文件及其图片目录。
        /// </summary>
        /// <param name="fileName">课件的文件名。</param>
        private void DeleteLocalCourseware(string fileName)
        {
            // The file path is checked before the file is deleted, and the images path before the
            // folder is, so a name that leaves the room folder throws at that step.
            string value = this.GetPathInCurrentCoursewareDir(fileName);
            FileHelper.DeleteFile(value);
            string value2 = this.GetPathInCurrentCoursewareDir(fileName.Replace(".swf", Constants.ImagesFolderPostfix));
            FileHelper.DeleteDirectory(value2);
        }

        /// <summary>
        /// 获取当前课件目录下指定名称的路径，该路径必须位于当前课件目录之内。
        /// </summary>
        private string GetPathInCurrentCoursewareDir(string relativePath)
        {
            string dir = this.GetCurrentCoursewareDir();
            string path = dir + relativePath;
            string baseFull = Path.GetFullPath(dir);
            string full = Path.GetFullPath(path);
            // Compares fully resolved paths case-insensitively. ..\x.ppt resolves beside the room
            // folder, fails the prefix test and throws, while a plain name such as a.ppt returns
            // the folder plus that name.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("课件路径无效：" + relativePath);
            }
            return path;
        }

        /// <summary>
        /// 为各页附上相应的课件图片，懒加载时只加载当前页。
        /// </summary>
        private void RefreshBackImages()
        {
            if (this.imageManager == null)
            {
                return;
            }
            for (int i = 0; i < this.work.PageCount; i++)
            {
                Page page = this.work.GetPage(i);
                // With lazy loading every page is cleared and only the current index is fetched;
                // otherwise each page gets the image at its own index.
                if (this.isLazyLoadCoursewareImage)
                {
                    page.BackImage = null;
                    if (i == this.work.CurrentPageIndex)
                    {
                        SoltadexImage currentImage = this.imageManager.GetCoursewareImage(i);
                        this.work.CurrentPage.BackImage = currentImage;
                    }
                }
                else
                {
                    SoltadexImage coursewareImage = this.imageManager.GetCoursewareImage(i);
                    page.BackImage = coursewareImage;
                }
            }
            // The boundary tracks the current page's image plus 20 pixels on each axis.
            if (this.AutoAdaptiveCoursewareImageSize && this.work.CurrentPage != null)
            {
                SoltadexImage soltadexImage = this.work.CurrentPage.BackImage;
                if (soltadexImage != null)
                {
                    this.work.Boundary = new Rectangle?(new Rectangle(0, 0, soltadexImage.Size.Width + 20, soltadexImage.Size.Height + 20));
                }
            }
            CbGeneric cbGeneric = this.ViewEditorNeedRefresh;
            if (cbGeneric != null)
            {
                cbGeneric();
            }
        }
        #endregion
        
        #region "Event Trigger"
        //引起Page计数改变的事件.
        /// <summary>
        /// 当作演示的页数改变后触发.
        /// </summary>
        public event CbGeneric CurrentPageIndexChanged;

        /// <summary>
        /// 当页总数改变时.
        /// </summary>
        public event CbGeneric PageCountChanged;

        /// <summary>
        /// 获取页的总数量.
        /// </summary>
        public int PageCount
        {
            get
            {
                while (true)
                {
                    // Returns 0 when no Work is bound.
                    if (this.work==null)
                    {
                        break;
                    }
                    int pageCount = this.work.PageCount;
                    return pageCount;
                }
                return 0;
            }
        }


        /// <summary>
        /// 获取或设置Work当前的页Index.
        /// </summary>
        public int CurrentPageIndex
        {
            get
            {
                // Returns -1 when no Work is bound.
                while (this.work == null)
                {
                    return -1;
                }
                    return this.work.CurrentPageIndex;
            }
            set
            {
                // Clamps before moving: with 6 pages, 10 becomes 5 and -2 becomes 0; with no pages
                // the value ends as 0; without a Work nothing happens.
                while (this.work!=null)
                {
                    bool flag2 = value > this.work.PageCount - 1;
                    if (flag2)
                    {
                        value = this.work.PageCount - 1;
                    }
                    bool flag = value < 0;
                    if (flag)
                    {
                        value = 0;
                    }
                    this.work.SetCurrentPage(value, true);
                    break;
                }
            }
        }
        #endregion
    }
}
