/*
 * Receives a file or a folder tree into a local folder one file at a time, and reports progress,
 * completion and disruption for the whole transfer to its subscribers. HandlePackage sorts
 * incoming packages by type. Folder packages create directories, and each next-file package
 * replaces myFileReceiver with a new FileSender for that file. Data packages go to the current
 * FileSender, and any other type ends the task. The current FileSender's callbacks come back into
 * this object, which adds the sizes of finished files to the current file's bytes so progress
 * covers the whole transfer.
 */
using System;
using System.IO;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Communication.Plus.FileTransceiver;
using App.Transfer.Sending;
using Resources;

namespace App.Transfer
{
	internal class FileTransferTask : TransceiverCore.ProjectSession
    {
        #region Dynamic variables

        private EventSafeTrigger eventSafeTrigger;
        /// <summary>
        /// The FileSender for the file being written now; each FoldTransferingNextFile package
        /// replaces it, and data, cancel and suspend calls all go to whichever instance is current.
        /// </summary>
        private FileSender myFileReceiver;
        private IAgileLogger s_logger;
        private string folderPath; //folderPath 不是根文件夹路径，它只是本次发送的上级目录的路径。主要用于接收端校正文件发送端的相对路径。
        private string tempFilePath;
        private ulong transferredBytes;
        private string relativePath;
        private string fileName;
        private ulong fileAllBytesLength;//file or folder all bytes length
        private string senderUniqueID;
        /// <summary>
        /// Sum of the sizes of files in this transfer already received in full; it is added to the
        /// current file's bytes to give transferredBytes.
        /// </summary>
        private ulong lastProgressValue;
        /// <summary>
        /// Bytes of the current file already written when it was last disrupted, copied from its
        /// FileSender; GetSentPackages returns this value.
        /// </summary>
        private ulong byteOffset;
        /// <summary>
        /// Size of the file that was disrupted; GetPackageCount returns this value.
        /// </summary>
        private ulong byteLength;
        private string currentSendingFile;

        //Event
        private CbGeneric<string> _FileTransCompleted;
        /// <summary>
        /// Subscribers are added and removed under a lock on this instance; HandlePackage raises
        /// the event when a package of an unhandled type arrives.
        /// </summary>
        public event CbGeneric<string> FileTransCompleted
        {
            add { lock (this) { _FileTransCompleted += value; } }
            remove { lock (this) { _FileTransCompleted -= value; } }
        }
        private CbGeneric<string> _AfterHandleFiles;

        /// <summary>
        /// Takes a snapshot of the list and builds a combined delegate. It publishes the result
        /// only if the field still holds the snapshot, and otherwise retries with the fresh value.
        /// The other add and remove methods below use the same loop.
        /// </summary>
        public void AddCompletedCallback(CbGeneric<string> a)
        {
            CbGeneric<string> b;
            do
            {
                b = _AfterHandleFiles;
            } while (System.Threading.Interlocked.CompareExchange(ref _AfterHandleFiles, (CbGeneric<string>)Delegate.Combine(b, a), b) != b);
        }

        public void RemoveCompletedCallback(CbGeneric<string> a)
        {
            CbGeneric<string> b;
            do
            {
                b = _AfterHandleFiles;
            } while (System.Threading.Interlocked.CompareExchange(ref _AfterHandleFiles, (CbGeneric<string>)Delegate.Remove(b, a), b) != b);
        }

        #endregion

        #region public members

        public string GetLocalFolder()
        {
            return this.folderPath;
        }

        public string GetRemoteFolder()
        {
            return this.tempFilePath;
        }

        public ulong GetSentBytes()
        {
            return this.transferredBytes;
        }

        public string GetRelativePath()
        {
            return this.relativePath;
        }

        public ulong GetPackageCount()
        {
            return this.byteLength;
        }

        public ulong GetSentPackages()
        {
            return this.byteOffset;
        }

        private CbFileSendedProgress _CbFileSendedProgress;

