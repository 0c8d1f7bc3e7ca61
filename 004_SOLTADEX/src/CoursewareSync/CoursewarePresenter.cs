/*
 * Keeps one whiteboard work's courseware in step with the work's tags: tag 0 holds the serialized
 * courseware list and tag 1 holds the current courseware with the user who set it. Changes to tag
 * 1 run a staged pipeline. A missing file is downloaded through the transfer manager, a non-image
 * file is converted to images through the convert manager, and the images become page backgrounds.
 * Each stage returns early and resumes when the manager's completion callback calls
 * RefreshDisplayWithCurrentCourseware again. Configure must run before Initialize, because
 * Initialize hands the panel and logger to the transfer view. Progress goes out through
 * processStateChanged, a finished load through LoadCourseOverAction4WB, and background updates
 * through pageChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
using ImageManagement;
using ImageConversion;
using Naming;
using CoursewareTransferUi;
using Resources;
using Transfer;

namespace CoursewareSync
{
    internal class CoursewarePresenter
    {
        #region 变量
        private IAgileLogger logger;
        /// <summary>
        /// Courseware root read once in the constructor; the local folder for a board is this root,
        /// then whiteBoardTag, then a separator.
        /// </summary>
        private string directorRootPath;
        /// <summary>
        /// Null before Initialize and after ReleaseWhiteBoard; most public and internal methods
        /// return early while it is null.
        /// </summary>
        private Work localWork;
        private string whiteBoardTag;
        private string userID;

        private SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager coursewareTransferMgr;
        private ImageConvertManager imageConvertMgr;
        /// <summary>
        /// Holds the images of the loaded courseware; it is disposed before every reload and
        /// refilled by Reset.
        /// </summary>
        private CoursewareImageLoader courseware_canvas;
        private IImageConverterFactory imageConvertFactory;
        /// <summary>
        /// Set only by Configure; every message box and the transfer view depend on it.
        /// </summary>
        private ImageConvertPanel context4Ctrl;

        /// <summary>
        /// Picks which of two message texts UploadFile and ReportUnsupportedFile show.
        /// </summary>
        private bool isOffice;
        /// <summary>
        /// Set by any change to tag 1 and cleared once the pages have been rebuilt for the new
        /// courseware, so that only the first load after a switch resets the pages.
        /// </summary>
        private bool isCourseDeleted;
        private CoursewareProcessState processState;

        /// <summary>
        /// Called with the board tag, the file name or URL (null when idle), and the new state.
        /// </summary>
        private CbGeneric<string, string, CoursewareProcessState> processStateChanged;
        private CbGeneric<string, string> LoadCourseOverAction4WB;
        private CbGeneric<string> pageChanged;

        /// <summary>
        /// Makes Configure one-shot so its handlers are attached only once.
        /// </summary>
        private bool isBuilded;
        private bool isReady;
        /// <summary>
        /// When true, only the current page receives its courseware background.
        /// </summary>
        private bool isLocked;
        private bool isPreviewMode;
        #endregion

        #region 事件
        /// <summary>
        /// Handlers receive every state passed to OnCoursewareProcessChanged.
        /// </summary>
        public void SubscribeProcessStateChanged(CbGeneric<string, string, CoursewareProcessState> handler)
        {
            this.processStateChanged += handler;
        }

        public void UnsubscribeProcessStateChanged(CbGeneric<string, string, CoursewareProcessState> handler)
        {
            this.processStateChanged -= handler;
        }

        /// <summary>
        /// Handlers receive the board tag and the loaded file name or URL, or null when no
        /// courseware is set.
        /// </summary>
        public void SubscribeCoursewareLoaded(CbGeneric<string, string> handler)
        {
            this.LoadCourseOverAction4WB += handler;
        }

        public void UnsubscribeCoursewareLoaded(CbGeneric<string, string> handler)
        {
            this.LoadCourseOverAction4WB -= handler;
        }

        public void SubscribePageChanged(CbGeneric<string> handler)
        {
            this.pageChanged += handler;
        }

        public void UnsubscribePageChanged(CbGeneric<string> handler)
        {
            this.pageChanged -= handler;
        }
        #endregion

        #region 构造
        /// <summary>
        /// A presenter has its own transfer manager, converter and image cache; its courseware
        /// folders lie under the manager's courseware root.
        /// </summary>
        public CoursewarePresenter()
        {
            this.coursewareTransferMgr = new SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager();
            this.imageConvertMgr = new ImageConvertManager();
            this.courseware_canvas = new CoursewareImageLoader();
            // The root is read once here, so later changes to the singleton's path do not affect
            // this presenter.
            this.directorRootPath = MultimediaManagerFactory.GetSingleton().CoursewaresRootPath;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentUserID"></param>
        /// <param name="w"></param>
        /// <param name="wbTag"></param>
        public void Initialize(string currentUserID, Work w, string wbTag)
        {
            // Detaching from a previous work first means re-initializing with another work leaves
            // no stale subscription.
            if (localWork != null)
            {
                localWork.TagChanged -= new ESBasic.CbGeneric<IWork, int, string, bool>(localWork_TagChanged);
            }
            localWork = w;
            whiteBoardTag = wbTag;
            userID = currentUserID;
            isCourseDeleted = false;

            // The remote root for this board is its tag with a leading separator.
            string rootPath = PathUtil.PrependSeparator(whiteBoardTag);
            // The view is built from context4Ctrl and logger, which are null unless Configure ran
            // earlier.
            coursewareTransferMgr.Initialize(whiteBoardTag, rootPath, new CoursewareTransferView(context4Ctrl, logger));
            // The handler from any earlier Initialize is removed above, so only one is subscribed.
            localWork.TagChanged += new ESBasic.CbGeneric<IWork, int, string, bool>(localWork_TagChanged);//localWork 的Tag发生改变

            // Shows whatever tag 1 already names; this may start a download or a conversion
            // instead of loading at once.
            RefreshDisplayWithCurrentCourseware();
        }

        public void ReleaseWhiteBoard()
        {
            if (localWork != null)
            {
                // After this, every method guarded on localWork does nothing until Initialize runs
                // again.
                localWork.TagChanged -= new ESBasic.CbGeneric<IWork, int, string, bool>(localWork_TagChanged);
            }
            localWork = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="imageConvertFactory"></param>
        public void Configure(ImageConvertPanel context4Ctrl, IImageConverterFactory imageConvertFactory, IAgileLogger logger)
        {
            if (this.isBuilded)
            {
                // Later calls are ignored, so the first panel, factory and logger stay in use.
                return;
            }
            this.isBuilded = true;

            this.imageConvertFactory = imageConvertFactory;
            this.logger = logger;

            // Runs before the completion handler is attached and before Initialize uses the
            // manager.
            this.coursewareTransferMgr.BeforInitialize();
            this.coursewareTransferMgr.SynchronizeCompleted += new CbGeneric<string, bool, bool>(FTPClient_SynchronizeCompleted);

            this.context4Ctrl = context4Ctrl;

            //转换器
            this.imageConvertMgr.Initialzie(context4Ctrl, imageConvertFactory, logger);
            this.imageConvertMgr.ConvertCompleted += new CbGeneric<string, bool>(imageConvertMgr_ConvertCompleted);
        }

        #endregion

        #region 属性
        public bool GetIsReady()
        {
            return this.isReady;
        }

        public void SetIsReady(bool value)
        {
            this.isReady = value;
        }

        public bool HasCoursewareTag()
        {
            if (this.localWork == null)
            {
                return false;
            }
            // True as soon as tag 1 holds any string, even one that names no loadable courseware.
            return this.localWork.GetTag(1) != null;
        }

        public void SetIsLocked(bool value)
        {
            this.isLocked = value;
        }

        public bool GetIsPreviewMode()
        {
            return this.isPreviewMode;
        }

        public void SetIsPreviewMode(bool value)
        {
            this.isPreviewMode = value;
        }
        #endregion

        #region 业务处理
        /// <summary>
        /// 数据同步完成，下载和转换，  
        /// </summary>
        /// <param name="localFolder"></param>
        /// <param name="isSuccess">是否成功</param>
        /// <param name="isImData"></param>
        private void FTPClient_SynchronizeCompleted(string localFolder, bool isSuccess, bool isImData)
        {
            // A successful sync reuses the conversion-finished handler with isImData as its
            // success flag: true refreshes the display, false reports Damaged for localFolder.
            if (isSuccess)
            {
                this.imageConvertMgr_ConvertCompleted(localFolder, isImData);
            }
            else
            {
                // On failure, only IM data updates the list, adding localFolder as a new entry in
                // tag 0.
                if (isImData)
                {
                    this.RefreshLocalCoursewaresFromIM(localFolder, true);
                }
            }
        }

        /// <summary>
        /// 更新IM中的课件列表。
        /// </summary>
        /// <param name="originalFileName"></param>
        /// <param name="isAdd">true 添加该文件，false 从列表中移除该文件</param>
        private void RefreshLocalCoursewaresFromIM(string originalFileName, bool isAdd)
        {
            // Nothing changes while tag 0 is unset.
            string tag = this.localWork.GetTag(0);
            if (null == tag)
            {
                return;
            }

            Coursewares coursewareList = Coursewares.Deserialize(tag);
            List<CoursewareItem> coursewareItems = new List<CoursewareItem>();
            if (isAdd)
            {
                coursewareItems.AddRange(coursewareList.Items);
                // The size comes from the local copy at root + tag + name; if that file is absent,
                // reading Length throws FileNotFoundException.
                string filePath = Path.Combine(directorRootPath + whiteBoardTag, originalFileName);
                FileInfo fi = new FileInfo(filePath);
                // A new entry carries the current time and the file length cast to int; an
                // existing entry with the same name is kept, so the list can hold duplicates.
                coursewareItems.Add(new CoursewareItem(originalFileName, DateTime.Now, (int)fi.Length));
            }
            else
            {
                // Removal drops every entry whose name matches exactly, using a case-sensitive
                // comparison.
                for (int i = 0; i < coursewareList.Items.Count; i++)
                {
                    if (coursewareList.Items[i].FileName != originalFileName)
                    {
                        coursewareItems.Add(coursewareList.Items[i]);
                    }
                }
            }
            Coursewares newList = new Coursewares(coursewareItems);
            // The rebuilt list replaces tag 0 as a whole.
            localWork.SetTag(0, newList.Serialize());
        }

        private void imageConvertMgr_ConvertCompleted(string localPath, bool isOK)
        {
            // On success the refresh runs again, now finds the image folder filled, and loads it.
            if (isOK)
            {
                this.RefreshDisplayWithCurrentCourseware();
            }
            else
            {
                this.OnCoursewareProcessChanged(localPath, CoursewareProcessState.Damaged);
            }
        }
        
        #endregion

        #region 收发数据
        /// <summary>
        /// 收到来自IM的数据，更新列表，进行同步
        /// </summary>
        /// <param name="wk"></param>
        /// <param name="ID"></param>
        /// <param name="tagData"></param>
        /// <param name="isFromPeer"></param>
        private void localWork_TagChanged(IWork wk, int ID, string tagData, bool isFromPeer)
        {
            try
            {
                // Tag 0 sync removes local files the new list no longer names.
                if (ID == 0)//coursewares
                {                   
                    string list = tagData;
                    Coursewares newList = Coursewares.Deserialize(list);
                    string localPath = GetLocalManagePath();

                    // GetLocalManagePath creates the folder, so this return is taken only when it
                    // yields null because the work was released.
                    if (!Directory.Exists(localPath))
                    {
                        return;
                    }
                    List<string> localFiles = new List<string>();
                    DirectoryInfo di = new DirectoryInfo(localPath);
                    // Only top-level files are listed, so converted image folders go only through
                    // DeleteCourseware.
                    FileInfo[] fiArr = di.GetFiles();
                    foreach (FileInfo fi in fiArr)
                    {
                        localFiles.Add(fi.Name);
                    }
                    foreach (string lFile in localFiles)
                    {
                        // Example: with local a.ppt and b.jpg and a list holding only b.jpg, a.ppt
                        // and its image folder are deleted.
                        if (!newList.Contains(lFile))
                        {
                            this.DeleteCourseware(lFile);
                        }
                    }
                    return;
                }
                if (ID == 1)//当前课件
                {
                    // Any tag 1 change, local or from a peer, marks the pages for rebuilding on
                    // the next successful load.
                    this.isCourseDeleted = true;
                    this.RefreshDisplayWithCurrentCourseware();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the logger exists only after Configure.
                this.logger.Log(ex, "SOLTADEX.Client.LoadCoursewareCoreMgr.localWork_TagChanged", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="sourcePath"></param>
        public void UploadFile(string sourcePath)
        {
            try
            {
                if (this.localWork == null)
                {
                    return;
                }

                // Images are always accepted; any other extension must appear in the converter
                // factory's supported list, and without a factory it is rejected.
                string type = ESBasic.Helpers.FileHelper.GetExtendName(sourcePath);
                if (!CoursewareFileHelper.IsImage(type))
                {
                    List<string> supportedType = this.imageConvertFactory != null ? this.imageConvertFactory.GetSupportedFileTypes() : null;
                    if (null == supportedType || false == supportedType.Contains(type))
                    {
                        string hint = this.isOffice ? "学生" : "老师";
                        // The message is formatted with one of two fixed role words and the
                        // rejected extension.
                        context4Ctrl.ShowMessageBox(string.Format(ResourceStringDecoder.DecodeResourceString(17654), hint, type));
                        return;
                    }
                }

                // A copy goes into the board folder first, overwriting any same-named file, so the
                // file is available locally; the upload itself reads the original source path.
                string localFile = GetLocalManagePath() + ESBasic.Helpers.FileHelper.GetFileNameNoPath(sourcePath);
                File.Copy(sourcePath, localFile, true);

                this.coursewareTransferMgr.StartUpload(new string[] { sourcePath });
            }
            catch (Exception ex)
            {
                // Upload errors are logged with the folder and source path, then shown to the
                // user.
                string msg = string.Format("{0}上传文件{1}到云端出错!", GetLocalManagePath(), sourcePath);
                this.logger.Log(ex, "SOLTADEX.Client.LoadCoursewareCoreMgr.Upload:" + msg, ErrorLevel.Standard);
                context4Ctrl.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 删除不支持的文件，从课件列表中移除并提示用户。
        /// </summary>
        /// <param name="fileName"></param>
        internal void ReportUnsupportedFile(string fileName)
        {
            try
            {
                if (this.localWork == null)
                {
                    return;
                }

                // Removes the local file and its image folder, then every entry with this name
                // from tag 0.
                this.DeleteCourseware(fileName);
                this.RefreshLocalCoursewaresFromIM(fileName, false);

                // isOffice selects between two resource message formats; each receives the file
                // name.
                string msg = this.isOffice
                    ? string.Format(ResourceStringDecoder.DecodeResourceString(17908), fileName)
                    : string.Format(ResourceStringDecoder.DecodeResourceString(17880), fileName);
                context4Ctrl.ShowMessageBox(msg);
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, ResourceStringDecoder.DecodeResourceString(17966), ErrorLevel.Standard);
                context4Ctrl.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 把当前课件写入IM数据。
        /// </summary>
        /// <param name="courseware"></param>
        public void SaveCurrentFileInfo(string courseware)
        {
            if (this.localWork == null)
            {
                return;
            }
            try
            {
                // Storing the user ID lets RefreshDisplayWithCurrentCourseware decide who clears
                // the pages when the courseware is unset.
                CurrentCoursewareFileInfo current = new CurrentCoursewareFileInfo(courseware, userID);
                this.localWork.SetTag(1, current.ToTagString());
            }
            catch (Exception ex)
            {
                // Errors here are shown to the user, not thrown.
                ShowMessage(ResourceStringDecoder.DecodeResourceString(11594) + ex.Message);
            }
        }

        /// <summary>
        /// 设置当前课件（只能是URL）
        /// </summary>
        /// <param name="courseware"></param>
        public void SetCurrentFileInfo(string courseware)
        {
            if (this.localWork == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(courseware) || !courseware.ToLower().StartsWith("http://"))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(11624));
            }

            CurrentCoursewareFileInfo info = new CurrentCoursewareFileInfo(courseware, userID);
            this.localWork.SetTag(1, info.ToTagString());
        }

        #endregion

        #region 课件
        /// <summary>
        /// 开启文档：删除本地旧的副本并重新下载。
        /// </summary>
        /// <param name="fileOrUrl">可能是文件名或URL</param>
        internal void OpenFile(string fileOrUrl)
        {
            try
            {
                if (localWork == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(fileOrUrl))
                {
                    return;
                }

                // Deleting first forces a fresh copy; the download reports Downloading at once and
                // finishes through the sync callback.
                DeleteCourseware(fileOrUrl);
                DownloadCourseware(fileOrUrl);
            }
            catch (Exception ex)
            {
                context4Ctrl.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 本地管理目录，不存在时创建。
        /// </summary>
        private string GetLocalManagePath()
        {
            if (localWork == null)
            {
                return null;
            }

            // The root is concatenated directly, so it must end with a separator; a root "C:\cw\"
            // and tag "wb1" give "C:\cw\wb1\".
            string path = string.Format("{0}{1}{2}", directorRootPath, whiteBoardTag, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar());
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// 删除一个课件及其转换出的图片目录
        /// </summary>
        /// <param name="fileName"></param>
        private void DeleteCourseware(string fileName)
        {
            // Names that resolve outside the board folder are ignored, so list or tag contents
            // cannot delete other files.
            if (!IsInsideLocalManagePath(fileName))
            {
                return;
            }
            string newFilePath = GetLocalManagePath() + fileName;
            ESBasic.Helpers.FileHelper.DeleteFile(newFilePath);

            // The image folder name is the file name with every dot removed, so "lesson.v2.pptx"
            // maps to "lessonv2pptx"; the path is built from a resource format string applied to
            // the board folder and that name.
            string imagePath = string.Format(ResourceStringDecoder.DecodeResourceString(18116) + ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString(), GetLocalManagePath(), fileName.Replace(".", ""));
            ESBasic.Helpers.FileHelper.DeleteDirectory(imagePath);
        }

        private void DownloadCourseware(string fileName)
        {
            if (!IsInsideLocalManagePath(fileName))
            {
                return;
            }
            // Cancels whatever transfer the manager is running before this download starts.
            coursewareTransferMgr.Cancel();
            string directory = directorRootPath + whiteBoardTag + ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString();
            coursewareTransferMgr.StartDownload(directory, new string[] { fileName });
            OnCoursewareProcessChanged(fileName, CoursewareProcessState.Downloading);
        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before the prefix test.
        /// </summary>
        private bool IsInsideLocalManagePath(string fileName)
        {
            string managePath = GetLocalManagePath();
            if (managePath == null || fileName == null)
            {
                return false;
            }
            string basePath = Path.GetFullPath(managePath);
            string fullPath = Path.GetFullPath(managePath + fileName);
            // The length test rejects the folder itself, and the prefix test rejects escapes: ""
            // gives equal lengths and "..\x.txt" leaves the folder, so both return false.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void OnCoursewareProcessChanged(string localPath, CoursewareProcessState state)
        {
            // The latest state is kept in processState even when no handler is subscribed.
            this.processState = state;
            if (this.processStateChanged != null)
            {
                this.processStateChanged(whiteBoardTag, localPath, state);
            }
        }

        #region 加载当前课件
        /// <summary>
        /// 刷新课件显示（根据当前IM数据中的课件设置，包括课件类型、本地/URL）
        /// </summary>
        private void RefreshDisplayWithCurrentCourseware()
        {
            if (this.localWork == null)
            {
                return;
            }
            try
            {   
                // Tag 1 is parsed on every refresh, so the display always follows the stored
                // current courseware.
                CurrentCoursewareFileInfo coursewareInfo = new CurrentCoursewareFileInfo(localWork.GetTag(1));
                // Every page background is cleared and the old images disposed before loading, so
                // no page keeps an image from the previous courseware.
                if (null != courseware_canvas)
                {
                    foreach (Page page in localWork.Pages)
                    {
                        page.BackImage = null;
                    }
                    courseware_canvas.Dispose();
                }

                // With no current courseware, only the user recorded in tag 1 clears the work to
                // one empty page, and only after a tag 1 change; everyone reports Idle and a null
                // load.
                if (null == coursewareInfo.FileNameOrUrl)
                {
                    if (isCourseDeleted)
                    {
                        if (coursewareInfo.ManagerUserID == userID)
                        {
                            localWork.Clear(true);
                            localWork.NewPage(true);
                            localWork.SetCurrentPage(0, true);
                        }
                    }
                    OnCoursewareProcessChanged(null, CoursewareProcessState.Idel);
                    if (null != LoadCourseOverAction4WB)
                    {
                        LoadCourseOverAction4WB(whiteBoardTag, null);
                    }
                    return;
                }

                bool isURL = coursewareInfo.FileNameOrUrl.ToLower().StartsWith("http://");

                string fileName = coursewareInfo.FileNameOrUrl;
                string file = GetLocalManagePath() + coursewareInfo.FileNameOrUrl;
                if (isURL)
                {
                    fileName = ESBasic.Helpers.FileHelper.GetFileNameNoPath(coursewareInfo.FileNameOrUrl);
                    file = GetLocalManagePath() + fileName;
                }
                // A name that escapes the board folder is reported Damaged and not downloaded.
                if (!IsInsideLocalManagePath(fileName))
                {
                    OnCoursewareProcessChanged(coursewareInfo.FileNameOrUrl, CoursewareProcessState.Damaged);
                    return;
                }
                // A missing file starts a download and returns; the sync callback later reruns
                // this method to continue.
                if (!File.Exists(file))
                {
                    coursewareTransferMgr.Cancel(); 
                    string directory = directorRootPath + whiteBoardTag + ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString();
                    // Downloading is reported before the transfer starts, so subscribers see it
                    // even if completion arrives quickly.
                    OnCoursewareProcessChanged(coursewareInfo.FileNameOrUrl, CoursewareProcessState.Downloading);
                    if (isURL)
                    {
                        coursewareTransferMgr.StartDownloadUrl(directory, coursewareInfo.FileNameOrUrl);
                    }
                    else
                    {
                        coursewareTransferMgr.StartDownload(directory, new string[] { coursewareInfo.FileNameOrUrl });
                    }
                    return;//等待下载完成的回调。
                }

                List<string> imageList = new List<string>();
                // A single image is used as is; any other type needs its converted image folder.
                bool isOneImage = CoursewareFileHelper.IsImage(file);
                if (isOneImage)
                {
                    imageList.Add(file);
                }
                else
                {
                    string imagePath = string.Format("{0}{1}{2}",
                        GetLocalManagePath(),
                        fileName.Replace(".", ""),
                        ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar());

                    // The folder is created so that its contents can be listed.
                    if (!Directory.Exists(imagePath))
                    {
                        Directory.CreateDirectory(imagePath);
                    }

                    List<string> offspringImageFiles = ESBasic.Helpers.FileHelper.GetOffspringFiles(imagePath);

                    // An empty folder means not yet converted; it is removed before the converter
                    // starts.
                    if (0 == offspringImageFiles.Count) //尚未转换
                    {
                        ESBasic.Helpers.FileHelper.DeleteDirectory(imagePath);

                        bool isStart = imageConvertMgr.Start(file, imagePath);
                        // When the converter does not start, the state returns to Idle and nothing
                        // loads; otherwise loading resumes in imageConvertMgr_ConvertCompleted.
                        this.OnCoursewareProcessChanged(coursewareInfo.FileNameOrUrl, isStart ? CoursewareProcessState.ConvertToImage : CoursewareProcessState.Idel);
                        return;//等待回调imageConvertMgr_ConvertCompleted。
                    }
                    // Listed names are appended to the folder path, and pages take the images in
                    // the order they are returned.
                    foreach (string imageFileName in offspringImageFiles)
                    {
                        imageList.Add(imagePath + imageFileName);
                    }
                }

                // LoadImages covers the image loading, the page rebuild and the background
                // assignment.
                OnCoursewareProcessChanged(coursewareInfo.FileNameOrUrl, CoursewareProcessState.LoadImages);

                //加载课件
                courseware_canvas.Reset(imageList, isLocked);
                // isCourseDeleted is set by any tag 1 change, so the first load after it rebuilds
                // the pages: one per image, with the first page current.
                if (isCourseDeleted)
                {
                    // Example: a courseware with 12 images yields 12 new pages with page 0
                    // current.
                    localWork.Clear(false);
                    for (int i = 0; i < imageList.Count; i++)
                    {
                        localWork.NewPage(false);
                    }
                    localWork.SetCurrentPage(0, false);
                    isCourseDeleted = false;
                }
                // Backgrounds are set after any rebuild so each page index matches an image index.
                RefreshPageBackImages(); //完成后增加课件背景

                OnCoursewareProcessChanged(coursewareInfo.FileNameOrUrl, CoursewareProcessState.Idel);
                if (null != LoadCourseOverAction4WB)
                {
                    // Subscribers receive the tag value as stored, which is the full URL for URL
                    // courseware.
                    LoadCourseOverAction4WB(whiteBoardTag, coursewareInfo.FileNameOrUrl);
                }
            }
            catch (Exception ex)
            {
                // Load errors are shown to the user, not thrown.
                ShowMessage("打开课件出错." + ex.Message);
            }
        }

        /// <summary>
        /// 把课件图片设置为页面背景。
        /// </summary>
        private void RefreshPageBackImages()
        {
            if (courseware_canvas == null)
            {
                return;
            }

            // Page i receives image i; while locked, every other page's background is cleared and
            // only the current page shows its image.
            for (int pageIndex = 0; pageIndex < this.localWork.PageCount; ++pageIndex)
            {
                Page page = this.localWork.GetPage(pageIndex);
                if (this.isLocked)
                {
                    page.BackImage = null;
                    if (pageIndex == this.localWork.CurrentPageIndex)
                    {
                        localWork.CurrentPage.BackImage = courseware_canvas.GetCoursewareImage(pageIndex);
                    }
                }
                else
                {
                    page.BackImage = courseware_canvas.GetCoursewareImage(pageIndex);
                }
            }

            // In preview mode the work's boundary becomes the background size plus 20 on each
            // axis, so an 800x600 image gives a 0,0,820,620 rectangle.
            if (this.isPreviewMode && localWork.CurrentPage != null)
            {
                SoltadexImage bImage = localWork.CurrentPage.BackImage;
                if (null != bImage)
                {
                    localWork.Boundary = new Rectangle(0, 0, bImage.Size.Width + 20, bImage.Size.Height + 20);
                }
            }

            // Raised after every background refresh, even when no images changed.
            RaisePageChanged();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public void ShowMessage(string message)
        {
            // Requires Configure, because context4Ctrl is null until then.
            context4Ctrl.ShowMessageBox(message);
        }

        public void RaisePageChanged()
        {
            // Handlers receive only the board tag and must read the pages themselves.
            if (this.pageChanged != null)
            {
                this.pageChanged(whiteBoardTag);
            }
        }
        #endregion
    }
}
