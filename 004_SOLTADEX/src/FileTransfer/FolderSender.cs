/*
 * Sends a local folder tree to a partner user one file at a time, walking files and then
 * subfolders in name order. SendFolder runs on a pool task or a dedicated thread. For each folder
 * it sends a NewChildFolder package, and before each newly started file it sends a
 * FoldTransferingNextFile package. It then runs a FileTransferTask and blocks on manualResetEvent
 * until Resume or a disruption sets it. Per-file progress is folded into folder-level byte totals,
 * and disruption is latched once so the recursive walk unwinds and subscribers hear it once. An
 * undisrupted walk ends with a Finished package and the completion callback.
 */
using ESBasic.Helpers;
using ESBasic.Loggers;
using PropertySerialization;
using PackageSending;
using TransferInfos;
using FileTransferModel;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Resources;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TransferCore;

namespace FileTransfer
{
    // 文件夹递归发送时，文件之间要阻塞，否则会出现diskIO并发读写，导致传输极慢！
    internal class FolderSender : TransferTaskBase
    {
        /// <summary>
        /// Starts unsignalled and gates the walk: SendFolderContents waits on it after starting
        /// each file task, and Resume or OnTaskDisrupted sets it.
        /// </summary>
        ManualResetEvent manualResetEvent = new ManualResetEvent(false);

        #region constructor

        static FolderSender()
        {
            random = new Random();
        }

        #endregion

        #region privates

        private static readonly Random random;
        private PackageSender packageSender;
        /// <summary>
        /// Volatile so a read on any thread sees the latest write; StopAndWait returns early when
        /// it is set.
        /// </summary>
        private volatile bool isStopped;
        private FileTransDisrupttedType disruptType;
        private string rootPath;//本机文件夹路径，已确定
        private string destUserId; //伙伴机器的ID
        /// <summary>
        /// Folder-level counters: transferredBytes is completedBytes plus the current file's sent
        /// bytes. For example, with files of 100 and 50 bytes, once the first finishes
        /// completedBytes is 100, and 20 bytes into the second transferredBytes is 120.
        /// </summary>
        private ulong totalBytes;//总长度  
        private ulong completedBytes;//已发送完毕的文件的字节数     
        private ulong transferredBytes;//汇报进度的字节数    
        private FileTransferTask currentTask;
        /// <summary>
        /// Written only under disruptLocker; the walk reads it after each file and each subfolder
        /// to stop early.
        /// </summary>
        private bool isDisrupted;
        private IAgileLogger logger;
        /// <summary>
        /// Compared against a file's full path with rootPath cut off the front. With rootPath
        /// "C:\data", the file "C:\data\a\b.txt" gives "\a\b.txt".
        /// </summary>
        private string resumeFilePath; //续传时，起始文件的相对路径
        private ulong resumeOffset; //续传时，起始文件的偏移
        /// <summary>
        /// Seeded with empty delegates so these fields can be invoked without a null check; callers
        /// hold no reference to the empty delegate, so it stays in each list.
        /// </summary>
        private CbFileSendedProgress fileSendedProgress = delegate { };
        private CbFileTransDisruptted fileTransDisrupted = delegate { };
        private CbFileTransCompleted fileTransCompleted = delegate { };
        private string fileName;
        private int blockSize;
        private int timeout;
        private int maxRetries;
        private Thread workerThread;
        /// <summary>
        /// isResuming is fixed at the start of SendFolder, and resumePointReached latches true at
        /// the matching file. isResumeFile is true only while that one file is being handled.
        /// </summary>
        private bool isResuming;
        private bool resumePointReached;
        private bool isResumeFile;
        private object disruptLocker = new object();

        #endregion

        #region public methods

        /// <summary>
        /// Lock-free add: CompareExchange stores the combined delegate only if the field still
        /// holds the snapshot; otherwise it retries with the value another thread wrote.
        /// </summary>
        public void AddFileSendedProgress(CbFileSendedProgress handler)
        {
            CbFileSendedProgress eventSink;
            CbFileSendedProgress comparand;

            eventSink = fileSendedProgress;
            do
            {
                comparand = eventSink;
                eventSink = System.Threading.Interlocked.CompareExchange<CbFileSendedProgress>(ref fileSendedProgress, (CbFileSendedProgress)
                    Delegate.Combine(comparand, handler), comparand);
            }
            while (eventSink != comparand);
        }

