/*
 * Receives a folder transfer package by package, creating subfolders and one FileSendSession per
 * file, all inside the receiving root. SendFilePackage sorts each package by type: folder packages
 * create directories, next-file packages replace the current session, data packages go to that
 * session, and any other type raises FileTransCompleted. Session callbacks update folder-wide
 * counters, and listeners added here receive the folder's sessionId, totalLength and running byte
 * count. When a file is disrupted, its state is copied into fields so the resume constructor can
 * later rebuild that file's session and go on.
 */
using System;

namespace App.FileTransfer
{
    using SOLTADEX.Communication.Plus.FileTransceiver;
    using global::FileTransfer;
    using System.IO;
    using System.Threading;
    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.Helpers;
    using PropertySerialization;
    using global::FileTransfer;
    using Snapshots;
    class FileTransferClient: IFileTransferObserver
    {
        EventSafeTrigger eventSafeTrigger;
        /// <summary>
        /// Session for the file currently being received; each next-file package replaces it.
        /// </summary>
        FileSendSession session;
        IAgileLogger logger;
        string rootPath;
        string sourceAddress;
        /// <summary>
        /// Bytes received across the whole folder: completedBytes plus the current file's progress.
        /// </summary>
        ulong transferredBytes;
        /// <summary>
        /// relativeFilePath, fileLength, fileSentBytes and sourceAddress describe the interrupted
        /// file; they are set on disruption or restored from a cache item.
        /// </summary>
        string relativeFilePath;
        ulong fileLength;
        ulong fileSentBytes;
        ulong totalLength;
        string sessionId;
        string localPath;
        string password;
        /// <summary>
        /// Sum of the sizes of files already finished, so the current file's progress can be added
        /// on top.
        /// </summary>
        ulong completedBytes;
        CbFileSendedProgress fileSendedProgress;
        CbFileTransDisruptted fileTransDisruptted;
        CbGeneric<string> transCompleted;
        // Receives a folder under rootPath; each file's session is made when its first package is announced.
        public FileTransferClient(IAgileLogger logger, string sessionId, string rootPath, ulong totalLength, string password)
        {
            this.logger = logger;
            this.sessionId = sessionId;
            this.rootPath = rootPath;
            // GetLocalPath and GetFileName both return the root folder, not a single file.
            this.localPath = rootPath;
            this.totalLength = totalLength;
            this.password = password;
            eventSafeTrigger = new EventSafeTrigger();
            eventSafeTrigger.AgileLogger = logger;
        }
        // Resumes a folder from its cache item: the interrupted file goes on from the bytes its partial file holds.
        public FileTransferClient(IAgileLogger logger, string sessionId, string password, FileCaching.Items.CacheFileItem item)
            : this(logger, sessionId, item.GetETag(), item.GetSize(), password)
        {
            // The cache item's values are read in their stored roles; for example, GetCrc supplies
            // the interrupted file's received byte count.
            transferredBytes = item.GetBytesDownloaded();
            sourceAddress = item.GetFilePath();
            relativeFilePath = item.GetId();
            fileLength = item.GetBytesExpected();
            fileSentBytes = item.GetCrc();
            // Bytes of the files finished before the interrupted one, e.g. 250 folder bytes minus
            // 50 in the partial file gives 200.
            completedBytes = transferredBytes - fileSentBytes;
            // The resumed session gets the saved length, source address, the local path rebuilt as
            // rootPath plus the relative path, and the bytes already held.
            session = new FileSendSession(logger, sessionId, new FileCaching.Items.CacheFileItem(null, null, fileLength, DateTime.MinValue, sourceAddress, rootPath + relativeFilePath, fileSentBytes));
            // Wires the same three callbacks as a next-file package, so progress and disruption
            // work the same after a resume.
            session.AddFileTransDisruptedListener(OnFileTransDisruptted);
            session.FileTransCompleted += OnFileTransCompleted;
            session.AddFileSendedListener(OnFileSendedProgress);
        }
        public string GetFileName()
        {
            return rootPath;
        }
        public string GetSourceAddress()
        {
            return sourceAddress;
        }
        public ulong GetTransferredBytes()
        {
            return transferredBytes;
        }
        public string RelativeFilePath()
        {
            return relativeFilePath;
        }
        public ulong FileLength()
        {
            return fileLength;
        }
        public ulong FileSentBytes()
        {
            return fileSentBytes;
        }
        public void AddFileSendedListener(CbFileSendedProgress handler)
        {
            // Lock-free add: if another thread changes the field between the read and
            // CompareExchange, the loop retries with the newer list, so no handler is lost.
            CbFileSendedProgress current;
            CbFileSendedProgress original;
            current = fileSendedProgress;
            do
            {
                original = current;
                CbFileSendedProgress combined = (CbFileSendedProgress)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref fileSendedProgress, combined, original);
            } while (current != original);
        }
        public void RemoveFileSendedListener(CbFileSendedProgress handler)
        {
            CbFileSendedProgress current;
            CbFileSendedProgress original;
            current = fileSendedProgress;
            do
            {
                original = current;
                // Removing a handler that was never added leaves the list unchanged.
                CbFileSendedProgress combined = (CbFileSendedProgress)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref fileSendedProgress, combined, original);
            } while (current != original);
        }

        public void AddFileTransDisruptedListener(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted current;
            CbFileTransDisruptted original,combined;
            current = fileTransDisruptted;
            do
            {
                original = current;
                 combined = (CbFileTransDisruptted)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref fileTransDisruptted, combined, original);
            } while (current != original);
        }
        public void RemoveFileTransDisruptedListener(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted current;
            CbFileTransDisruptted original;
            current = fileTransDisruptted;
            do
            {
                original = current;
                CbFileTransDisruptted combined = (CbFileTransDisruptted)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref fileTransDisruptted, combined, original);
            } while (current != original);
        }


        /// <summary>
        /// Raised from SendFilePackage for the end of the folder, unlike transCompleted, which
        /// hears each file session's completion.
        /// </summary>
        public event CbGeneric<string> FileTransCompleted;
        public void AddTransCompletedHandler(CbGeneric<string> handler)
        {
            CbGeneric<string> current;
            CbGeneric<string> original;
            current = transCompleted;
            do
            {
                original = current;
                CbGeneric<string> combined = (CbGeneric<string>)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref transCompleted, combined, original);
            } while (current != original);
        }
        public void RemoveTransCompletedHandler(CbGeneric<string> handler)
        {
            CbGeneric<string> current;
            CbGeneric<string> original;
            current = transCompleted;
            do
            {
                original = current;
                CbGeneric<string> combined = (CbGeneric<string>)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref transCompleted, combined, original);
            } while (current != original);
        }
        public void SendFilePackage(FilePackage package)
        {
            try
            {
                if (package.PackageType == PackageType.NewChildFolder)
                {
                    string folder = System.Text.Encoding.UTF8.GetString(package.Data);
                    // Separators are swapped to the local style so paths sent from another
                    // platform map onto this file system.
                    folder = folder.Replace(FileHelper.GetFilePathSeparatorCharOpposite(), FileHelper.GetFilePathSeparatorChar());
                    string folderPath = CombineUnderRoot(folder);
                    // Existing folders are not an error for CreateDirectory.
                    System.IO.Directory.CreateDirectory(folderPath);
                    return;
                }

                if (package.PackageType == PackageType.FoldTransferingNextFile)
                {
                    // The old session is only logged if it got fewer bytes than its size; it is
                    // replaced whether or not it finished.
                    bool unfinished = session != null && session.GetTotalSize() > session.GetTransferredBytes();
                    if (unfinished)
                    {
                        logger.LogWithTime(string.Format("开始接收文件{0}", session.GetLocalPath()));
                    }

                    FoldTransferingNextFileInfo info = Serializer.GetInstance().Deserialize<FoldTransferingNextFileInfo>(package.Data, 0);
                    string relativePath = info.RelativeFilePath.Replace(FileHelper.GetFilePathSeparatorCharOpposite(), FileHelper.GetFilePathSeparatorChar());
                    string filePath = CombineUnderRoot(relativePath);
                    session = new FileSendSession(logger, sessionId, filePath, info.FileLength, password);
                    session.AddFileTransDisruptedListener(OnFileTransDisruptted);
                    session.FileTransCompleted += OnFileTransCompleted;
                    session.AddFileSendedListener(OnFileSendedProgress);
                    return;
                }

                if (package.PackageType == PackageType.FileTransferingPackage)
                {
                    // Data packages always go to the most recently announced file.
                    session.SendFilePackage(package);
                    return;
                }

                // Any package type not handled above ends the folder transfer.
                FileTransCompleted.Invoke(sessionId);
            }
            catch (System.Exception ex)
            {
                // Failures, including the IOException from CombineUnderRoot, are logged and
                // swallowed, so the caller gets no error.
                logger.Log(ex, "接受文件失败。", ErrorLevel.Standard);
            }
        }

        private string CombineUnderRoot(string relativePath)
        {
            // Plain concatenation, so the separator must come from rootPath's end or the relative
            // path's start.
            string combined = rootPath + relativePath;
            // Trailing separators are trimmed so "C:\recv\" and "C:\recv" compare equal.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(rootPath) ? "." : rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The prefix includes a separator, so "C:\recv2" is not taken as inside "C:\recv";
            // "..\x" under "C:\recv\" resolves to "C:\x" and is rejected.
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path is outside the receiving folder: " + relativePath);
            }
            // The joined path is returned as built, not normalized.
            return combined;
        }

        void OnFileSendedProgress(string projectId, ulong total, ulong sended)
        {
            // With totalLength 300 and a first file of 100 finished, 50 bytes into the second file
            // reports 150.
            transferredBytes = completedBytes + sended;
            fileSendedProgress(sessionId, totalLength, transferredBytes);
            bool fileDone = sended == total;
            if (!fileDone)
            {
                return;
            }

            // The session's size is added once the file is complete, so the next file's progress
            // starts above it.
            completedBytes += session.GetTotalSize();
        }
        void OnFileTransCompleted(string projectId)
        {
            // The loop breaks at once, so it acts as a single null-checked call.
            while (transCompleted != null)
            {
                transCompleted(projectId);
                break;
            }
        }

        private void OnFileTransDisruptted(string projectId, FileTransDisrupttedType disrupttedType, string cause)
        {
            // These are the values the resume constructor needs to rebuild this file's session.
            fileSentBytes = session.GetTransferredBytes();

            fileLength = session.GetTotalSize();
            sourceAddress = session.GetSourceAddress();

            // Strips the root prefix, the reverse of rootPath plus relative path:
            // "C:\recv\sub\a.txt" with root "C:\recv\" gives "sub\a.txt".
            relativeFilePath = session.GetFileName().Substring(rootPath.Length);

            // Listeners get the folder's sessionId, not the file session's projectId.
            fileTransDisruptted(sessionId, disrupttedType, cause);
        }


        public void Cancel(FileTransDisrupttedType disrupttedType, bool flag, string cause)
        {
            // Only the current file's session is cancelled.
            session.Cancel(disrupttedType, flag, cause);
        }
        public FileRecord GetTransferState()
        {
            // The record is folder-wide: the total length and bytes received over all files.
            return new FileRecord(sessionId, totalLength, transferredBytes);
        }
        public bool IsTransferring()
        {
            return true;
        }
        public string GetLocalPath()
        {
            return localPath;
        }
        public ulong GetTotalLength()
        {
            return totalLength;
        }
        public ulong GetFileSize() { return totalLength; }
        public void ProcessPending()
        {
            // Pending work is forwarded to the current file's session.
            session.ProcessPending();
        }
    }
}
