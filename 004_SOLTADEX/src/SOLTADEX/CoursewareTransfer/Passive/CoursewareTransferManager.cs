/*
 * Moves courseware files between this client and a server folder over the whiteboard meeting
 * connection, by upload, by download of named files or a whole folder, or by download of a single
 * URL. Files go one at a time. A background task begins the first transfer, and each courseware
 * completion event starts the next file at index transCount until the list runs out. Then
 * SynchronizeCompleted is raised and the view is told. Handlers are attached to the shared file
 * controller on the first transfer in each direction and detached on completion, failure or view
 * disposal. BeforInitialize and then Initialize must run before any Start call.
 */
namespace SOLTADEX.CoursewareTransfer.Passive
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using ESBasic;
    using ESBasic.Helpers;
    using SOLTADEX.Communication.Plus.FileTransceiver;
    using App.Multimedia;
    using Conferencing.Client;
    using Resources;
    using PropertySerialization;
    using Transports;
    using CoursewareTransferFallback;
    using Downloads;
    using FileCaching.Items;
    using FileSendCallbacks;
    using ServerInfo;

    public class CoursewareTransferManager : SOLTADEX.CoursewareTransfer.Passive.ICoursewareTransferManager
    {
        /// <summary>
        /// Receives progress, completion and failure reports; its Disposed and CancelClicked events
        /// drive teardown and cancellation.
        /// </summary>
        ICoursewareTransferView view;
        string serverToken;
        FileTransferService coreProxy;
        internal MultimediaManager multimediaHost;
        ClientSession session;
        /// <summary>
        /// Set only by StartDownloadUrl and cleared by setVisiable; while it is non-null, Cancel
        /// targets this task instead of the file controller.
        /// </summary>
        FileTransferTask dlUrlTask = null;
        /// <summary>
        /// Chooses the direction for Cancel and for starting the next file, and is passed on in
        /// every completion and failure notification.
        /// </summary>
        bool isDownloading = false;
        /// <summary>
        /// For downloads this is the local target folder. For uploads it is the folder of the first
        /// given path, and every upload name is joined to it.
        /// </summary>
        string toSaveDir;
        /// <summary>
        /// Server-side folder used for the directory query, the download contracts and the upload
        /// comments.
        /// </summary>
        string fileRelativePath;

        /// <summary>
        /// Bare file names without directories; a null list on download means the whole server
        /// folder is listed first.
        /// </summary>
        List<string> fileNames;
        /// <summary>
        /// Index into fileNames of the file now in flight; it advances once per completed
        /// courseware transfer.
        /// </summary>
        int transCount = 0;

        /// <summary>
        /// Volatile so a Cancel on one thread is seen by reads on others; setVisiable clears it for
        /// each new run.
        /// </summary>
        volatile bool isCancel;
        /// <summary>
        /// Key of the current transfer: the out value of BeginSendFile for uploads, the request's
        /// project ID for downloads; Cancel passes it to the controller.
        /// </summary>
        string lastTransferingFileKey;

        /// <summary>
        /// Idel whenever no run is active; setVisiable throws unless it is Idel, which blocks
        /// overlapping runs once a run has set a busy state.
        /// </summary>
        SynchronizePanelState state;
        /// <summary>
        /// These two flags keep each direction's handlers attached at most once, so clearFileEvents
        /// removes only what was added.
        /// </summary>
        bool isReceivingEventsAttached = false;
        bool isSendingEventsAttached = false;

        /// <summary>
        /// Arguments are the file key or name, whether the run was a download, and whether it
        /// succeeded.
        /// </summary>
        public event ESBasic.CbGeneric<string, bool, bool> SynchronizeCompleted;

        public CoursewareTransferTypes FolderSyncInfoTypes { get; set; }

        internal SynchronizePanelState GetPanelState()
        {
            return this.state;
        }

        /// <summary>
        /// Unhooks session messages, stops any active transfer and detaches controller handlers so
        /// nothing reaches a disposed view.
        /// </summary>
        private void onViewDisposed()
        {
            this.session.TextReceived -= new ESBasic.CbGeneric<string>(this.displayException);
            this.Cancel();
            this.clearFileEvents();
        }

        /// <summary>
        /// Must run before any transfer, because the file proxy and session it takes from the
        /// singleton multimedia manager are used by Cancel, the transfers and view disposal.
        /// </summary>
        public void BeforInitialize()
        {
            this.multimediaHost = (MultimediaManager)SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton();
            MeetingClient client = this.multimediaHost.GetConnection(MultimediaDeviceType.WhiteBoard);
            this.coreProxy = client.GetConnection();
            this.session = client.GetSession();
            // The meeting client's courseware types, under which the server takes the folder query and download.
            this.FolderSyncInfoTypes = this.session.TransferTypes;
            // Any text the session raises is taken as a failure and formatted into an error naming
            // that text as the file.
            this.session.TextReceived += new ESBasic.CbGeneric<string>(this.displayException);
        }

        /// <summary>
        /// Calling this during an active run throws, because setVisiable requires the Idel state.
        /// </summary>
        public void Initialize(string serverRelativeDir, string _serverToken, ICoursewareTransferView view)
        {
            this.fileRelativePath = serverRelativeDir;
            this.serverToken = _serverToken;
            this.view = view;
            this.view.Disposed += new ESBasic.CbGeneric(this.onViewDisposed);
            this.view.CancelClicked += new ESBasic.CbGeneric(this.OnViewCancel);
            this.setVisiable(false);
        }

        private void OnViewCancel()
        {
            this.Cancel();
        }

        /// <summary>
        /// State is reset before the handlers run, so a SynchronizeCompleted subscriber can start a
        /// new run without setVisiable throwing.
        /// </summary>
        private void onTransferFail(string lastTransferingFileKey, string errorStr)
        {
            this.clearFileEvents();
            this.state = SynchronizePanelState.Idel;
            ESBasic.CbGeneric<string, bool, bool> handler = this.SynchronizeCompleted;
            handler?.Invoke(lastTransferingFileKey, this.isDownloading, false);
            // Prefers the list entry at transCount; URL downloads, where fileNames is null, and
            // runs whose index is past the end fall back to the key passed in.
            string failedFile = (this.fileNames != null && this.transCount < this.fileNames.Count) ? this.fileNames[this.transCount] : lastTransferingFileKey;
            this.view.OnTransferDisruptted(failedFile, errorStr);
        }

        private void displayException(string fileName)
        {
            this.onTransferFail(fileName, string.Format(ResourceStringDecoder.DecodeResourceString(21140), fileName));
        }

        /// <summary>
        /// Clears all per-run fields but leaves state alone; the transfer methods set state once
        /// work actually starts.
        /// </summary>
        private void setVisiable(bool visiable)
        {
            if (this.state != SynchronizePanelState.Idel)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(21180));
            }
            this.isCancel = false;
            this.transCount = 0;
            this.fileNames = null;
            this.toSaveDir = null;
            this.lastTransferingFileKey = null;
            this.dlUrlTask = null;
            this.view.SetVisiable(visiable);
        }

        /// <summary>
        /// The paths give both the names and, from the first path, the local folder; an empty array
        /// fails at filesPath[0] before any task starts.
        /// </summary>
        public void StartUpload(params string[] filesPath)
        {
            this.setVisiable(true);
            this.view.SetState4Downloading(ResourceStringDecoder.DecodeResourceString(21204), false);
            this.toSaveDir = ESBasic.Helpers.FileHelper.GetFileDirectory(filesPath[0]);
            this.isDownloading = false;

            this.fileNames = new List<string>();
            for (int i = 0; i < filesPath.Length; i++)
            {
                this.fileNames.Add(ESBasic.Helpers.FileHelper.GetFileNameNoPath(filesPath[i]));
            }

            // The upload runs on the thread pool, so this method returns before the first file is
            // sent.
            Task.Run(this.doUpload);
        }

        public void StartDownload(string currentDir, params string[] fileNames)
        {
            this.setVisiable(true);
            this.view.SetState4Downloading(ResourceStringDecoder.DecodeResourceString(21232), false);
            this.toSaveDir = currentDir;
            this.isDownloading = true;
            // An empty name list leaves fileNames null, which makes doDownload ask the server for
            // the folder's file list.
            this.fileNames = fileNames.Length == 0 ? null : new List<string>();

            for (int i = 0; i < fileNames.Length; i++)
            {
                this.fileNames.Add(ESBasic.Helpers.FileHelper.GetFileNameNoPath(fileNames[i]));
            }

            // The busy status is shown as soon as the task is queued, before the request reaches
            // the server.
            Task.Run(this.doDownload);
            this.view.SetState4Downloading(ResourceStringDecoder.DecodeResourceString(21260), true);
        }

        /// <summary>
        /// Runs on the caller's thread and does not use the file controller; progress, errors and
        /// completion come back through the task's callbacks.
        /// </summary>
        public void StartDownloadUrl(string currentDir, string fileUrl)
        {
            this.setVisiable(true);
            this.view.SetState4Downloading(ResourceStringDecoder.DecodeResourceString(21232), false);
            this.toSaveDir = currentDir;
            this.isDownloading = true;

            var fileName = ESBasic.Helpers.FileHelper.GetFileNameNoPath(fileUrl);
            // A URL with no name part fails at once. State is still Idel here, so onTransferFail
            // only notifies.
            if (string.IsNullOrEmpty(fileName))
            {
                this.onTransferFail(fileUrl, ResourceStringDecoder.DecodeResourceString(21284));
                return;
            }

            // The save path joins currentDir and the name with no separator. For example "docs/"
            // and "a.pdf" give "docs/a.pdf", so currentDir needs its trailing separator.
            this.dlUrlTask = new FileTransferTask(fileUrl, currentDir + fileName);
            this.dlUrlTask.AddCompleted(new ESBasic.CbGeneric<FileTransferTask>(this.DlUrlTask_TransferCompleted));
            this.dlUrlTask.AddError(new ESBasic.CbGeneric<FileTransferTask, string>(this.DlUrlTask_TransferError));
            this.dlUrlTask.AddProgressChanged(new ESBasic.CbGeneric<FileTransferTask, ulong, ulong>(this.DlUrlTask_TransferProgressChanged));
            // Downloading is set before the task starts so that Cancel, which returns early while
            // Idel, can reach it.
            this.state = SynchronizePanelState.Downloading;
            this.dlUrlTask.StartDownload();
            this.view.SetState4Downloading(ResourceStringDecoder.DecodeResourceString(21260), true);
            if (this.multimediaHost.SecurityLogEnabled)
            {
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21316), this.dlUrlTask.GetSavePath()));
            }
        }

        /// <summary>
        /// The task passes two sizes, which are handed to the view in the order it expects for
        /// total and transferred.
        /// </summary>
        private void DlUrlTask_TransferProgressChanged(FileTransferTask arg1, ulong arg2, ulong arg3)
        {
            this.view.ShowFileTransProgress(arg1.GetFileName(), arg2, arg3);
        }

        private void DlUrlTask_TransferError(FileTransferTask arg1, string arg2)
        {
            this.onTransferFail(arg1.GetFileName(), arg2);
            if (this.multimediaHost.SecurityLogEnabled)
            {
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21342), arg1.GetSavePath()));
            }
        }

        /// <summary>
        /// Completion takes the same path as controller transfers, then the view is hidden after a
        /// short pause on the callback thread.
        /// </summary>
        private void DlUrlTask_TransferCompleted(FileTransferTask task)
        {
            this.transCompleted(task.GetFileName());
            if (this.multimediaHost.SecurityLogEnabled)
            {
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21368), task.GetSavePath()));
            }
            Thread.Sleep(500);
            this.view.SetVisiable(false);
        }

        private void transCompleted(string lastTransferingFileKey)
        {
            this.clearFileEvents();
            this.state = SynchronizePanelState.Idel;
            this.SynchronizeCompleted?.Invoke(lastTransferingFileKey, this.isDownloading, true);
            this.view.OnTransferCompleted(lastTransferingFileKey, this.isDownloading);
        }

        /// <summary>
        /// Does nothing when a cancel has already been issued or no run is active. Otherwise it
        /// cancels by kind: the URL task, a receive from the server, or a send.
        /// </summary>
        public void Cancel()
        {
            if (this.isCancel || this.state == SynchronizePanelState.Idel)
            {
                return;
            }
            this.isCancel = true;
            if (this.dlUrlTask != null)
            {
                this.dlUrlTask.CancelDownload();
            }
            else if (this.isDownloading)
            {
                this.coreProxy.GetFileController().CancelReceiving(this.serverToken, this.lastTransferingFileKey);
            }
            else
            {
                this.coreProxy.GetFileController().CancelTransfering(this.lastTransferingFileKey);
            }
        }

        /// <summary>
        /// Runs on the thread pool. It resolves the file list, attaches the receive handlers and
        /// requests only the first file; later files are requested from FileTransCompletedHandler.
        /// </summary>
        private void doDownload()
        {
            try
            {
                // The folder listing is a synchronous query whose reply is deserialized into a
                // contract holding the file names.
                if (this.fileNames == null)
                {
                    byte[] dirBytes = Encoding.UTF8.GetBytes(this.fileRelativePath);
                    byte[] resBytes = this.coreProxy.GetMessageChannel().Query(this.serverToken, this.FolderSyncInfoTypes.ReqDirectoryInfo, dirBytes);
                    ResDirectoryContract dirContract = Serializer.GetInstance().Deserialize<ResDirectoryContract>(resBytes, 0);
                    this.fileNames = dirContract.Files;
                }
                // An empty folder ends the run here with state still Idel and no notification to
                // the view.
                if (this.fileNames.Count == 0)
                {
                    return;
                }
                this.state = SynchronizePanelState.Downloading;
                if (!Directory.Exists(this.toSaveDir))
                {
                    Directory.CreateDirectory(this.toSaveDir);
                }
                // Handlers are attached before the request is sent, so the incoming file request
                // is not missed.
                if (!this.isReceivingEventsAttached)
                {
                    this.coreProxy.GetFileController().FileRequestReceived += new FileSendCallback(this.FileRequestReceivedHandler);
                    this.coreProxy.GetFileController().FileReceivingEvents.AddFileSentListener(new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransStartedHandler));
                    this.coreProxy.GetFileController().FileReceivingEvents.FileTransCompleted += new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransCompletedHandler);
                    this.coreProxy.GetFileController().FileReceivingEvents.AddDisruptionListener(new ESBasic.CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.TransDisrupttedHandler));
                    this.coreProxy.GetFileController().FileReceivingEvents.AddProgressListener(new CbFileSendedProgress(this.FileTransProgressHandler));
                    this.isReceivingEventsAttached = true;
                }
                DownloadFileContract contract = new DownloadFileContract(this.fileRelativePath, this.fileNames[0]);
                this.coreProxy.GetMessageChannel().Send(this.serverToken, this.FolderSyncInfoTypes.DownloadFiles, Serializer.GetInstance().Serialize<DownloadFileContract>(contract));
                this.view.ShowNewTotalProgress(this.fileNames, 0, this.isDownloading);
            }
            catch (Exception exp)
            {
                // If the listing itself failed, no names are known, so the server folder is
                // reported instead.
                this.onTransferFail(this.fileNames == null ? this.fileRelativePath : this.fileNames[0], exp.Message);
            }
        }

        /// <summary>
        /// The key is recorded before the comment is checked, so Cancel refers to the latest
        /// incoming transfer even when that transfer is ignored.
        /// </summary>
        private void FileRequestReceivedHandler(string projectID, string senderID, string fileName, ulong totalSize, CacheFileItem resumedFileItem, string comment)
        {
            this.lastTransferingFileKey = projectID;
            CoursewareTransferParameters task = Comment4CoursewareTransfer.Parse(comment);
            // A request whose comment does not parse as a courseware comment is not answered here.
            if (task == null)
            {
                return;
            }
            // For example, toSaveDir "docs", separator '/' and relative path "a/b.pdf" give
            // "docs/a/b.pdf".
            string savePath = string.Concat(this.toSaveDir, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString(), task.FileRelativePath);
            // A relative path that resolves outside the save folder, such as one with "..", is
            // refused and the whole run fails.
            if (!isInsideDirectory(this.toSaveDir, savePath))
            {
                this.coreProxy.GetFileController().CancelReceiving(this.serverToken, projectID);
                this.onTransferFail(fileName, "Invalid file path: " + task.FileRelativePath);
                return;
            }
            // Creates any subfolders named in the relative path before receiving starts.
            ESBasic.Helpers.FileHelper.EnsureDirectoryExist(savePath);
            this.coreProxy.GetFileController().BeginReceiveFile(projectID, savePath);
            if (this.multimediaHost.SecurityLogEnabled)
            {
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21316), fileName));
            }
        }

        /// <summary>
        /// Adds a separator before resolving so that "/x/docs" does not match "/x/docs2/a". The
        /// strict length check also rejects the folder itself. The comparison is ordinal and
        /// therefore case-sensitive.
        /// </summary>
        private static bool isInsideDirectory(string dir, string path)
        {
            string root = Path.GetFullPath(string.Concat(dir, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString()));
            string full = Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Runs on the thread pool, mirrors doDownload for sending and sends only the first file;
        /// FileTransCompletedHandler sends the rest.
        /// </summary>
        private void doUpload()
        {
            try
            {
                if (this.fileNames.Count == 0)
                {
                    return;
                }
                this.state = SynchronizePanelState.Uploading;
                if (!this.isSendingEventsAttached)
                {
                    this.coreProxy.GetFileController().FileResponseReceived += new ESBasic.CbGeneric<FileCaching.Queries.FileTransferTask, bool>(this.CbFileResponseReceived);
                    this.coreProxy.GetFileController().FileSendingEvents.AddFileSentListener(new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransStartedHandler));
                    this.coreProxy.GetFileController().FileSendingEvents.FileTransCompleted += new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransCompletedHandler);
                    this.coreProxy.GetFileController().FileSendingEvents.AddDisruptionListener(new ESBasic.CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.TransDisrupttedHandler));
                    this.coreProxy.GetFileController().FileSendingEvents.AddProgressListener(new CbFileSendedProgress(this.FileTransProgressHandler));
                    this.isSendingEventsAttached = true;
                }
                string fileNameOnly = this.fileNames[0];
                // The comment carries the name and the server folder, and it is how the handlers
                // recognise this transfer as courseware.
                string postComment = Comment4CoursewareTransfer.BuildComment(fileNameOnly, this.fileRelativePath);
                // The out key is stored at once so that Cancel can stop this send.
                this.coreProxy.GetFileController().BeginSendFile(this.serverToken, string.Concat(this.toSaveDir, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString(), fileNameOnly), postComment, out this.lastTransferingFileKey);
                this.view.ShowNewTotalProgress(this.fileNames, 0, this.isDownloading);
            }
            catch (Exception exp)
            {
                // fileNames is never null on upload, so the first name is always available here.
                this.onTransferFail(this.fileNames[0], exp.Message);
            }
        }

        /// <summary>
        /// Only logs successful responses; a refusal is not handled here.
        /// </summary>
        private void CbFileResponseReceived(FileCaching.Queries.FileTransferTask project, bool isSuccess)
        {
            if (!isSuccess)
            {
                return;
            }
            if (this.multimediaHost.SecurityLogEnabled)
            {
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21394), project.ResolveFileName()));
            }
        }

        private void FileTransStartedHandler(FileTransferInfo args)
        {
            FileCaching.Queries.FileTransferTask project = (FileCaching.Queries.FileTransferTask)args;
            if (Comment4CoursewareTransfer.Parse(project.GetComment()) == null)
            {
                return;
            }
        }

        /// <summary>
        /// The progress event gives only a key, so the project is looked up to read its comment. The
        /// last package's progress can come after the receiver has completed and the project is gone.
        /// </summary>
        private void FileTransProgressHandler(string fileKey, ulong total, ulong transfered)
        {
            FileCaching.Queries.FileTransferTask project = this.coreProxy.GetFileController().GetTransferingProject(fileKey);
            if (project == null || Comment4CoursewareTransfer.Parse(project.GetComment()) == null)
            {
                return;
            }
            // The view receives the transfer key, not the file name, together with the sizes.
            this.view.ShowFileTransProgress(fileKey, total, transfered);
        }

        /// <summary>
        /// A disruption of any courseware transfer fails the whole run; the remaining files are not
        /// attempted.
        /// </summary>
        private void TransDisrupttedHandler(FileTransferInfo args, FileTransDisrupttedType error)
        {
            FileCaching.Queries.FileTransferTask project = (FileCaching.Queries.FileTransferTask)args;
            if (Comment4CoursewareTransfer.Parse(project.GetComment()) == null)
            {
                return;
            }
            // The disruption type's enum name becomes the error text shown to the view.
            this.onTransferFail(project.ResolveFileName(), error.ToString());
            if (this.multimediaHost.SecurityLogEnabled)
            {
                // The task keeps whether this side sends in its paused flag (see its constructor).
                string direction = project.GetIsPaused() ? ResourceStringDecoder.DecodeResourceString(21428) : ResourceStringDecoder.DecodeResourceString(21420);
                this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21436), direction, project.ResolveFileName()));
            }
        }

        /// <summary>
        /// The events removed with -= match delegates by target and method, so a freshly created
        /// delegate removes the one added earlier.
        /// </summary>
        private void clearFileEvents()
        {
            if (this.isReceivingEventsAttached)
            {
                this.coreProxy.GetFileController().FileRequestReceived -= new FileSendCallback(this.FileRequestReceivedHandler);
                this.coreProxy.GetFileController().FileReceivingEvents.RemoveFileSentListener(new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransStartedHandler));
                this.coreProxy.GetFileController().FileReceivingEvents.FileTransCompleted -= new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransCompletedHandler);
                this.coreProxy.GetFileController().FileReceivingEvents.RemoveDisruptionListener(new ESBasic.CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.TransDisrupttedHandler));
                this.coreProxy.GetFileController().FileReceivingEvents.RemoveProgressListener(new CbFileSendedProgress(this.FileTransProgressHandler));
                this.isReceivingEventsAttached = false;
            }
            if (!this.isSendingEventsAttached)
            {
                return;
            }
            this.coreProxy.GetFileController().FileResponseReceived -= new ESBasic.CbGeneric<FileCaching.Queries.FileTransferTask, bool>(this.CbFileResponseReceived);
            this.coreProxy.GetFileController().FileSendingEvents.RemoveFileSentListener(new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransStartedHandler));
            this.coreProxy.GetFileController().FileSendingEvents.FileTransCompleted -= new ESBasic.CbGeneric<FileTransferInfo>(this.FileTransCompletedHandler);
            this.coreProxy.GetFileController().FileSendingEvents.RemoveDisruptionListener(new ESBasic.CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.TransDisrupttedHandler));
            this.coreProxy.GetFileController().FileSendingEvents.RemoveProgressListener(new CbFileSendedProgress(this.FileTransProgressHandler));
            this.isSendingEventsAttached = false;
        }

        /// <summary>
        /// Runs on the controller's event thread. It counts only courseware-tagged transfers, then
        /// either starts the next file in the same direction or finishes the run.
        /// </summary>
        private void FileTransCompletedHandler(FileTransferInfo args)
        {
            try
            {
                FileCaching.Queries.FileTransferTask project = (FileCaching.Queries.FileTransferTask)args;
                if (Comment4CoursewareTransfer.Parse(project.GetComment()) == null)
                {
                    return;
                }
                if (this.multimediaHost.SecurityLogEnabled)
                {
                    // The task keeps whether this side sends in its paused flag (see its constructor).
                string direction = project.GetIsPaused() ? ResourceStringDecoder.DecodeResourceString(21428) : ResourceStringDecoder.DecodeResourceString(21420);
                    this.multimediaHost.GetLogger().LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(21464), direction, project.ResolveFileName()));
                }
                // Three files, for example: the first completion makes transCount 1 and starts
                // file 1, the second makes 2 and starts file 2, and the third makes 3, which ends
                // the run.
                this.transCount++;
                if (this.transCount < this.fileNames.Count)
                {
                    if (this.isDownloading)
                    {
                        // Each download is a fresh contract for the next name; the server's reply
                        // again arrives through FileRequestReceivedHandler.
                        DownloadFileContract contract = new DownloadFileContract(this.fileRelativePath, this.fileNames[this.transCount]);
                        this.coreProxy.GetMessageChannel().Send(this.serverToken, this.FolderSyncInfoTypes.DownloadFiles, Serializer.GetInstance().Serialize<DownloadFileContract>(contract));
                        this.view.ShowNewTotalProgress(this.fileNames, this.transCount, this.isDownloading);
                    }
                    else
                    {
                        string text = this.fileNames[this.transCount];
                        string comment = Comment4CoursewareTransfer.BuildComment(text, this.fileRelativePath);
                        // Each send overwrites the stored key, so Cancel always targets the file
                        // currently being sent.
                        this.coreProxy.GetFileController().BeginSendFile(this.serverToken, string.Concat(this.toSaveDir, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString(), text), comment, out this.lastTransferingFileKey);
                        this.view.ShowNewTotalProgress(this.fileNames, this.transCount, this.isDownloading);
                    }
                }
                else
                {
                    // transCount now equals the list length, so the last name is at transCount -
                    // 1.
                    this.transCompleted(this.fileNames[this.transCount - 1]);
                    // Blocks the controller's event thread for half a second after completion.
                    Thread.Sleep(500);
                }
            }
            catch (Exception exp)
            {
                // Math.Min keeps the index in range once transCount has reached the list length.
                this.onTransferFail(this.fileNames[Math.Min(this.transCount, this.fileNames.Count - 1)], exp.Message);
            }
        }
    }
}