        /// <summary>
        /// Same retry loop for removal; if the handler is not in the list, Delegate.Remove returns
        /// the list unchanged and the swap stores it back.
        /// </summary>
        public void RemoveFileSendedProgress(CbFileSendedProgress handler)
        {
            CbFileSendedProgress comparand;
            CbFileSendedProgress a;
            CbFileSendedProgress b;

            b = fileSendedProgress;
            do
            {
                a = b;
                comparand = (CbFileSendedProgress)Delegate.Remove(a, handler);
                b = System.Threading.Interlocked.CompareExchange<CbFileSendedProgress>(ref fileSendedProgress, comparand, a);
            }
            while (b != a);
        }

        /// <summary>
        /// Same compare-and-swap add as AddFileSendedProgress, for disruption handlers.
        /// </summary>
        public void AddFileTransDisrupted(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted eventSink;
            CbFileTransDisruptted comparand;

            eventSink = fileTransDisrupted;
            do
            {
                comparand = eventSink;
                eventSink = System.Threading.Interlocked.CompareExchange<CbFileTransDisruptted>(ref fileTransDisrupted, (CbFileTransDisruptted)
                    Delegate.Combine(comparand, handler), comparand);
            }
            while (eventSink != comparand);
        }

        /// <summary>
        /// Same compare-and-swap removal, for disruption handlers.
        /// </summary>
        public void RemoveFileTransDisrupted(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted comparand;
            CbFileTransDisruptted a;
            CbFileTransDisruptted b;

            b = fileTransDisrupted;
            do
            {
                a = b;
                comparand = (CbFileTransDisruptted)Delegate.Remove(a, handler);
                b = System.Threading.Interlocked.CompareExchange<CbFileTransDisruptted>(ref fileTransDisrupted, comparand, a);
            }
            while (b != a);
        }

        /// <summary>
        /// Event accessors use the same compare-and-swap loops, so concurrent subscribers are not
        /// lost.
        /// </summary>
        public event CbFileTransCompleted FileTransCompleted {
            add {                               
                CbFileTransCompleted eventSink;
                CbFileTransCompleted comparand;

                eventSink = fileTransCompleted;
                do
                {                    
                    comparand = eventSink;
                    eventSink = System.Threading.Interlocked.CompareExchange<CbFileTransCompleted>(ref fileTransCompleted, (CbFileTransCompleted)
                        Delegate.Combine(comparand, value), comparand);                    
                }
                while (eventSink != comparand);                
            }
            remove {                
                CbFileTransCompleted comparand;
                CbFileTransCompleted a;
                CbFileTransCompleted b;

                b = fileTransCompleted;
                do
                {
                    a = b;
                    comparand = (CbFileTransCompleted)Delegate.Remove(a, value);
                    b = System.Threading.Interlocked.CompareExchange<CbFileTransCompleted>(ref fileTransCompleted, comparand, a);
                }
                while (b != a);
            }
        }