        public void AddSendProgressHandler(CbFileSendedProgress a)
        {
            CbFileSendedProgress b;
            do
            {
                b = _CbFileSendedProgress;
            } while (System.Threading.Interlocked.CompareExchange(ref _CbFileSendedProgress, (CbFileSendedProgress)Delegate.Combine(b, a), b) != b);
        }

        public void RemoveSendProgressHandler(CbFileSendedProgress a)
        {
            CbFileSendedProgress b;
            do
            {
                b = _CbFileSendedProgress;
            } while (System.Threading.Interlocked.CompareExchange(ref _CbFileSendedProgress, (CbFileSendedProgress)Delegate.Remove(b, a), b) != b);
        }

        private CbFileTransDisruptted _CbFileDisrupttedCallback;
        public void AddDisruptedHandler(CbFileTransDisruptted a)
        {
            CbFileTransDisruptted b;
            do
            {
                b = _CbFileDisrupttedCallback;
            } while (System.Threading.Interlocked.CompareExchange(ref _CbFileDisrupttedCallback, (CbFileTransDisruptted)Delegate.Combine(b, a), b) != b);
        }
        public void RemoveDisruptedHandler(CbFileTransDisruptted a)
        {
            CbFileTransDisruptted b;
            do
            {
                b = _CbFileDisrupttedCallback;
            } while (System.Threading.Interlocked.CompareExchange(ref _CbFileDisrupttedCallback, (CbFileTransDisruptted)Delegate.Remove(b, a), b) != b);
        }

        public void HandlePackage(FilePackage package)
        {
            try
            {
                if (package.PackageType == PackageType.NewChildFolder)
                {
                    // The UTF-8 payload is a relative folder path. Swapping the opposite separator
                    // for the local one maps the other platform's paths onto local directories.
                    // CombineWithinFolder throws before anything is created if the path leaves the
                    // folder.
                    string relativeFolderPath = System.Text.Encoding.UTF8.GetString(package.Data).Replace(FileHelper.GetFilePathSeparatorCharOpposite(), FileHelper.GetFilePathSeparatorChar());
                    string p = this.CombineWithinFolder(relativeFolderPath);
                    System.IO.Directory.CreateDirectory(p);

                    return;
                }

                if (package.PackageType == PackageType.FileTransferingPackage)
                {
                    // Data for the file announced by the latest FoldTransferingNextFile package.
                    this.myFileReceiver.ReceivePackage(package);

                    return;
                }

                if (package.PackageType == PackageType.FoldTransferingNextFile)
                {
                    // If the previous file received fewer bytes than its declared size, its local
                    // path is logged before that receiver is replaced.
                    if (this.myFileReceiver != null && this.myFileReceiver.FileSize() > this.myFileReceiver.BytesSent())
                        this.s_logger.LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(27776), this.myFileReceiver.LocalPath()));

                    FoldTransferingNextFileInfo info = PropertySerialization.Serializer.GetInstance().Deserialize<FoldTransferingNextFileInfo>(package.Data, 0);
                    string fileRelativePath = info.RelativeFilePath.Replace(FileHelper.GetFilePathSeparatorCharOpposite(), FileHelper.GetFilePathSeparatorChar());
                    string filePathToRetore = this.CombineWithinFolder(fileRelativePath);
                    // The new FileSender writes to the checked target path and expects
                    // info.FileLength bytes; the subscriptions below route its progress,
                    // completion and disruption through this task.
                    this.myFileReceiver = new FileSender(this.s_logger, this.fileName, filePathToRetore, info.FileLength, this.senderUniqueID);
                    this.myFileReceiver.AddDisruptedHandler(new CbFileTransDisruptted(OnMyReceiveFileDisrupted));
                    this.myFileReceiver.FileTransCompleted += new CbGeneric<string>(OnMyReceiveFileCompleted);
                    this.myFileReceiver.AddSendProgressHandler(new CbFileSendedProgress(OnMyReceiveFileProgress));

                    return;
                }

