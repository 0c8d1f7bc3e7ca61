/*
 * Keeps one sender's local courseware files in step with two tags on a shared Work: tag 0 holds a
 * serialized list of courseware items, and tag 1 holds the current courseware name or URL along
 * with the user who chose it. Initialize must run once before Attach, because Attach relies on the
 * panel and logger it stores. Attach subscribes to TagChanged and loads at once. Local actions
 * write tags, and TagChanged deletes unlisted files or reruns LoadCurrentCourseware. Loading moves
 * through download, conversion and image loading, and each finished transfer or conversion calls
 * LoadCurrentCourseware again so it resumes from the file's current state.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Passive.WhiteBoard;
using ESBasic;
using System.IO;
using ESBasic.Loggers;
using System.Drawing;
using SOLTADEX.Paint;
using ESBasic.Helpers;
using SOLTADEX.Contracts;
using Naming;
using CoursewareTransferUi;
using ImageConversion;
using ImageManagement;
using SOLTADEX.Service4Web;
using SOLTADEX.CoursewareTransfer.Passive;
using Localization;

namespace CoursewareWhiteBoard
{
    /// <summary>
    /// 封装完整的课件操作逻辑：上传、下载、转换、加载、删除等，保证多端同步并与TagChanged配合。
    /// </summary>
    internal class CoursewareWhiteBoardLoader
    {
        /// <summary>
        /// Tag position of the serialized Coursewares list; OnTagChanged tests the same value as
        /// the literal 0.
        /// </summary>
        private const int CoursewareListTag = 0;
        /// <summary>
        /// Tag position of the current courseware; HasCurrentCourseware treats an unset tag as no
        /// selection.
        /// </summary>
        private const int CurrentCoursewareTag = 1;

        private IAgileLogger logger;
        private string coursewareRootFolder;
        private SOLTADEX.Paint.Work work;
        private string senderID;
        private string userID;
        private CoursewareTransferManager transferManager;
        private ImageConvertManager imageConvertManager;
        private CoursewareImageLoader imageLoader;
        private IImageConverterFactory imageConverterFactory;
        private ImageConvertPanel convertPanel;
        private bool alternateLanguage;
        /// <summary>
        /// Set when tag 1 changes, so that the next successful load replaces all pages. It is
        /// cleared only after that rebuild, so it stays true across a download or conversion and
        /// the rebuild happens when the file is finally ready.
        /// </summary>
        private bool currentCoursewareChanged;
        private CoursewareProcessState currentState;
        /// <summary>
        /// Makes Initialize run once; later calls are ignored even with different arguments, which
        /// keeps the completion handlers from being subscribed twice.
        /// </summary>
        private bool initialized;
        private bool allowVideoCourseware;
        private bool loadCurrentPageOnly;
        private bool fitBoundaryToImage;

        /// <summary>
        /// 课件状态变更。
        /// 回调事件参数：senderID、filename、课件状态。
        /// </summary>
        public event CbGeneric<string, string, CoursewareProcessState> CoursewareStateChanged;

        /// <summary>
        /// 课件下载、加载完成。
        /// 回调事件参数：senderID、filename。
        /// </summary>
        public event CbGeneric<string, string> DownloadLoadCompleted;

        /// <summary>
        /// 课件图片设置到页面之后。
        /// 回调事件参数：senderID。
        /// </summary>
        public event CbGeneric<string> ImagesApplied;

        /// <summary>
        /// 绑定白板并加载当前课件。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="work"></param>
        /// <param name="senderID"></param>
        public void Attach(string userId, SOLTADEX.Paint.Work work, string senderID)
        {
            this.senderID = senderID;
            this.work = work;
            this.userID = userId;
            // Cleared on attach so that loading an already selected courseware keeps the existing
            // pages and drawings instead of rebuilding them.
            this.currentCoursewareChanged = false;

            // The uploader ID is the sender ID with a separator prepended by PathUtil.
            string uploaderID = PathUtil.PrependSeparator(this.senderID);

            this.transferManager.Initialize(this.senderID, uploaderID, new CoursewareTransferView(this.convertPanel, this.logger));
            this.work.TagChanged += new CbGeneric<IWork, int, string, bool>(OnTagChanged);
            // Loads right away so a courseware chosen before attaching appears without waiting for
            // a tag change.
            this.LoadCurrentCourseware();
        }

        public void Detach()
        {
            if (this.work != null)
            {
                // A new delegate for the same instance method compares equal, so this removes the
                // subscription added in Attach.
                this.work.TagChanged -= new CbGeneric<IWork, int, string, bool>(OnTagChanged);
            }
            // With no Work, the public actions, HasCurrentCourseware and LoadCurrentCourseware all
            // return early.
            this.work = null;
        }

        /// <summary>
        /// 初始化并订阅
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="imageConverterFactory"></param>
        /// <param name="logger"></param>
        public void Initialize(ImageConvertPanel panel, IImageConverterFactory imageConverterFactory, IAgileLogger logger)
        {
            if (this.initialized)
            {
                return;
            }

            this.initialized = true;
            this.convertPanel = panel;
            this.imageConverterFactory = imageConverterFactory;
            this.logger = logger;

            // BeforInitialize runs here and the transfer manager's own Initialize runs later in
            // Attach, once the sender is known.
            this.transferManager.BeforInitialize();
            this.transferManager.SynchronizeCompleted += new CbGeneric<string, bool, bool>(OnSynchronizeCompleted);
            this.imageConvertManager.Initialzie(this.convertPanel, this.imageConverterFactory, this.logger);
            this.imageConvertManager.ConvertCompleted += new CbGeneric<string, bool>(OnConvertCompleted);
        }

        /// <summary>
        /// A finished download goes down the conversion-completed path: failure marks the file
        /// Damaged, and success reloads, which now finds the file and moves on to conversion. A
        /// successful upload only appends the file to the list tag; a failed upload changes nothing
        /// here.
        /// </summary>
        private void OnSynchronizeCompleted(string fileName, bool isDownload, bool successfully)
        {
            if (isDownload)
            {
                this.OnConvertCompleted(fileName, successfully);
            }
            else
            {
                if (successfully)
                {
                    this.UpdateCoursewareList(fileName, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds tag 0. When isUploader is true it appends one item; otherwise it drops every
        /// item with that name. Example: the list [a.pptx, b.pdf] with "a.pptx" removed becomes
        /// [b.pdf]. If tag 0 was never set, the method returns and no list is created.
        /// </summary>
        private void UpdateCoursewareList(string fileName, bool isUploader)
        {
            //更新课件集合Tag
            string tagStr = this.work.GetTag(CoursewareListTag);
            if (tagStr == null)
            {
                return;
            }

            Coursewares origin = Coursewares.Deserialize(tagStr);
            List<CoursewareItem> list = new List<CoursewareItem>();
            if (isUploader)
            {
                list.AddRange(origin.Items);
                // Root and sender ID are joined without a separator, the same way localFolder is
                // built for downloads. The size is read from the local copy that Upload made, and
                // FileInfo.Length throws if that copy is missing.
                string fullPath = Path.Combine(this.coursewareRootFolder + this.senderID, fileName);
                FileInfo fileInfo = new FileInfo(fullPath);
                list.Add(new CoursewareItem(fileName, DateTime.Now, (int)fileInfo.Length));
            }
            else
            {
                for (int i = 0; i < origin.Items.Count; i++)
                {
                    if (origin.Items[i].FileName != fileName)
                    {
                        list.Add(origin.Items[i]);
                    }
                }
            }

            Coursewares newOne = new Coursewares(list);
            string newTagStr = newOne.Serialize();
            this.work.SetTag(CoursewareListTag, newTagStr);
        }

        /// <summary>
        /// Success goes through LoadCurrentCourseware again, which now finds converted images;
        /// failure only reports Damaged.
        /// </summary>
        private void OnConvertCompleted(string filename, bool successfully)
        {
            if (!successfully)
            {
                this.SetState(filename, CoursewareProcessState.Damaged);
                return;
            }

            this.LoadCurrentCourseware();
        }

        /// <summary>
        /// 允许进入VideoCourseware
        /// </summary>
        public bool AllowVideoCourseware
        {
            get
            {
                return this.allowVideoCourseware;
            }
            set
            {
                this.allowVideoCourseware = value;
            }
        }

        /// <summary>
        /// 当前是否已选定课件
        /// </summary>
        public bool HasCurrentCourseware
        {
            get
            {
                if (this.work == null)
                {
                    return false;
                }
                else
                {
                    // Only checks that tag 1 is set; it does not check whether that tag names a
                    // file.
                    if (this.work.GetTag(CurrentCoursewareTag) != null)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// 只为当前页设置课件图片
        /// </summary>
        public bool LoadCurrentPageOnly
        {
            // Write-only; it takes effect at the next Reset and ApplyImages in
            // LoadCurrentCourseware.
            set
            {
                this.loadCurrentPageOnly = value;
            }
        }

        /// <summary>
        /// 按当前页图片调整白板边界
        /// </summary>
        public bool FitBoundaryToImage
        {
            get
            {
                return this.fitBoundaryToImage;
            }
            // Read by ApplyImages after back images are set.
            set
            {
                this.fitBoundaryToImage = value;
            }
        }

        /// <summary>
        /// 收到Tag
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="position"></param>
        /// <param name="tag"></param>
        /// <param name="isUndo"></param>
        private void OnTagChanged(IWork wb, int position, string tag, bool isUndo)
        {
            // Exceptions are logged and not rethrown, so a bad tag does not escape the TagChanged
            // handler.
            try
            {
                if (position == 0)//课件集合变更
                {
                    string CoursewareFileNames = tag;

                    Coursewares cs = Coursewares.Deserialize(CoursewareFileNames);
                    string fileSaveFolder = this.GetCoursewareFolder();
                    // GetCoursewareFolder creates the folder, so this returns only when it gave
                    // null, that is, when no Work is attached.
                    if (!Directory.Exists(fileSaveFolder))
                    {
                        return;
                    }
                    List<string> dirNames = new List<string>();
                    DirectoryInfo di = new DirectoryInfo(fileSaveFolder);
                    // GetFiles lists only files directly in the folder; converted image subfolders
                    // go away through DeleteLocalFiles using the source file's name.
                    FileInfo[] fis = di.GetFiles();
                    foreach (FileInfo fi in fis)
                    {
                        dirNames.Add(fi.Name);
                    }
                    foreach (string filename in dirNames)
                    {
                        // Example: the folder holds a.pptx and b.pdf while the list names only
                        // b.pdf, so a.pptx and its converted images are deleted.
                        if (!cs.Contains(filename))
                        {
                            this.DeleteLocalFiles(filename);
                        }
                    }
                }
                else if (position == 1)//课件下载,加载变更
                {
                    // The flag must be set before loading so the new courseware replaces the pages
                    // instead of reusing them.
                    this.currentCoursewareChanged = true;
                    this.LoadCurrentCourseware();
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(11694), ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Drives the whole pipeline from tag 1: clear old images, handle an empty selection,
        /// download a missing file, convert a non-image file with no images yet, or load the images
        /// into pages. Each early return after starting work relies on a completion handler to call
        /// this method again.
        /// </summary>
        private void LoadCurrentCourseware()
        {
            if (this.work == null)
            {
                return;
            }

            try
            {
                CurrentCoursewareFileInfo cw = new CurrentCoursewareFileInfo(this.work.GetTag(CurrentCoursewareTag));

                #region 去除旧的图片
                // Old back images are removed and the loader disposed before any branch runs, so
                // pages never show the previous courseware while a download or conversion is
                // pending.
                if (this.imageLoader != null)
                {
                    foreach (SOLTADEX.Paint.Page p in this.work.Pages)
                    {
                        p.BackImage = null;
                    }
                    this.imageLoader.Dispose();
                }
                #endregion


                if (cw.FileNameOrUrl == null)//空课件
                {
                    // Pages are cleared only on a fresh change, and only by the user recorded in
                    // the tag as the one who emptied it; other users just go idle.
                    if (this.currentCoursewareChanged)//立刻删除
                    {
                        if (cw.ManagerUserID == this.userID)
                        {
                            this.work.Clear(true);
                            this.work.NewPage(true);
                            this.work.SetCurrentPage(0, true);
                        }
                    }

                    this.SetState(null, CoursewareProcessState.Idel);

                    // A null file name in DownloadLoadCompleted signals that no courseware is
                    // selected.
                    if (this.DownloadLoadCompleted != null)
                    {
                        this.DownloadLoadCompleted(this.senderID, null);
                    }

                    return;
                }

                // A name starting with the embedded prefix (compared in lower case) is a URL. Its
                // local file name is the last part of the URL, taken by GetFileNameNoPath.
                bool isUrl = cw.FileNameOrUrl.ToLower().StartsWith(ResourceCipher.ReadEmbeddedString(11612));
                string filename = cw.FileNameOrUrl;
                string savePath = this.GetCoursewareFolder() + cw.FileNameOrUrl;
                if (isUrl)
                {
                    filename = FileHelper.GetFileNameNoPath(cw.FileNameOrUrl);
                    savePath = this.GetCoursewareFolder() + filename;
                }
                // Rejects names that resolve outside the sender folder, for example one containing
                // "..", and marks them Damaged without touching any file.
                if (!IsInsideFolder(this.GetCoursewareFolder(), savePath))
                {
                    this.SetState(cw.FileNameOrUrl, CoursewareProcessState.Damaged);
                    return;
                }
                //本地文件没有：下载
                if (!File.Exists(savePath))
                {
                    // Cancels any running transfer so only this download proceeds. Completion
                    // returns through OnSynchronizeCompleted, and currentCoursewareChanged stays
                    // set until the rebuild.
                    this.transferManager.Cancel();
                    string localFolder = this.coursewareRootFolder + this.senderID + FileHelper.GetFilePathSeparatorChar();
                    this.SetState(cw.FileNameOrUrl, CoursewareProcessState.Downloading);
                    if (isUrl)
                    {
                        this.transferManager.StartDownloadUrl(localFolder, cw.FileNameOrUrl);
                    }
                    else
                    {
                        this.transferManager.StartDownload(localFolder, new string[] { cw.FileNameOrUrl });
                    }

                    return;
                }

                //本地文件有：转换
                List<string> imageFilenames = new List<string>();
                // An image file becomes a single page as it is, with no conversion.
                bool isImage = CoursewareFileHelper.IsImage(savePath);
                if (isImage)
                {
                    imageFilenames.Add(savePath);
                }
                else
                {
                    // The folder for converted images comes from an embedded format applied to the
                    // courseware folder and a modified file name, and it is checked against the
                    // folder the same way the file is.
                    string convertedImageDir = string.Format(ResourceCipher.ReadEmbeddedString(17556), this.GetCoursewareFolder(), filename.Replace(ResourceCipher.ReadEmbeddedString(11852), ResourceCipher.ReadEmbeddedString(10022)), FileHelper.GetFilePathSeparatorChar());
                    if (!IsInsideFolder(this.GetCoursewareFolder(), convertedImageDir))
                    {
                        this.SetState(cw.FileNameOrUrl, CoursewareProcessState.Damaged);
                        return;
                    }
                    if (!Directory.Exists(convertedImageDir))
                    {
                        Directory.CreateDirectory(convertedImageDir);
                    }
                    List<string> oldImageFileNames = FileHelper.GetOffspringFiles(convertedImageDir);
                    // An empty folder means the file is not converted yet, so the folder is
                    // removed and the converter started. Reloading waits for OnConvertCompleted;
                    // if Start returns false, the file is marked Damaged at once.
                    if (oldImageFileNames.Count == 0)
                    {
                        FileHelper.DeleteDirectory(convertedImageDir);
                        bool start = this.imageConvertManager.Start(savePath, convertedImageDir);
                        SetState(cw.FileNameOrUrl, start ? CoursewareProcessState.Converting : CoursewareProcessState.Damaged);
                        return;
                    }
                    else
                    {
                        foreach (string imgFileName in oldImageFileNames)
                        {
                            // Existing images are reused without converting again; each name is
                            // appended to the folder path.
                            imageFilenames.Add(convertedImageDir + imgFileName);
                        }
                    }
                }

                SetState(cw.FileNameOrUrl, CoursewareProcessState.LoadImages);
                this.imageLoader.Reset(imageFilenames, this.loadCurrentPageOnly);

                // Only on a new selection is the Work cleared and given one blank page per image,
                // with page 0 made current. Example: 12 images give 12 new pages. A plain reload
                // keeps the pages and any drawings on them.
                if (this.currentCoursewareChanged)
                {
                    this.work.Clear(false);
                    for (int userloop = 0; userloop < imageFilenames.Count; userloop++)
                    {
                        this.work.NewPage(false);
                    }
                    this.work.SetCurrentPage(0, false);
                    this.currentCoursewareChanged = false;
                }

                this.ApplyImages();
                this.SetState(cw.FileNameOrUrl, CoursewareProcessState.Idel);

                if (this.DownloadLoadCompleted != null)
                {
                    this.DownloadLoadCompleted(this.senderID, cw.FileNameOrUrl);
                }
            }
            catch (Exception ex)
            {
                // Failures here are shown in the panel but not logged.
                this.ShowMessage(ResourceCipher.ReadEmbeddedString(11942) + ex.Message);
            }
        }

        /// <summary>
        /// 上传  仅单个文件
        /// </summary>
        /// <param name="filename"></param>
        public void Upload(string filename)
        {
            try
            {
                if (this.work == null)
                {
                    return;
                }
                // Images pass straight through. Other types must appear in the converter factory's
                // supported list, and the message lists the parsable types in the language picked
                // by alternateLanguage.
                string extendName = FileHelper.GetExtendName(filename);
                //非图片：检查是否支持转换
                if (!CoursewareFileHelper.IsImage(extendName))
                {
                    List<string> typeList = null;
                    if (this.imageConverterFactory != null)
                    {
                        typeList = this.imageConverterFactory.GetSupportedFileTypes();
                    }
                    if (typeList == null || !typeList.Contains(extendName))
                    {
                        string parsableTypes = this.alternateLanguage ? ResourceCipher.ReadEmbeddedString(17596) : ResourceCipher.ReadEmbeddedString(17578);
                        this.convertPanel.ShowMessageBox(string.Format(ResourceCipher.ReadEmbeddedString(17654), parsableTypes, extendName));
                        return;
                    }
                }

                string saveFile = this.GetCoursewareFolder() + FileHelper.GetFileNameNoPath(filename);
                #region 复制源文件

                // Copies into the sender folder, overwriting any file there, so the uploader
                // already has the local copy that UpdateCoursewareList reads the size from and
                // that loading finds without a download.
                File.Copy(filename, saveFile, true);

                #endregion

                // Uploads from the original path; the list tag is updated only when
                // OnSynchronizeCompleted reports success.
                this.transferManager.StartUpload(new string[] { filename });
            }
            catch (Exception ex)
            {
                string fileInfo = string.Format(ResourceCipher.ReadEmbeddedString(17672), this.GetCoursewareFolder(), filename);
                this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(17744) + fileInfo, ErrorLevel.Standard);
                this.convertPanel.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 删除课件：删除本地文件并从课件集合中移除
        /// </summary>
        /// <param name="filename"></param>
        internal void DeleteCourseware(string filename)
        {
            try
            {
                if (this.work == null)
                {
                    return;
                }
                // The local file goes first; rewriting tag 0 then lets OnTagChanged remove local
                // copies of names no longer listed wherever the change is received. Tag 1 is not
                // touched, even if it names this file.
                this.DeleteLocalFiles(filename);
                this.UpdateCoursewareList(filename, false);

                string msg = this.alternateLanguage ? string.Format(ResourceCipher.ReadEmbeddedString(17908), filename) : string.Format(ResourceCipher.ReadEmbeddedString(17880), filename);
                this.convertPanel.ShowMessageBox(msg);
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(17966), ErrorLevel.Standard);
                this.convertPanel.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 改变课件
        /// </summary>
        /// <param name="filenameOrUrl"></param>
        public void ChangeCourseware(string filenameOrUrl)
        {
            if (this.work == null)
            {
                return;
            }

            try
            {
                if (filenameOrUrl == null)//删除当前课件
                {
                    // Writes an empty selection tagged with this user, which lets this user's
                    // LoadCurrentCourseware clear the pages.
                    this.work.SetTag(CurrentCoursewareTag, new CurrentCoursewareFileInfo(null, this.userID).ToTagString());
                }
                else
                {
                    CurrentCoursewareFileInfo cw = new CurrentCoursewareFileInfo(filenameOrUrl, this.userID);
                    // Only the tag is written; loading happens when TagChanged reports position 1.
                    this.work.SetTag(CurrentCoursewareTag, cw.ToTagString());
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ResourceCipher.ReadEmbeddedString(11594) + ex.Message);
            }
        }

        /// <summary>
        /// 需要是绝对地址
        /// </summary>
        /// <param name="url"></param>
        public void ChangeCoursewareUrl(string url)
        {
            if (this.work == null)
            {
                return;
            }
            // Unlike ChangeCourseware, bad input throws to the caller instead of showing a
            // message. The prefix test matches the one LoadCurrentCourseware uses to recognize
            // URLs.
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(11624));
            }
            if (!url.ToLower().StartsWith(ResourceCipher.ReadEmbeddedString(11612)))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(11624));
            }
            CurrentCoursewareFileInfo cw = new CurrentCoursewareFileInfo(url, this.userID);
            this.work.SetTag(CurrentCoursewareTag, cw.ToTagString());
        }

        /// <summary>
        /// 删除给定文件的本地副本并重新下载。
        /// </summary>
        /// <param name="filenameOrUrl"></param>
        internal void Redownload(string filenameOrUrl)
        {
            try
            {
                if (this.work == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(filenameOrUrl))
                {
                    return;
                }

                // The path check runs before anything is deleted, so a name resolving outside the
                // sender folder is ignored silently.
                if (!IsInsideFolder(this.GetCoursewareFolder(), this.GetCoursewareFolder() + filenameOrUrl))
                {
                    return;
                }

                this.DeleteLocalFiles(filenameOrUrl);
                // Goes through StartDownload, never StartDownloadUrl, so the argument is requested
                // as a file name.
                this.StartDownload(filenameOrUrl);
            }
            catch (Exception ex)
            {
                this.convertPanel.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// 课件保存的本地目录：根目录\发送者ID\
        /// </summary>
        /// <returns></returns>
        private string GetCoursewareFolder()
        {
            // Returns null when no Work is attached. Otherwise it builds root, sender ID and
            // separator from an embedded format and creates the folder if it does not exist.
            if (this.work == null)
            {
                return null;
            }

            string f = string.Format(ResourceCipher.ReadEmbeddedString(17556), this.coursewareRootFolder, this.senderID, FileHelper.GetFilePathSeparatorChar());

            if (!Directory.Exists(f))
            {
                Directory.CreateDirectory(f);
            }

            return f;
        }

        /// <summary>
        /// 删除本地文件及其转换的图片
        /// </summary>
        /// <param name="filename"></param>
        private void DeleteLocalFiles(string filename)
        {
            // Removes the source file and then its converted image folder, each only if it
            // resolves inside the sender folder. The image folder here is built from a different
            // embedded format plus a separator.
            string fullFileName = this.GetCoursewareFolder() + filename;
            if (!IsInsideFolder(this.GetCoursewareFolder(), fullFileName))
            {
                return;
            }
            FileHelper.DeleteFile(fullFileName);

            string desDir = string.Format(ResourceCipher.ReadEmbeddedString(18116) + FileHelper.GetFilePathSeparatorChar(), this.GetCoursewareFolder(), filename.Replace(ResourceCipher.ReadEmbeddedString(11852), ResourceCipher.ReadEmbeddedString(10022)));//转换的图片
            if (!IsInsideFolder(this.GetCoursewareFolder(), desDir))
            {
                return;
            }
            FileHelper.DeleteDirectory(desDir);
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, and a trailing separator is added to the
        /// folder so that a sibling like C:\root\s10\x is not accepted for C:\root\s1. The
        /// comparison is ordinal and case-sensitive, and the folder itself is rejected because the
        /// path must be longer. Example: C:\root\s1\..\s2\f.pdf resolves to C:\root\s2\f.pdf, which
        /// gives false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
        }

        /// <summary>
        /// 取消当前传输并重新下载
        /// </summary>
        /// <param name="url"></param>
        private void StartDownload(string url)
        {
            // Same steps as the download branch of LoadCurrentCourseware, except the state is
            // reported after the download starts.
            this.transferManager.Cancel();
            string localFolder = this.coursewareRootFolder + this.senderID + FileHelper.GetFilePathSeparatorChar();
            this.transferManager.StartDownload(localFolder, new string[] { url });
            this.SetState(url, CoursewareProcessState.Downloading);
        }

        private void SetState(string fileName, CoursewareProcessState state)
        {
            // Stored before the event is raised; the event always carries this instance's sender
            // ID.
            this.currentState = state;

            if (this.CoursewareStateChanged != null)
            {
                this.CoursewareStateChanged(this.senderID, fileName, state);
            }
        }

        /// <summary>
        /// Page i gets loader image i. With loadCurrentPageOnly, every page is cleared and only the
        /// current page gets its image.
        /// </summary>
        private void ApplyImages()
        {
            if (this.imageLoader == null)
            {
                return;
            }

            for (int i = 0; i < this.work.PageCount; i++)
            {
                SOLTADEX.Paint.Page p = this.work.GetPage(i);
                if (this.loadCurrentPageOnly)
                {
                    p.BackImage = null;
                    if (i == this.work.CurrentPageIndex)
                    {
                        this.work.CurrentPage.BackImage = this.imageLoader.GetCoursewareImage(i);
                    }
                }
                else
                {
                    p.BackImage = this.imageLoader.GetCoursewareImage(i);
                }
            }

            if (this.fitBoundaryToImage && this.work.CurrentPage != null)
            {
                SOLTADEX.Passive.SoltadexImage currentPageImage = this.work.CurrentPage.BackImage;
                if (currentPageImage != null)
                {
                    // The boundary is the current page image plus 20 on each side length, anchored
                    // at the origin; for example, 1280x720 becomes 1300x740.
                    this.work.Boundary = new Rectangle(0, 0, currentPageImage.Size.Width + 20, currentPageImage.Size.Height + 20);
                }
            }

            // Raised even when no image was set.
            this.NotifyImagesApplied();
        }

        public void ShowMessage(string msg)
        {
            // Needs Initialize to have stored the panel.
            this.convertPanel.ShowMessageBox(msg);
        }

        public void NotifyImagesApplied()
        {
            // Raised only when a handler is attached, with this instance's sender ID.
            if (this.ImagesApplied != null)
            {
                this.ImagesApplied(this.senderID);
            }
        }
    }
}