        public bool CanSend()
        {
            return true;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        public void SetFileName(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Returns the last separator-delimited segment of rootPath, so "C:\data\photos" gives
        /// "photos"; a trailing separator yields an empty last segment.
        /// </summary>
        public string GetSourceFolderName()
        {
            string[] parts = rootPath.Trim().Split(FileHelper.GetFilePathSeparatorChar());
            return parts[parts.Length - 1];
        }

        public int GetBlockSize()
        {
            return this.blockSize;
        }

        public void SetBlockSize(int blockSize)
        {
            this.blockSize = blockSize;
        }

        public int GetTimeout()
        {
            return this.timeout;
        }

        public void SetTimeout(int timeout)
        {
            this.timeout = timeout;
        }

        public ulong GetTotalBytes()
        {
            return totalBytes;
        }

        public int GetMaxRetries()
        {
            return this.maxRetries;
        }

        public void SetMaxRetries(int maxRetries)
        {
            this.maxRetries = maxRetries;
        }

        /// <summary>
        /// With the pool, workerThread stays null, and each per-file task is started with
        /// workerThread == null, so file tasks follow the same threading mode as the folder walk.
        /// </summary>
        public void StartTransfer(bool useTaskPool)
        {
            if (useTaskPool)
            {
                Task.Run(new Action(this.SendFolder));
            }
            else
            {
                workerThread = new Thread(WorkerThreadEntry);
                workerThread.Start();
            }
        }

        /// <summary>
        /// Cancels the running file task, then raises disruption; the latch in OnTaskDisrupted
        /// keeps subscribers to one notification if the task also reports it.
        /// </summary>
        public void Cancel(FileTransDisrupttedType reason, string desc)
        {
            currentTask.Cancel(reason, desc);
            this.OnTaskDisrupted(fileName, reason, desc);
        }

        /// <summary>
        /// Snapshot of folder-level progress: the shared file name with total and transferred byte
        /// counts.
        /// </summary>
        public TransferStatus CreateTransferStatus()
        {
            return new TransferStatus(this.fileName, this.totalBytes, this.transferredBytes);
        }

        /// <summary>
        /// Releases the wait in SendFolderContents so the next file can start.
        /// </summary>
        public void Resume()
        {
            this.manualResetEvent.Set();
        }

        /// <summary>
        /// Stopping is forwarded to the file task currently running.
        /// </summary>
        public void StopAndWait()
        {
            if (isStopped)
            {
                return;
            }

            currentTask.StopAndWait();
        }

        #endregion

        #region private methods

        private void WorkerThreadEntry(Object state)
        {
            SendFolder();
        }

        /// <summary>
        /// Runs the whole walk on the calling thread; resume mode is decided from resumeFilePath
        /// before any package is sent.
        /// </summary>
        private void SendFolder()
        {
            this.isResuming = this.resumeFilePath != null;
            SendFolderContents(this.rootPath);
            if (this.isDisrupted)
            {
                return;
            }

            // The Finished package and completion callback are reached only when no file or folder
            // step disrupted the transfer.
            FilePackage pkg = new FilePackage(this.fileName, 0, null, PackageType.Finished);
            this.packageSender.n1YG9ux4Dx3(this.destUserId, pkg);
            this.fileTransCompleted(this.fileName);
        }

        /*
        遍历文件夹：
        1）先发送一个创建该文件夹的消息
        2）按名称顺序为每个文件创建新的sender发送过去，等到完成后，再继续
        3）最后递归处理每个子文件夹
        */
        private void SendFolderContents(string folderPath)
        {
            // An exception is logged here and disrupts the transfer. A recursive caller then sees
            // isDisrupted and returns.
            try
            {
                // 续传时，到达起始文件之前的文件夹不再通知
                if (!this.isResuming || this.resumePointReached)
                {
                    // 发送创建文件夹的消息
                    string sendPath = folderPath.Substring(rootPath.Length);
                    // The folder path is sent relative to rootPath, UTF-8 encoded, as the package
                    // payload.
                    byte[] tmp = Encoding.UTF8.GetBytes(sendPath);
                    FilePackage pkg = new FilePackage(this.fileName, 0, tmp, PackageType.NewChildFolder);
                    this.packageSender.n1YG9ux4Dx3(this.destUserId, pkg);
                }

                var directory = new DirectoryInfo(folderPath);
                // Only this folder's direct files; subfolders are handled by recursion after every
                // file here is done.
                var files = directory.GetFiles();

                // Files and subfolders are ordered by Name, so a resumed run meets files in the
                // same order and can skip up to resumeFilePath.
                Array.Sort(files, delegate (FileInfo f1, FileInfo f2) { return f1.Name.CompareTo(f2.Name); });
                for (int i = 0; i < files.Length; i++)
                {
                    // Cleared for each file so only the exact resume file is started at
                    // resumeOffset.
                    this.isResumeFile = false;
                    var tmpFile = files[i];
                    string sendPath = tmpFile.FullName.Substring(rootPath.Length);
                    if (this.isResuming && sendPath == this.resumeFilePath)
                    {
                        this.resumePointReached = true;
                        this.isResumeFile = true;
                    }

                    // Before the resume point is reached, files are skipped without sending
                    // anything.
                    if (this.isResuming && !this.resumePointReached)
                    {
                        continue;
                    }

                    // The resumed file continues at resumeOffset and gets no
                    // FoldTransferingNextFile package; every later file starts at offset 0 after
                    // its announcement.
                    if (this.isResumeFile)
                    {
                        currentTask = new FileTransferTask(this.logger, this.packageSender,
                            tmpFile.FullName, this.destUserId, this.resumeOffset);
                    }
                    else
                    {
                        FoldTransferingNextFileInfo nextFileInfo = new FoldTransferingNextFileInfo(sendPath, (ulong)tmpFile.Length);
                        byte[] nextFilePacketBuf = Serializer.GetInstance().Serialize<FoldTransferingNextFileInfo>(nextFileInfo);
                        FilePackage pkg = new FilePackage(this.fileName, 0, nextFilePacketBuf, PackageType.FoldTransferingNextFile);
                        //给recver发送下一个文件事件,这个yield事件一定先于 文件编辑器里面的内容而被接收到,因为两个消息是同一个socket保序通讯。
                        this.packageSender.n1YG9ux4Dx3(this.destUserId, pkg);

                        currentTask = new FileTransferTask(this.logger, this.packageSender,
                            tmpFile.FullName, this.destUserId, 0);
                    }
                    currentTask.SetBlockSize(this.blockSize);
                    currentTask.SetTimeout(this.timeout);
                    currentTask.SetMaxRetries(this.maxRetries);
                    currentTask.SetFileName(this.fileName);
                    currentTask.AddFileTransDisrupted(this.OnTaskDisrupted);
                    currentTask.AddFileSendedProgress(this.OnTaskSendedProgress);

                    // StartTransfer returns without waiting; blocking happens on the event below,
                    // which keeps folder files from being read from disk concurrently.
                    currentTask.StartTransfer(workerThread == null);

                    // 等待一个文件发送完毕，后面的文件才可以发送
                    this.manualResetEvent.WaitOne();
                    // Reset so the next file waits for a fresh signal rather than passing straight
                    // through.
                    this.manualResetEvent.Reset();
                    if (this.isDisrupted)
                    {
                        return;
                    }
                }

                // Subfolders are visited depth-first after this folder's files, each fully before
                // the next.
                var subDirectories = directory.GetDirectories();

                Array.Sort(subDirectories, delegate (DirectoryInfo f1, DirectoryInfo f2) { return f1.Name.CompareTo(f2.Name); });
                for (int i = 0; i < subDirectories.Length; i++)
                {
                    var subDirectory = subDirectories[i];
                    SendFolderContents(subDirectory.FullName);
                    if (this.isDisrupted)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this folder's step is logged and turned into an InnerError
                // disruption carrying the exception message.
                logger.Log(ex, ResourceStringDecoder.DecodeResourceString(28164), ErrorLevel.Standard);
                this.OnTaskDisrupted(this.fileName, FileTransDisrupttedType.InnerError, ex.Message);
            }
        }

        /// <summary>
        /// Progress is reported for the whole folder, under the folder's file name rather than the
        /// per-file path.
        /// </summary>
        private void OnTaskSendedProgress(string fileFullPath, ulong fileLength, ulong sendedLength)
        {
            this.transferredBytes = this.completedBytes + sendedLength;
            this.fileSendedProgress(this.fileName, this.totalBytes, this.transferredBytes);

            // A file's length joins completedBytes only after this report, so the next file's
            // progress builds on it.
            if (fileLength == sendedLength) //完成一个文件的时候
            {
                this.completedBytes += fileLength;
            } 
        }

        // 传输中断
        private void OnTaskDisrupted(string id, FileTransDisrupttedType t, string s)
        {
            // The lock makes check-and-set atomic, so only the first of concurrent disruptions
            // wakes the walk and notifies subscribers.
            lock (this.disruptLocker)
            {
                if (this.isDisrupted)
                {
                    return;
                }

                this.isDisrupted = true;
            }

            // Signalled outside the lock so a waiting walk wakes, sees isDisrupted and returns
            // through every recursion level.
            this.manualResetEvent.Set();
            this.fileTransDisrupted(this.fileName, t, s);
        }

        #endregion
    }
}
