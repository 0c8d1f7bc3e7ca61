/*
 * Keeps a whiteboard Work's background images in step with the courseware named in its tags. Tag 0
 * holds the serialized courseware list, and tag 1 holds the current file name or URL with its
 * managing user. Opening and closing only write tag 1. When the Work raises TagChanged,
 * OnWorkTagChanged calls LoadCurrentCourseware. That method loads page images, or starts a
 * download or an image conversion whose completion handler calls it again. Initialize must run
 * once before SetWork binds a Work, and most courseware actions return early while no Work is
 * bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic.Widget;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using Resources;

namespace SOLTADEX.Passive.WhiteBoard
{
    public class CoursewareController : IPageController
    {
        /// <summary>
        /// View handed to the transfer manager when SetWork initializes it for a room.
        /// </summary>
        private SOLTADEX.CoursewareTransfer.Passive.ICoursewareTransferView transferView;

        /// <summary>
        /// Downloads and uploads courseware files; Initialize wires its SynchronizeCompleted to
        /// OnSynchronizeCompleted.
        /// </summary>
        private SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager transferManager;

        /// <summary>
        /// Turns non-image courseware into a folder of page images; its ConvertCompleted leads back
        /// to LoadCurrentCourseware.
        /// </summary>
        private ImageConvertManager imageConvertManager;

        /// <summary>
        /// Root folder; GetCurrentCoursewareDir combines it with the room ID to get the room's
        /// courseware folder.
        /// </summary>
        private string coursewareRootPath;

        /// <summary>
        /// Supplies one image per page index; when null, page changes and ApplyCoursewareImages
        /// skip all image work.
        /// </summary>
        private ICoursewareImageManager coursewareImageManager;

        /// <summary>
        /// Compared with the managing user recorded in tag 1; only that user rebuilds the Work's
        /// pages during a load.
        /// </summary>
        private string currentUserID;

        private IImageConverterFactory imageConverterFactory;

        private ESBasic.Loggers.IAgileLogger logger;

        /// <summary>
        /// Bound Work; null until SetWork and again after ClearWork.
        /// </summary>
        private SOLTADEX.Paint.Work work;

        private string roomID;

        /// <summary>
        /// Set when tag 1 changes so the next load may rebuild pages; cleared only after a
        /// courseware's pages are rebuilt.
        /// </summary>
        private bool currentCoursewareChanged;

        private bool autoAdaptiveCoursewareImageSize;

        /// <summary>
        /// When true only the current page holds an image, and the previous page's image is
        /// released on each page change.
        /// </summary>
        private bool lazyLoadCoursewareImage;

        /// <summary>
        /// Last state passed to SetState, exposed through State.
        /// </summary>
        private CoursewareProcessState state;

        /// <summary>
        /// Makes Initialize run once; later calls are ignored and keep the first arguments.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// 课件处理状态改变时触发。
        /// </summary>
        public event CbGeneric<string, CoursewareProcessState> StateChanged;

        /// <summary>
        /// 课件成功切换时触发，如果课件来自网络路径，则传入网络路径；如果课件来自本地文件，传入本地文件的文件名；如果课件为空（即清除课件），传入null。
        /// </summary>
        public event CbGeneric<string> CoursewareOpened;

        /// <summary>
        /// 课件处理出错时触发。
        /// </summary>
        public event CbGeneric<string> ErrorOccured;

        /// <summary>
        /// 课件状态重置时触发。
        /// </summary>
        public event CbGeneric StateReset;

        /// <summary>
        /// 显示/隐藏等待动画时触发。
        /// </summary>
        public event CbGeneric<bool> WaitCursorToShow;

        /// <summary>
        /// 图片显示/隐藏状态改变时触发。
        /// </summary>
        public event CbGeneric<bool> CoursewarePanelVisiable;

        /// <summary>
        /// 编辑控件需要刷新时触发。
        /// </summary>
        public event CbGeneric ViewEditorNeedRefresh;

        /// <summary>
        /// 是否使用课件改变时触发。
        /// </summary>
        public event CbGeneric<bool> CoursewareUsedChanged;

        /// <summary>
        /// 课件选择菜单项时触发。
        /// </summary>
        public event CbGeneric<string> CoursewareItemChecked;

        /// <summary>
        /// 课件子菜单需要重新填充内容时触发。
        /// </summary>
        public event CbGeneric CoursewareSubMenuItemNeedReload;

        /// <summary>
        /// 当前页索引改变时触发。
        /// </summary>
        public event CbGeneric CurrentPageIndexChanged;

        public event CbGeneric PageCountChanged;

        public bool AutoAdaptiveCoursewareImageSize
        {
            get
            {
                return this.autoAdaptiveCoursewareImageSize;
            }
            set
            {
                this.autoAdaptiveCoursewareImageSize = value;
            }
        }

        public bool LazyLoadCoursewareImage
        {
            set
            {
                this.lazyLoadCoursewareImage = value;
            }
        }

        public CoursewareProcessState State
        {
            get
            {
                return this.state;
            }
        }

        /// <summary>
        /// True whenever tag 1 holds any value, whether or not that value names a file.
        /// </summary>
        public bool CoursewareUsed
        {
            get
            {
                if (this.work == null)
                {
                    return false;
                }
                return this.work.GetTag(1) != null;
            }
        }

        public int PageCount
        {
            get
            {
                if (this.work == null)
                {
                    return 0;
                }
                return this.work.PageCount;
            }
        }

        public int CurrentPageIndex
        {
            get
            {
                if (this.work == null)
                {
                    return -1;
                }
                return this.work.CurrentPageIndex;
            }
            // Clamps into the valid range before moving: with 5 pages, 9 becomes 4 and -3 becomes
            // 0; with no pages any value ends as 0; without a Work nothing happens.
            set
            {
                if (this.work == null)
                {
                    return;
                }
                if (value > this.work.PageCount - 1)
                {
                    value = this.work.PageCount - 1;
                }
                if (value < 0)
                {
                    value = 0;
                }
                this.work.SetCurrentPage(value, true);
            }
        }

        /// <summary>
        /// The state is stored before StateChanged fires, so handlers reading State already see the
        /// new value.
        /// </summary>
        private void SetState(string fileName, CoursewareProcessState processState)
        {
            this.state = processState;
            this.StateChanged?.Invoke(fileName, processState);
        }

        /// <param name="coursewareRootPath">课件使用的根目录。</param>
        public void Initialize(string coursewareRootPath, SOLTADEX.CoursewareTransfer.Passive.ICoursewareTransferView view, IImageConvertPanel panel, ICoursewareImageManager mgr, IImageConverterFactory factory, ESBasic.Loggers.IAgileLogger logger)
        {
            // A second call returns here, so the transfer and conversion handlers are never
            // subscribed twice.
            if (this.initialized)
            {
                return;
            }
            this.coursewareRootPath = coursewareRootPath;
            this.transferView = view;
            this.coursewareImageManager = mgr;
            // A null factory is replaced by EmptyImageConverterFactory, so imageConvertManager
            // always receives a factory.
            this.imageConverterFactory = (factory ?? new EmptyImageConverterFactory());
            this.logger = logger;
            // BeforInitialize runs once here; the room-specific Initialize of the transfer manager
            // happens later, in SetWork.
            this.transferManager.BeforInitialize();
            this.transferManager.SynchronizeCompleted += this.OnSynchronizeCompleted;
            this.imageConvertManager.Initialzie(panel, this.imageConverterFactory, this.logger);
            this.imageConvertManager.ConvertCompleted += this.OnConvertCompleted;
            this.initialized = true;
        }

        /// <summary>
        /// A failed conversion marks the file Damaged; a successful one reruns
        /// LoadCurrentCourseware, which now finds the images folder filled.
        /// </summary>
        private void OnConvertCompleted(string fileName, bool succeed)
        {
            if (!succeed)
            {
                SetState(fileName, CoursewareProcessState.Damaged);
                return;
            }
            LoadCurrentCourseware();
        }

        /// <summary>
        /// 删除一个课件。
        /// </summary>
        public void DeleteCourseware(string coursewareFileName)
        {
            if (work == null)
            {
                return;
            }
            // The courseware now open cannot be deleted; the match is against the exact name or
            // URL stored in tag 1.
            CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(work.GetTag(1));
            if (currentCoursewareFileInfo.FileNameOrUrl == coursewareFileName)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(11450));
            }
            // Local files go first, so they are removed even when tag 0 is null and the list is
            // left untouched.
            DeleteLocalFiles(coursewareFileName);
            string text = work.GetTag(0);
            if (text == null)
            {
                return;
            }
            Coursewares coursewares = Coursewares.Deserialize(text);
            List<CoursewareItem> list = new List<CoursewareItem>();
            // Every entry whose FileName matches is dropped, duplicates included; the rest keep
            // their order and the rebuilt list replaces tag 0.
            for (int i = 0; i < coursewares.Items.Count; i++)
            {
                if (coursewares.Items[i].FileName != coursewareFileName)
                {
                    list.Add(coursewares.Items[i]);
                }
            }
            Coursewares coursewares2 = new Coursewares(list);
            string value = coursewares2.Serialize();
            work.SetTag(0, value);
        }

        /// <summary>
        /// 关闭当前课件。
        /// </summary>
        public void CloseCurrentCourseware()
        {
            if (work == null)
            {
                return;
            }
            // Records no file but this user as manager; once loaded after the change, the managing
            // user's Work is reset to one blank page.
            CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(null, currentUserID);
            work.SetTag(1, currentCoursewareFileInfo.ToTagString());
            StateReset?.Invoke();
        }

        /// <summary>
        /// 打开一个指定的课件。
        /// </summary>
        public void OpenCourseware(string coursewareFileName)
        {
            if (work == null)
            {
                return;
            }
            try
            {
                // StateReset fires before the tag is written, so the view is reset before any load
                // the tag change triggers.
                StateReset?.Invoke();
                // A null name takes the same path as closing; both branches only write tag 1, and
                // loading happens in OnWorkTagChanged.
                if (coursewareFileName == null)
                {
                    CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(null, currentUserID);
                    work.SetTag(1, currentCoursewareFileInfo.ToTagString());
                }
                else
                {
                    CurrentCoursewareFileInfo currentCoursewareFileInfo2 = new CurrentCoursewareFileInfo(coursewareFileName, currentUserID);
                    work.SetTag(1, currentCoursewareFileInfo2.ToTagString());
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex, ResourceStringDecoder.DecodeResourceString(11510), ErrorLevel.Standard);
                ErrorOccured?.Invoke(ResourceStringDecoder.DecodeResourceString(11594) + ex.Message);
            }
        }

        /// <summary>
        /// 打开一个网络课件。
        /// </summary>
        /// <param name="coursewareUrl"></param>
        public void OpenCoursewareFromUrl(string coursewareUrl)
        {
            if (work == null)
            {
                return;
            }
            // The URL must start, compared in lower case, with the decoded prefix; a null or empty
            // URL throws the same exception.
            if (string.IsNullOrEmpty(coursewareUrl) || !coursewareUrl.ToLower().StartsWith(ResourceStringDecoder.DecodeResourceString(11612)))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(11624));
            }
            CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(coursewareUrl, currentUserID);
            work.SetTag(1, currentCoursewareFileInfo.ToTagString());
        }

        /// <summary>
        /// 重新下载当前课件。
        /// </summary>
        public void RedownloadCurrentCourseware()
        {
            if (work == null)
            {
                return;
            }
            CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(work.GetTag(1));
            if (currentCoursewareFileInfo.FileNameOrUrl == null)
            {
                return;
            }
            // A URL is kept locally under the name FileHelper.GetFileNameNoPath takes from it,
            // while local courseware keeps its own name.
            bool isUrl = currentCoursewareFileInfo.FileNameOrUrl.ToLower().StartsWith(ResourceStringDecoder.DecodeResourceString(11612));
            string fileName = isUrl ? FileHelper.GetFileNameNoPath(currentCoursewareFileInfo.FileNameOrUrl) : currentCoursewareFileInfo.FileNameOrUrl;
            // A name that resolves outside the room folder stops here, before anything is reset or
            // deleted.
            if (!IsInsideCoursewareDir($"{GetCurrentCoursewareDir()}{fileName}"))
            {
                return;
            }
            StateReset?.Invoke();
            DeleteLocalFiles(fileName);
            if (isUrl)
            {
                CoursewarePanelVisiable?.Invoke(true);
                // A running transfer is cancelled first; the state becomes Downloading before the
                // URL download starts, and completion arrives in OnSynchronizeCompleted.
                transferManager.Cancel();
                string str = $"{coursewareRootPath}{roomID}{ResourceStringDecoder.DecodeResourceString(11688)}";
                SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.Downloading);
                transferManager.StartDownloadUrl(str, currentCoursewareFileInfo.FileNameOrUrl);
                return;
            }
            // Local courseware is fetched again by name through DownloadCourseware.
            DownloadCourseware(currentCoursewareFileInfo.FileNameOrUrl);
        }

        /// <summary>
        /// Transfers that are not downloads are ignored; a failed download marks the file Damaged
        /// and a successful one reruns LoadCurrentCourseware, which now finds the file.
        /// </summary>
        private void OnSynchronizeCompleted(string fileName, bool isDownload, bool succeed)
        {
            if (!isDownload)
            {
                return;
            }
            if (!succeed)
            {
                SetState(fileName, CoursewareProcessState.Damaged);
                return;
            }
            LoadCurrentCourseware();
        }

        /// <summary>
        /// Wraps the single path in an array; unlike the other actions it does not check for a
        /// bound Work.
        /// </summary>
        public void StartUploadCourseware(string filePath)
        {
            transferManager.StartUpload(new string[1]
            {
                filePath
            });
        }

        /// <summary>
        /// 设置白板画图组件对象。
        /// </summary>
        public void SetWork(string curUserID, string roomID, SOLTADEX.Paint.Work work)
        {
            // Unsubscribes from any previous Work first, so its events no longer reach this
            // controller.
            this.ClearWork();
            // Binding a Work is not a courseware change, so the first load does not rebuild pages.
            this.currentCoursewareChanged = false;
            this.currentUserID = curUserID;
            this.roomID = roomID;
            this.work = work;
            // The transfer manager is reinitialized for each room with the path
            // Paths.PathResolver.IZ94PH3QVSH returns for the room ID.
            string text = Paths.PathResolver.IZ94PH3QVSH(this.roomID);
            this.transferManager.Initialize(this.roomID, text, this.transferView);
            this.work.PageAdded += this.OnWorkPageAdded;
            this.work.PageRemoved += this.OnWorkPageRemoved;
            this.work.CurrentPageIndexChanged += this.OnWorkCurrentPageIndexChanged;
            this.work.TagChanged += this.OnWorkTagChanged;
            this.CoursewareSubMenuItemNeedReload?.Invoke();
            // The work field must already be assigned, because NotifyPageCountChanged reads its
            // PageCount.
            NotifyPageCountChanged();
            this.CoursewarePanelVisiable?.Invoke(this.work.PageCount > 1);
            // Loads whatever tag 1 already records, so courseware already set in the Work is shown
            // at once.
            LoadCurrentCourseware();
        }

        private void OnWorkCurrentPageIndexChanged(int pageIndex, bool byRemote)
        {
            if (coursewareImageManager != null)
            {
                if (lazyLoadCoursewareImage)
                {
                    WaitCursorToShow?.Invoke(true);
                    Page page = null;
                    SoltadexImage preImage = null;
                    // With lazy loading only one page holds an image: the previous page's image is
                    // disposed if its Target is IDisposable, then detached before the new page's
                    // image is fetched.
                    if (work.PreCurrentPageIndex >= 0)
                    {
                        page = work.GetPage(work.PreCurrentPageIndex);
                        preImage = (page != null) ? page.BackImage : null;
                    }
                    if (preImage != null)
                    {
                        IDisposable disposable = preImage.Target as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    if (page != null)
                    {
                        page.BackImage = null;
                    }
                    work.CurrentPage.BackImage = coursewareImageManager.GetCoursewareImage(pageIndex);
                    WaitCursorToShow?.Invoke(false);
                }
                // The boundary is the image size plus 20 on each axis: an 800x600 image gives a
                // 820x620 rectangle at the origin.
                if (autoAdaptiveCoursewareImageSize)
                {
                    SoltadexImage backImage = work.CurrentPage.BackImage;
                    if (backImage != null)
                    {
                        work.Boundary = new System.Drawing.Rectangle(0, 0, backImage.Size.Width + 20, backImage.Size.Height + 20);
                    }
                }
                ViewEditorNeedRefresh?.Invoke();
            }
            // Raised even when no image manager is set.
            CurrentPageIndexChanged?.Invoke();
        }

        public void ClearWork()
        {
            // Detaches the four handlers SetWork attached; with no Work it only clears the field.
            if (work != null)
            {
                work.PageAdded -= this.OnWorkPageAdded;
                work.PageRemoved -= this.OnWorkPageRemoved;
                work.CurrentPageIndexChanged -= this.OnWorkCurrentPageIndexChanged;
                work.TagChanged -= this.OnWorkTagChanged;
            }
            work = null;
        }

        private void OnWorkPageRemoved(int pageIndex, bool byRemote)
        {
            NotifyPageCountChanged();
        }

        private void OnWorkPageAdded(Page page, bool byRemote)
        {
            // The page ID creator is rebuilt from MaxPageID after each addition; images are then
            // reapplied so the new page gets the image at its index.
            work.PageIDCreator = new ESBasic.ObjectManagement.DefaultCreator(work.MaxPageID);
            ApplyCoursewareImages();
            NotifyPageCountChanged();
        }

        private void NotifyPageCountChanged()
        {
            // Needs a bound Work; the panel is shown only when there is more than one page.
            CoursewarePanelVisiable?.Invoke(work.PageCount > 1);
            PageCountChanged?.Invoke();
        }

        private void DownloadCourseware(string fileName)
        {
            CoursewarePanelVisiable?.Invoke(true);
            // Any running transfer is cancelled first; the target is the root, room ID and a
            // decoded suffix, and the state is set after StartDownload is called.
            transferManager.Cancel();
            string str = $"{coursewareRootPath}{roomID}{ResourceStringDecoder.DecodeResourceString(11688)}";
            transferManager.StartDownload(str, new string[1]
            {
                fileName
            });
            SetState(fileName, CoursewareProcessState.Downloading);
        }

        private void OnWorkTagChanged(IWork sender, int tagIndex, string tag, bool byRemote)
        {
            try
            {
                // Tag 0 is the courseware list: the menu is reloaded, and each top-level file in
                // the room folder that the list does not contain is deleted with its images
                // folder.
                if (tagIndex == 0)
                {
                    CoursewareSubMenuItemNeedReload?.Invoke();
                    string text = tag;
                    Coursewares coursewares = Coursewares.Deserialize(text);
                    string currentCoursewareDir = GetCurrentCoursewareDir();
                    if (Directory.Exists(currentCoursewareDir))
                    {
                        // Names are collected first and deleted afterwards, so the folder is not
                        // changed while it is being listed.
                        List<string> list = new List<string>();
                        DirectoryInfo directoryInfo = new DirectoryInfo(currentCoursewareDir);
                        FileInfo[] files = directoryInfo.GetFiles();
                        foreach (FileInfo fileInfo in files)
                        {
                            list.Add(fileInfo.Name);
                        }
                        foreach (string item in list)
                        {
                            if (!coursewares.Contains(item))
                            {
                                DeleteLocalFiles(item);
                            }
                        }
                    }
                }
                else if (tagIndex == 1)
                {
                    // Tag 1 names the current courseware; marking it changed lets the managing
                    // user rebuild pages during the load.
                    currentCoursewareChanged = true;
                    LoadCurrentCourseware();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; ErrorOccured is not raised from here.
                logger.Log(ex, ResourceStringDecoder.DecodeResourceString(11694), ErrorLevel.Standard);
            }
        }

        public string GetCurrentCoursewareDir()
        {
            // Returns null without a Work; otherwise it creates the room folder on demand, so
            // callers can rely on it existing.
            if (work == null)
            {
                return null;
            }
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(11834), coursewareRootPath, roomID);
            if (!Directory.Exists(text))
            {
                Directory.CreateDirectory(text);
            }
            return text;
        }

        /// <summary>
        /// 返回课件列表，包含每个课件的课件名和是否已经下载。
        /// </summary>
        public List<CoursewareItem> GetCoursewares()
        {
            if (work == null)
            {
                return null;
            }
            string text = work.GetTag(0);
            if (text == null)
            {
                return null;
            }
            Coursewares coursewares = Coursewares.Deserialize(text);
            // Items is returned by cast, so the caller gets that collection object itself rather
            // than a copy.
            return (List<CoursewareItem>)coursewares.Items;
        }

        private void DeleteLocalFiles(string fileName)
        {
            string text = $"{GetCurrentCoursewareDir()}{fileName}";
            // The images folder path is the file name with one decoded substring replaced by
            // another, formatted under the room folder with the same format string
            // GetCurrentCoursewareDir uses.
            string text2 = string.Format(ResourceStringDecoder.DecodeResourceString(11834), GetCurrentCoursewareDir(), fileName.Replace(ResourceStringDecoder.DecodeResourceString(11852), ResourceStringDecoder.DecodeResourceString(10022)));
            // If either the file path or the images path resolves outside the room folder, nothing
            // is deleted.
            if (!IsInsideCoursewareDir(text) || !IsInsideCoursewareDir(text2))
            {
                return;
            }
            FileHelper.DeleteFile(text);
            FileHelper.DeleteDirectory(text2);
        }

        private bool IsInsideCoursewareDir(string path)
        {
            string baseDir = Path.GetFullPath(GetCurrentCoursewareDir());
            // A trailing separator is added so that a sibling folder whose name merely starts with
            // the same text does not count as inside.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The path must be strictly longer than the base, so the room folder itself is
            // rejected. For example, with base C:\cw\r1\, C:\cw\r1\a.ppt passes, but
            // C:\cw\r1\..\a.ppt resolves to C:\cw\a.ppt and fails.
            return fullPath.Length > baseDir.Length && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private void LoadCurrentCourseware()
        {
            if (work == null)
            {
                return;
            }
            try
            {
                CurrentCoursewareFileInfo currentCoursewareFileInfo = new CurrentCoursewareFileInfo(work.GetTag(1));
                // flag is true when this user manages the courseware in tag 1; only then are the
                // Work's pages cleared and rebuilt.
                bool flag = currentCoursewareFileInfo.ManagerUserID == currentUserID;
                // All back images are detached and the image manager is disposed before anything
                // new is loaded.
                if (coursewareImageManager != null)
                {
                    foreach (Page page in work.Pages)
                    {
                        page.BackImage = null;
                    }
                    coursewareImageManager.Dispose();
                }
                CoursewarePanelVisiable?.Invoke(false);
                CoursewareUsedChanged?.Invoke(currentCoursewareFileInfo.FileNameOrUrl != null);
                // With no courseware, the managing user's Work is reset to one blank page after a
                // change, the state becomes Idel and CoursewareOpened receives null.
                if (currentCoursewareFileInfo.FileNameOrUrl == null)
                {
                    if (currentCoursewareChanged && flag)
                    {
                        work.Clear(true);
                        work.NewPage(true);
                        work.SetCurrentPage(0, true);
                    }
                    CoursewareItemChecked?.Invoke(currentCoursewareFileInfo.FileNameOrUrl);
                    CoursewarePanelVisiable?.Invoke(work.PageCount > 1);
                    SetState(null, CoursewareProcessState.Idel);
                    CoursewareOpened?.Invoke(null);
                    return;
                }
                // flag2 marks a URL by the same decoded prefix OpenCoursewareFromUrl checks; a URL
                // is looked up locally under its last path part.
                bool flag2 = currentCoursewareFileInfo.FileNameOrUrl.ToLower().StartsWith(ResourceStringDecoder.DecodeResourceString(11612));
                string fileName = currentCoursewareFileInfo.FileNameOrUrl;
                string path = $"{GetCurrentCoursewareDir()}{currentCoursewareFileInfo.FileNameOrUrl}";
                if (flag2)
                {
                    fileName = FileHelper.GetFileNameNoPath(currentCoursewareFileInfo.FileNameOrUrl);
                    path = GetCurrentCoursewareDir() + fileName;
                }
                // A name that escapes the room folder is marked Damaged instead of being read or
                // downloaded.
                if (!IsInsideCoursewareDir(path))
                {
                    SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.Damaged);
                    return;
                }
                // A missing file starts a download, by URL or by name, and returns;
                // OnSynchronizeCompleted calls this method again when the download ends.
                if (!File.Exists(path))
                {
                    CoursewarePanelVisiable?.Invoke(true);
                    transferManager.Cancel();
                    string str = $"{coursewareRootPath}{roomID}{ResourceStringDecoder.DecodeResourceString(11688)}";
                    SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.Downloading);
                    if (flag2)
                    {
                        transferManager.StartDownloadUrl(str, currentCoursewareFileInfo.FileNameOrUrl);
                    }
                    else
                    {
                        transferManager.StartDownload(str, new string[1]
                        {
                            currentCoursewareFileInfo.FileNameOrUrl
                        });
                    }
                    return;
                }
                List<string> list = new List<string>();
                // An image file becomes a one-page courseware; any other file needs a folder of
                // converted page images.
                bool flag3 = CoursewareFileHelper.IsImage(path);
                if (flag3)
                {
                    list.Add(path);
                }
                else
                {
                    string imageDir = string.Format(ResourceStringDecoder.DecodeResourceString(11834), GetCurrentCoursewareDir(), fileName.Replace(ResourceStringDecoder.DecodeResourceString(11852), ResourceStringDecoder.DecodeResourceString(10022)));
                    if (!IsInsideCoursewareDir(imageDir))
                    {
                        SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.Damaged);
                        return;
                    }
                    if (!Directory.Exists(imageDir))
                    {
                        Directory.CreateDirectory(imageDir);
                    }
                    List<string> offspringFiles = FileHelper.GetOffspringFiles(imageDir);
                    // An empty images folder means the file is not converted yet: the folder just
                    // created is deleted, conversion starts, and the state becomes Converting, or
                    // Idel if Start returns false; OnConvertCompleted reloads afterwards.
                    if (offspringFiles.Count == 0)
                    {
                        CoursewarePanelVisiable?.Invoke(true);
                        FileHelper.DeleteDirectory(imageDir);
                        bool flag4 = imageConvertManager.Start(path, imageDir);
                        SetState(currentCoursewareFileInfo.FileNameOrUrl, flag4 ? CoursewareProcessState.Converting : CoursewareProcessState.Idel);
                        return;
                    }
                    // Each name GetOffspringFiles returns is appended to the folder path, giving
                    // one page per image in the order returned.
                    foreach (string item in offspringFiles)
                    {
                        list.Add(imageDir + item);
                    }
                }
                SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.LoadImages);
                coursewareImageManager.Reset(list, lazyLoadCoursewareImage);
                // Only the managing user, after a change, rebuilds the Work with one page per
                // image; for example, three images give three pages with page 0 current. Other
                // users keep their pages.
                if (currentCoursewareChanged && flag)
                {
                    work.Clear(true);
                    for (int k = 0; k < list.Count; k++)
                    {
                        work.NewPage(true);
                    }
                    work.SetCurrentPage(0, true);
                    currentCoursewareChanged = false;
                }
                // Images are applied after any rebuild, so new pages receive them.
                ApplyCoursewareImages();
                CoursewareItemChecked?.Invoke(currentCoursewareFileInfo.FileNameOrUrl);
                CoursewarePanelVisiable?.Invoke(list.Count > 1);
                SetState(currentCoursewareFileInfo.FileNameOrUrl, CoursewareProcessState.Idel);
                CoursewareOpened?.Invoke(currentCoursewareFileInfo.FileNameOrUrl);
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported through ErrorOccured, and the state is left
                // as it was.
                logger.Log(ex, ResourceStringDecoder.DecodeResourceString(11858), ErrorLevel.Standard);
                ErrorOccured?.Invoke(ResourceStringDecoder.DecodeResourceString(11942) + ex.Message);
            }
        }

        private void ApplyCoursewareImages()
        {
            if (coursewareImageManager == null)
            {
                return;
            }
            for (int num = 0; num < work.PageCount; num++)
            {
                Page page = work.GetPage(num);
                // With lazy loading every page is cleared and only the current page's image is
                // fetched; otherwise each page gets the image at its own index.
                if (lazyLoadCoursewareImage)
                {
                    page.BackImage = null;
                    if (num == work.CurrentPageIndex)
                    {
                        work.CurrentPage.BackImage = coursewareImageManager.GetCoursewareImage(num);
                    }
                }
                else
                {
                    page.BackImage = coursewareImageManager.GetCoursewareImage(num);
                }
            }
            // The boundary follows the current page's image plus 20 pixels on each axis, as in the
            // page-change handler.
            if (autoAdaptiveCoursewareImageSize && work.CurrentPage != null)
            {
                SoltadexImage backImage = work.CurrentPage.BackImage;
                if (backImage != null)
                {
                    work.Boundary = new System.Drawing.Rectangle(0, 0, backImage.Size.Width + 20, backImage.Size.Height + 20);
                }
            }
            ViewEditorNeedRefresh?.Invoke();
        }
    }
}
