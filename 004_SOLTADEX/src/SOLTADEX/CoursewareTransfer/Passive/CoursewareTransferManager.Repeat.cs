/*
 * Runs one courseware transfer session at a time between a local folder and a server-side relative
 * directory. Transfers go over a passive client's file and message channels, or through an HTTP
 * downloader for a single URL. Callers run BeforInitialize to get the connection and fallback
 * handler, then Initialize to bind the view, then one Start method. Each Start method first resets
 * the session fields through SetView, which throws unless the state is idle. For several files,
 * only the first is requested or sent from a worker task; each completion event advances index and
 * starts the next until the list runs out. Channel handlers are attached once per session; both
 * the success and failure paths remove them through CleanData, return the state to idle, and
 * notify SynchronizeCompleted and the view.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Helpers;
using SOLTADEX.Passive;
using SOLTADEX.Communication.Plus.FileTransceiver;
using App.Downloads;
using ConnectionCore;
using CoursewareTransfer.Fallback;
using FileCaching.Items;
using FileCaching.Queries;
using FileSendCallbacks;
using FileTransfer6;
using Localization;
using MultimediaConference;
using PropertySerialization;
using ServerInfo;
using Transport;

namespace SOLTADEX.CoursewareTransfer.Passive
{
    public class CoursewareTransferManager : ICoursewareTransferManager
    {
        /// <summary>
        /// Receives state text, progress and the final result; Initialize hooks its Disposed and
        /// CancelClicked events.
        /// </summary>
        private ICoursewareTransferView view;
        /// <summary>
        /// Passed as the target of every channel query, send, accept and cancel in this class.
        /// </summary>
        private string serverToken;
        private ClientBase passiveClientService;
        internal ConferenceManager multimediaManager;
        private FallbackTransferHandler fallbackTransferHandler;
        private HttpDownloader httpDownloader;
        /// <summary>
        /// Direction of the current session. Cancel and fileEvents_FileTransCompleted use it to
        /// choose the receiving or sending side, and it is reported to SynchronizeCompleted.
        /// </summary>
        private bool isDownloading;
        /// <summary>
        /// Local folder: the source folder for uploads (taken from the first path) and the target
        /// root for downloads.
        /// </summary>
        private string currentDir;
        private string serverRelativeDir;
        /// <summary>
        /// Bare file names in transfer order. For a folder download it stays null until the
        /// directory query on the worker task fills it.
        /// </summary>
        private List<string> fileNames;
        /// <summary>
        /// Position in fileNames of the file now in transit; SetView resets it to 0 and each
        /// completion event advances it.
        /// </summary>
        private int index;
        /// <summary>
        /// Set by the first Cancel of a session so later calls return early; SetView clears it for
        /// the next session.
        /// </summary>
        private volatile bool cancel;
        /// <summary>
        /// Id of the channel transfer in progress, which Cancel passes to the channel.
        /// BeginSendFile sets it for uploads, and channel_FileRequestReceived sets it for
        /// downloads.
        /// </summary>
        private string currentTransferId;
        /// <summary>
        /// The receiving and sending flags keep handlers from being attached twice, and tell
        /// CleanData which set to remove.
        /// </summary>
        private bool receivingEventsAdded;
        private bool sendingEventsAdded;

        /// <summary>
        /// Idle between sessions. SetView refuses to start a session unless it is idle, and Cancel
        /// does nothing while it is idle.
        /// </summary>
        private SynchronizePanelState state;
        internal SynchronizePanelState State { get { return this.state; } }

        /// <summary>
        /// Raised with the path, whether the session was a download, and true on success or false
        /// on failure.
        /// </summary>
        public event CbGeneric<string, bool, bool> SynchronizeCompleted;

        #region ICoursewareTransferManager 成员

        public CoursewareTransferTypes FolderSyncInfoTypes {set;get;}

        /// <summary>
        /// Runs when the view is disposed. It stops listening to the fallback handler, cancels any
        /// transfer in progress and detaches the channel handlers.
        /// </summary>
        private void OnClose()
        {
            this.fallbackTransferHandler.FileNameReceived -= new CbGeneric<string>(this.OnFallbackFileNameReceived);
            this.Cancel();
            this.CleanData();
        }

        /// <summary>
        /// 数据初始化
        /// </summary>
        public void BeforInitialize()
        {
            // The whiteboard session of the singleton conference manager supplies both the client
            // whose channels carry every transfer and the fallback handler.
            this.multimediaManager = (ConferenceManager)MultimediaManagerFactory.GetSingleton();
            MultimediaSession session = this.multimediaManager.GetConnection(MultimediaDeviceType.WhiteBoard);
            this.passiveClientService = session.GetConnection();
            this.fallbackTransferHandler = session.GetSessionInfo();
            // Any file name reported by the fallback handler ends the current session as a
            // failure.
            this.fallbackTransferHandler.FileNameReceived += new CbGeneric<string>(this.OnFallbackFileNameReceived);
        }

        /// <summary>
        /// 展示界面
        /// </summary>
        public void Initialize(string serverRelativeDir, string _serverToken, ICoursewareTransferView view)
        {
            this.serverRelativeDir = serverRelativeDir;
            this.serverToken = _serverToken;
            this.view = view;
            // Disposing the view runs OnClose, which cancels and cleans up.
            this.view.Disposed += OnClose;
            this.view.CancelClicked += OnCancelClicked;
            
            // Resets the session fields and hides the view. It throws if a transfer is still
            // running.
            this.SetView(false);
        }

        private void OnCancelClicked()
        {
            this.Cancel();
        }

        /// <summary>
        /// Failure path. It removes handlers, returns to idle and raises SynchronizeCompleted with
        /// false before telling the view. The view gets the file at index when a list exists, so
        /// with ["a","b"] and index 1 it reports "b"; without a list it reports toPath.
        /// </summary>
        private void OnTransferCompleted(string toPath, string reason)
        {
            this.CleanData();
            this.state = SynchronizePanelState.Idel;
            if (this.SynchronizeCompleted != null)
            {
                this.SynchronizeCompleted(toPath, this.isDownloading, false);

            }
            this.view.OnTransferDisruptted(this.fileNames == null ? toPath : this.fileNames[this.index], reason);
        }

        #region 界面显示相关

        /// <summary>
        /// The received text is used both as the reported path and inside the formatted reason.
        /// </summary>
        private void OnFallbackFileNameReceived(string msg)
        {
            this.OnTransferCompleted(msg, string.Format(Utils.Gs("src.SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager.9291"), msg));
        }
        //设置显示/ 关闭窗体
        private void SetView(bool enabled)
        {
            // Blocks a new session while one is running, before any field is touched.
            if (this.state != SynchronizePanelState.Idel)
            {
                throw new Exception(Utils.Gs("src.SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager.9297"));
            }
            // Clears everything left from the previous session, including a finished or failed URL
            // downloader.
            this.cancel = false;
            this.index = 0;
            this.fileNames = null;
            this.currentDir = null;
            this.currentTransferId = null;
            this.httpDownloader = null;
            this.view.SetVisiable(enabled);
        }


        #endregion

        /// <summary>
        /// 开始上传文件
        /// </summary>
        /// <param name="filesPath"></param>
        public void StartUpload(params string[] filesPath)
        {
            // Throws if another session is active, so a second start is refused before currentDir
            // or fileNames change.
            this.SetView(true);

            this.view.SetState4Downloading("开始上传文件。", false);

            // All files are assumed to share the first path's folder. Only bare names are kept, so
            // ["C:\d\a.ppt","C:\d\b.ppt"] gives a.ppt and b.ppt, and each is joined back to
            // currentDir when sent.
            this.currentDir = FileHelper.GetFileDirectory(filesPath[0]);
            this.isDownloading = false;
            this.fileNames = new List<string>();
            for (int i = 0; i < filesPath.Length; i++)
            {
                this.fileNames.Add(FileHelper.GetFileNameNoPath(filesPath[i]));
            }

            // The first send runs on a thread-pool task so the caller returns at once. The state
            // becomes Uploading on that task, not here.
            Task.Run(new Action(ThreadEntry_FileTransfer));
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void StartDownload(string currentDir, params string[] fileNames)
        {
            this.SetView(true);

            this.view.SetState4Downloading(ResourceCipher.ReadEmbeddedString(21232), false);

            this.currentDir = currentDir;
            this.isDownloading = true;
            // An empty list leaves fileNames null, which makes the worker task ask the server for
            // the whole directory's file list instead.
            this.fileNames = fileNames.Length == 0 ? null : new List<string>();
            for (int i = 0; i < fileNames.Length; i++)
            {
                this.fileNames.Add(FileHelper.GetFileNameNoPath(fileNames[i]));
            }

            // The worker sets the Downloading state and requests only the first file; the rest are
            // requested as each one completes.
            Task.Run(new Action(ThreadEntry_FileMultiReceive));

            this.view.SetState4Downloading("开始下载远程文件。", true);
        }

        public void StartDownloadUrl(string currentDir, string fileUrl)
        {
            this.SetView(true);

            this.view.SetState4Downloading(ResourceCipher.ReadEmbeddedString(21232), false);

            this.currentDir = currentDir;
            this.isDownloading = true;
           
            // The URL's last segment names the local file, which is appended to currentDir with no
            // separator added.
            string fileName = FileHelper.GetFileNameNoPath(fileUrl);
            // A URL with no file name fails at once. The state is still idle here, so the failure
            // path only notifies.
            if (string.IsNullOrEmpty(fileName))
            {
                this.OnTransferCompleted(fileUrl, ResourceCipher.ReadEmbeddedString(21284));
                return;
            }

            this.httpDownloader = new HttpDownloader(fileUrl, currentDir + fileName);
            this.httpDownloader.AddCompletedHandler(new CbGeneric<HttpDownloader>(this.httpDownloader_Completed));
            this.httpDownloader.AddFailedHandler(new CbGeneric<HttpDownloader, string>(this.httpDownloader_Failed));
            this.httpDownloader.AddProgressHandler(new CbGeneric<HttpDownloader, ulong, ulong>(this.httpDownloader_Progress));
            // The state is set before Start so that a Cancel during the download reaches
            // httpDownloader.Cancel.
            this.state = SynchronizePanelState.Downloading;
            this.httpDownloader.Start();

            this.view.SetState4Downloading("开始下载远程文件。", true);

            if (this.multimediaManager.SecurityLogEnabled)
            {
                this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21316), this.httpDownloader.GetUrl()));
            }
        }

        /// <summary>
        /// Progress is shown under the downloader's file name, not a channel transfer id.
        /// </summary>
        private void httpDownloader_Progress(HttpDownloader downloader, ulong cur, ulong total)
        {
            this.view.ShowFileTransProgress(downloader.GetFileName(), cur, total);
        }

        private void httpDownloader_Failed(HttpDownloader downloader, string reason)
        {
            this.OnTransferCompleted(downloader.GetFileName(), reason);
            if (this.multimediaManager.SecurityLogEnabled)
            {
                this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21342), downloader.GetUrl()));
            }
        }

        /// <summary>
        /// Reports success first, then hides the view half a second later.
        /// </summary>
        private void httpDownloader_Completed(HttpDownloader downloader)
        {
            this.OnSynchronizeCompleted(downloader.GetFileName());
            if (this.multimediaManager.SecurityLogEnabled)
            {
                this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21368), downloader.GetUrl()));
            }
            System.Threading.Thread.Sleep(500);
            this.view.SetVisiable(false);
        }

        /// <summary>
        /// 取消文件传输
        /// </summary>
        public void Cancel()
        {
            // Repeated calls and calls while idle do nothing. A URL download is cancelled on its
            // downloader, other downloads through the receiving side with the server token, and
            // uploads through the sending side.
            if (this.cancel || this.state == SynchronizePanelState.Idel)
            {
                return;
            }
            this.cancel = true;
            if (this.httpDownloader != null)
            {
                this.httpDownloader.Cancel();
            }
            else if (this.isDownloading)
            {
                // Downloads that are not from a URL are cancelled by transfer id on the receiving
                // side, together with the server token.
                this.passiveClientService.GetFileChannel().CancelReceiving(this.serverToken, this.currentTransferId);
            }
            else
            {
                ((IMessageHandler)this.passiveClientService.GetFileChannel()).CancelTransfering(this.currentTransferId);
            }
        }

        //处理文件夹的传输,多线程执行
        private void ThreadEntry_FileMultiReceive()
        {
            // Download worker. It fills the file list if needed, attaches the receiving handlers
            // and asks the server for the first file; fileEvents_FileTransCompleted requests the
            // rest.
            try
            {
                if (this.fileNames == null)
                {
                    // Sends serverRelativeDir as UTF-8 in a blocking query. The reply is
                    // deserialized as a ResDirectoryContract whose Files become the transfer list.
                    byte[] request = System.Text.Encoding.UTF8.GetBytes(this.serverRelativeDir);
                    byte[] response = this.passiveClientService.GetMessageChannel().Query(this.serverToken, this.FolderSyncInfoTypes.ReqDirectoryInfo, request);

                    var resDirectoryContract = Serializer.GetInstance().Deserialize<ResDirectoryContract>(response, 0);
                    this.fileNames = resDirectoryContract.Files;
                }

                // Nothing to transfer: returns without changing state or notifying the view or
                // SynchronizeCompleted.
                if (fileNames.Count == 0)
                {
                    return;
                }

                this.state = SynchronizePanelState.Downloading;

                // Creates the target root before any file is accepted into it.
                if (!System.IO.Directory.Exists(this.currentDir))
                {
                    System.IO.Directory.CreateDirectory(this.currentDir);
                }

                if (!this.receivingEventsAdded) // 保证只添加一次的监听
                {
                    this.passiveClientService.GetFileChannel().FileRequestReceived += new FileSendCallback(this.channel_FileRequestReceived);
                    this.passiveClientService.GetFileChannel().FileReceivingEvents.AddFileTransStartedHandler(new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransStarted));
                    this.passiveClientService.GetFileChannel().FileReceivingEvents.FileTransCompleted += new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransCompleted);
                    this.passiveClientService.GetFileChannel().FileReceivingEvents.AddFileTransDisruptedHandler(new CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.ShowFileTransDisrupttedReason));
                    this.passiveClientService.GetFileChannel().FileReceivingEvents.AddFileTransProgressHandler(new CbFileSendedProgress(this.ShowPrgress));
                    this.receivingEventsAdded = true;
                }

                // Files are requested one at a time by name. The server answers with a file
                // request that arrives in channel_FileRequestReceived.
                var wc = new DownloadFileContract(this.serverRelativeDir, this.fileNames[0]);
                this.passiveClientService.GetMessageChannel().Send(serverToken, this.FolderSyncInfoTypes.DownloadFiles, Serializer.GetInstance().Serialize<DownloadFileContract>(wc));

                // Shows the whole list with the first file (index 0) as current.
                this.view.ShowNewTotalProgress(this.fileNames, 0, this.isDownloading);
            }
            catch (Exception ee)
            {
                // Any failure while querying, creating the folder or sending the request ends the
                // session as failed.
                this.OnTransferCompleted(this.fileNames[0], ee.Message);
            }
        }

        /// <summary>
        /// Accepts an incoming file only when its comment parses as a courseware transfer. The save
        /// path is currentDir plus the relative path from the comment, not the sender's localPath.
        /// currentTransferId is recorded before the check, so Cancel targets the latest request.
        /// </summary>
        private void channel_FileRequestReceived(string transferId, string relativePath, string localPath, ulong fileSize, CacheFileItem fileItem, string comment)
        {
            this.currentTransferId = transferId;

            var transactionInfo = Comment4CoursewareTransfer.Parse(comment);
            if (transactionInfo == null)
            {
                return;
            }
            string baseDir = this.currentDir + FileHelper.GetFilePathSeparatorChar();
            var lpath = baseDir + transactionInfo.FileRelativePath;

            // A relative path that resolves outside currentDir, such as "..\x.ppt", is refused by
            // cancelling the receive, so nothing is written.
            if (!IsPathUnderDirectory(baseDir, lpath))
            {
                this.passiveClientService.GetFileChannel().CancelReceiving(serverToken, transferId);
                return;
            }

            // Parent folders for nested relative paths are created before AcceptFile is given
            // lpath as the save location.
            FileHelper.EnsureDirectoryExist(lpath);
            this.passiveClientService.GetFileChannel().AcceptFile(serverToken, transferId, lpath);

            if (this.multimediaManager.SecurityLogEnabled)
            {
                this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21316), localPath));
            }
        }

        /// <summary>
        /// Both paths are made absolute, which resolves ".." segments. The base gets a trailing
        /// separator so "C:\data" cannot match "C:\database\f". The comparison ignores case, and
        /// the length test rejects the base itself. Example: base "C:\d\" and "C:\d\sub\..\a.ppt"
        /// resolve to "C:\d\a.ppt", which is true; "C:\d\..\e.ppt" resolves to "C:\e.ppt", which is
        /// false.
        /// </summary>
        private static bool IsPathUnderDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) && fullPath.Length > fullBase.Length;
        }

        //处理文件夹的传输,多线程执行
        private void ThreadEntry_FileTransfer()
        {
            try
            {
                if (this.fileNames.Count == 0)
                {
                    return;
                }

                this.state = SynchronizePanelState.Uploading;

                if (!this.sendingEventsAdded) // 保证只添加一次的监听
                {
                    this.passiveClientService.GetFileChannel().FileResponseReceived += new CbGeneric<FileTransferTask, bool>(this.multimediaManager_FileResponseReceived);
                    this.passiveClientService.GetFileChannel().FileSendingEvents.AddFileTransStartedHandler(new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransStarted));
                    this.passiveClientService.GetFileChannel().FileSendingEvents.FileTransCompleted += new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransCompleted);
                    this.passiveClientService.GetFileChannel().FileSendingEvents.AddFileTransDisruptedHandler(new CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.ShowFileTransDisrupttedReason));
                    this.passiveClientService.GetFileChannel().FileSendingEvents.AddFileTransProgressHandler(new CbFileSendedProgress(this.ShowPrgress));
                    this.sendingEventsAdded = true;
                }

                string fileName = this.fileNames[0];
                // The event handlers parse this comment, and any transfer whose comment does not
                // parse is ignored by them.
                string comment = Comment4CoursewareTransfer.BuildComment(fileName, this.serverRelativeDir);
                ((IRunnable)this.passiveClientService.GetFileChannel()).BeginSendFile(this.serverToken, this.currentDir + FileHelper.GetFilePathSeparatorChar() + fileName, comment, out this.currentTransferId);

                // Shows the whole list with the first file as current.
                this.view.ShowNewTotalProgress(this.fileNames, 0, this.isDownloading);
            }
            catch (Exception ee)
            {
                // A send that fails to start ends the session as failed, reported under the first
                // file's name.
                this.OnTransferCompleted(this.fileNames[0], ee.Message); 
            }
        }

        /// <summary>
        /// 接收服务器的响应文件传输请求
        /// </summary>
        private void multimediaManager_FileResponseReceived(FileTransferTask task, bool success)
        {
            if (!success)
            {
                return;
            }

            if (this.multimediaManager.SecurityLogEnabled)
            {
                this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21394), task.ResolveFileName()));
            }
        }

        #region 监听文件传输相关事件（使用远程文件传输通道传输用）

        private void fileEvents_FileTransStarted(FileTransferInfo info)
        {
            var trans = (FileTransferTask)info;
            Comment4CoursewareTransfer.Parse(trans.GetErrorMessage());
        }

        /// <summary>
        /// Looks up the task by id to read its comment, so progress is shown only for transfers
        /// whose comment parses as a courseware transfer.
        /// </summary>
        void ShowPrgress(string idStr, ulong cur, ulong total)
        {
            FileTransferTask fileSender = this.passiveClientService.GetFileChannel().GetTransferingProject(idStr);
            //只有指定文件夹才允许生成
            var transactionInfo = Comment4CoursewareTransfer.Parse(fileSender.GetErrorMessage());
            if (transactionInfo == null)
            {
                return;
            }
            this.view.ShowFileTransProgress(idStr, cur, total);
        }
        #endregion

        /// <summary>
        /// Ends the session as failed, with the disruption type's name as the reason, unless the
        /// task's comment does not parse.
        /// </summary>
        private void ShowFileTransDisrupttedReason(FileTransferInfo info, FileTransDisrupttedType transDisrupttedType)
        {
            FileTransferTask fileSender = (FileTransferTask)info;
            //只有指定文件夹才允许生成
            var transactionInfo = Comment4CoursewareTransfer.Parse(fileSender.GetErrorMessage());
            if (transactionInfo == null)
            {
                return;
            }

            this.OnTransferCompleted(fileSender.ResolveFileName(), transDisrupttedType.ToString());

            bool securityLogEnabled = this.multimediaManager.SecurityLogEnabled;
            if (securityLogEnabled)
            {
                string str = fileSender.GetIsPaused() ? "文件路径通道" : "61713通道";
                this.multimediaManager.GetLogger().LogWithTime(string.Format(Utils.Gs("src.SOLTADEX.CoursewareTransfer.Passive.CoursewareTransferManager.9428"), str, fileSender.ResolveFileName()));
            }
        }

        /// <summary>
        /// Each removal builds a new delegate on the same method, and delegate equality lets -=
        /// match the one added earlier. Resetting the flags makes the next session attach the
        /// handlers again.
        /// </summary>
        private void CleanData()
        {
            if (this.receivingEventsAdded)
            {
                this.passiveClientService.GetFileChannel().FileRequestReceived -= new FileSendCallback(this.channel_FileRequestReceived);
                this.passiveClientService.GetFileChannel().FileReceivingEvents.RemoveFileTransStartedHandler(new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransStarted));
                this.passiveClientService.GetFileChannel().FileReceivingEvents.FileTransCompleted -= new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransCompleted);
                this.passiveClientService.GetFileChannel().FileReceivingEvents.RemoveFileTransDisruptedHandler(new CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.ShowFileTransDisrupttedReason));
                this.passiveClientService.GetFileChannel().FileReceivingEvents.RemoveFileTransProgressHandler(new CbFileSendedProgress(this.ShowPrgress));

                this.receivingEventsAdded = false;
            }

            if (this.sendingEventsAdded)
            {
                this.passiveClientService.GetFileChannel().FileResponseReceived -= new CbGeneric<FileTransferTask, bool>(this.multimediaManager_FileResponseReceived);
                this.passiveClientService.GetFileChannel().FileSendingEvents.RemoveFileTransStartedHandler(new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransStarted));
                this.passiveClientService.GetFileChannel().FileSendingEvents.FileTransCompleted -= new CbGeneric<FileTransferInfo>(this.fileEvents_FileTransCompleted);
                this.passiveClientService.GetFileChannel().FileSendingEvents.RemoveFileTransDisruptedHandler(new CbGeneric<FileTransferInfo, FileTransDisrupttedType>(this.ShowFileTransDisrupttedReason));
                this.passiveClientService.GetFileChannel().FileSendingEvents.RemoveFileTransProgressHandler(new CbFileSendedProgress(this.ShowPrgress));

                this.sendingEventsAdded = false;
            }
        }

        //处理传输多个文件的函数
        private void fileEvents_FileTransCompleted(FileTransferInfo info)
        {
            try
            {
                var fileSender = (FileTransferTask)info;
                //只有指定文件夹才允许生成
                var transactionInfo = Comment4CoursewareTransfer.Parse(fileSender.GetErrorMessage());
                if (transactionInfo == null)
                {
                    return;
                }

                if (this.multimediaManager.SecurityLogEnabled)
                {
                    string str = fileSender.GetIsPaused() ? "文件路径通道" : "61713通道";
                    this.multimediaManager.GetLogger().LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(21464), str, fileSender.ResolveFileName()));
                }

                // Must run before the comparison, because index still points at the file that just
                // finished.
                this.index++;
                if (this.index < this.fileNames.Count)
                {
                    // Downloads ask the server for the next name; uploads start sending the next
                    // local file, and BeginSendFile refreshes currentTransferId for Cancel.
                    if (this.isDownloading)
                    {
                        var wc = new DownloadFileContract(this.serverRelativeDir, this.fileNames[this.index]);
                        this.passiveClientService.GetMessageChannel().Send(serverToken, this.FolderSyncInfoTypes.DownloadFiles, Serializer.GetInstance().Serialize<DownloadFileContract>(wc));
                        this.view.ShowNewTotalProgress(this.fileNames, this.index, this.isDownloading);
                    }
                    else
                    {
                        string fileName = this.fileNames[this.index];
                        string comment = Comment4CoursewareTransfer.BuildComment(fileName, this.serverRelativeDir);
                        ((IRunnable)this.passiveClientService.GetFileChannel()).BeginSendFile(this.serverToken, this.currentDir + FileHelper.GetFilePathSeparatorChar() + fileName, comment, out this.currentTransferId);
                        this.view.ShowNewTotalProgress(this.fileNames, this.index, this.isDownloading);
                    }
                }
                else
                {
                    //完成文件传输
                    this.OnSynchronizeCompleted(this.fileNames[this.index - 1]);
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception ee)
            {
                // A failure while starting the next file ends the session as failed under that
                // file's name.
                this.OnTransferCompleted(fileNames[this.index], ee.Message);
            }
        }

        /// <summary>
        /// Success path, in the same order as OnTransferCompleted. The state becomes idle before
        /// SynchronizeCompleted runs, so a handler can start a new session without SetView
        /// throwing.
        /// </summary>
        private void OnSynchronizeCompleted(string toDir)
        {
            this.CleanData();

            this.state = SynchronizePanelState.Idel;

            if (this.SynchronizeCompleted != null)
            {
                this.SynchronizeCompleted(toDir, this.isDownloading, true);
            }

            // The view is told last, after handlers are removed and listeners have been notified.
            this.view.OnTransferCompleted(toDir, isDownloading);
        }


        #endregion
    }
}