                // Any other package type counts as the end of the transfer and raises
                // FileTransCompleted with the task's file name.
                this._FileTransCompleted(this.fileName);
            }
            catch (Exception ee)
            {
                // Errors, including an IOException from CombineWithinFolder, are logged at high
                // level and not rethrown, so only that package is dropped.
                this.s_logger.Log(ee, ResourceStringDecoder.DecodeResourceString(27842), ErrorLevel.High);
            }
        }
        /// <summary>
        /// Joins folderPath and the relative path by plain string concatenation, so folderPath
        /// needs a trailing separator. Both are resolved to full paths, and it throws unless the
        /// result stays inside folderPath. For example, C:\recv\ with sub\a.txt passes, while ..\x
        /// resolves to C:\x and throws. The unresolved combined string is returned.
        /// </summary>
        private string CombineWithinFolder(string relative)
        {
            string combined = this.folderPath + relative;
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(this.folderPath) ? "." : this.folderPath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            // Adding a separator to the resolved path lets an empty relative path, which resolves
            // to the folder itself, pass the prefix check.
            if (!(full + Path.DirectorySeparatorChar).StartsWith(baseFull, StringComparison.Ordinal))
            {
                throw new IOException("Path lies outside the target folder: " + relative);
            }
            return combined;
        }

        private void OnMyReceiveFileProgress(string fileFullPath, ulong totalRecBytes, ulong currentBytes)
        {
            // Whole-transfer progress is finished files plus the current file: after a 100-byte
            // file completes, lastProgressValue is 100, so 30 bytes into the next file
            // transferredBytes is 130.
            this.transferredBytes = this.lastProgressValue + currentBytes;
            this._CbFileSendedProgress(this.fileName, this.fileAllBytesLength, this.transferredBytes);

            // When the current file reports all its bytes, its size is added to lastProgressValue
            // for the files that follow.
            if (currentBytes == totalRecBytes)
            {
                this.lastProgressValue += this.myFileReceiver.FileSize();
            }
        }

        private void OnMyReceiveFileCompleted(string path)
        {
            // Passes each finished file's path to the callbacks registered through
            // AddCompletedCallback.
            if (this._AfterHandleFiles != null)
            {
                this._AfterHandleFiles(path);
            }
        }

        private void OnMyReceiveFileDisrupted(string filePath, FileTransDisrupttedType d, string errMsg)
        {
            // Stores the current file's position, size, temp path, and target path with the
            // folderPath prefix removed, so the getters can describe the interrupted file. The
            // disruption is then passed on under the task's file name.
            this.byteOffset = this.myFileReceiver.BytesSent();
            this.byteLength = this.myFileReceiver.FileSize();
            this.tempFilePath = this.myFileReceiver.TempFilePath();
            this.relativePath = this.myFileReceiver.TargetFilePath().Substring(this.folderPath.Length);
            this._CbFileDisrupttedCallback(this.fileName, d, errMsg);
         }

        public void Cancel(FileTransDisrupttedType type, bool informOtherSide, string msg)
        {
            // Only the current file's receiver is cancelled; type, informOtherSide and msg are
            // passed through unchanged.
            this.myFileReceiver.Cancel(type, informOtherSide, msg);
        }

        public TransferInfos.TransferStatus CreateTaskInfo()
        {
            return new TransferInfos.TransferStatus(this.fileName, this.fileAllBytesLength, this.transferredBytes);
        }
        #endregion

        public bool IsResumable()
        {
            // Returns true whatever the task's state.
            return true;
        }

        public string GetTaskName()
        {
            return this.currentSendingFile;
        }

        public ulong GetFileLength()
        {
            return this.fileAllBytesLength;
        }

        public void Suspend()
        {
            // Passes straight through to the current FileSender's MonitorTimeout.
            this.myFileReceiver.MonitorTimeout();
        }
    }
}
