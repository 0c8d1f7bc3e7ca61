/*
 * Receives numbered file packages and writes them, in index order, into a stream the caller
 * opened. Each package carries a one-byte index: a package arriving early is parked in a 256-slot
 * cache, and the cache is drained forward after every in-order write. Every write adds to a byte
 * count and reports progress to the registered listeners. When that count equals the file length,
 * the stream is flushed and FileTransCompleted is raised. Each ProcessPending call compares the
 * received-package count with the count from its previous call, and cancels the transfer when
 * nothing new arrived. After Cancel, the stream is disposed and set to null, and later packages
 * are dropped.
 */
using SOLTADEX.Communication.Plus.FileTransceiver;
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.FileTransfer
{
    internal class FileSender : global::FileTransfer.IFileTransferObserver
    {
        #region item
        private ESBasic.Helpers.EventSafeTrigger eventSafeTrigger;
        private ESBasic.Loggers.IAgileLogger logger;
        /// <summary>
        /// Running total of written bytes. Completion is detected only when this exactly equals
        /// fileLength.
        /// </summary>
        private ulong transferredBytes;
        private System.IO.Stream stream;
        private ulong fileLength;
        private string projectID;
        /// <summary>
        /// Marked volatile so a write to this flag from one thread is seen by reads on another
        /// without a lock.
        /// </summary>
        private volatile bool cancelled;
        private string localPath;
        private SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress fileSendedProgress;
        private SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted fileTransDisruptted;
        /// <summary>
        /// Counts every package accepted, including those only cached. ProcessPending uses it as
        /// the sign that data is still arriving.
        /// </summary>
        private int receivedPackageCount;
        /// <summary>
        /// Index of the last package written. It starts at 0, so the first expected index is 1, and
        /// byte arithmetic wraps 255 to 0.
        /// </summary>
        private byte currentPackageIndex;
        /// <summary>
        /// One slot per possible byte index. A second package with the same index overwrites the
        /// first one still waiting in its slot.
        /// </summary>
        private SOLTADEX.Communication.Plus.FileTransceiver.FilePackage[] packageCaches;
        /// <summary>
        /// Value of receivedPackageCount as recorded by the previous ProcessPending call.
        /// </summary>
        private int lastRecordedCount;
        /// <summary>
        /// False until the first ProcessPending call, which only records a baseline.
        /// </summary>
        private bool started;
        #endregion

        // Receives into a stream the caller opened; fileLength bytes complete it.
        public FileSender(ESBasic.Loggers.IAgileLogger logger, string projectID, System.IO.Stream stream, ulong fileLength)
        {
            this.logger = logger;
            this.projectID = projectID;
            this.stream = stream;
            this.fileLength = fileLength;
            // The array size of 256 covers every value a byte index can take, so any pkg.Index is
            // a valid slot.
            this.packageCaches = new SOLTADEX.Communication.Plus.FileTransceiver.FilePackage[256];
            this.eventSafeTrigger = new ESBasic.Helpers.EventSafeTrigger();
            this.eventSafeTrigger.AgileLogger = logger;
        }

        /// <summary>
        /// 文件名称。
        /// </summary>
        public string GetFileName()
        {
            return Localization.ResourceCipher.ReadEmbeddedString(28140);
        }

        /// <summary>
        /// 来源地址。
        /// </summary>
        public string GetSourceAddress()
        {
            return Localization.ResourceCipher.ReadEmbeddedString(28140);
        }

        /// <summary>
        /// 已传输的字节数。
        /// </summary>
        public ulong GetTransferredBytes()
        {
            return this.transferredBytes;
        }

        /// <summary>
        /// 添加文件传输进度回调。
        /// </summary>
        public void AddFileSendedListener(CbFileSendedProgress listener)
        {
            // Lock-free add: it combines the listener into the current delegate and stores the
            // result only if the field has not changed meanwhile. Otherwise it retries with the
            // newer value.
            CbFileSendedProgress cbFileSendedProgress = this.fileSendedProgress;
            CbFileSendedProgress cbFileSendedProgress2;
            do
            {
                cbFileSendedProgress2 = cbFileSendedProgress;
                CbFileSendedProgress value2 = (CbFileSendedProgress)System.Delegate.Combine(cbFileSendedProgress2, listener);
                cbFileSendedProgress = System.Threading.Interlocked.CompareExchange(ref this.fileSendedProgress, value2, cbFileSendedProgress2);
            }
            while (cbFileSendedProgress != cbFileSendedProgress2);
        }

        /// <summary>
        /// 移除文件传输进度回调。
        /// </summary>
        public void RemoveFileSendedListener(CbFileSendedProgress listener)
        {
            // Same compare-exchange loop as the add. Delegate.Remove drops the last matching
            // occurrence and leaves the list unchanged if the listener is absent.
            CbFileSendedProgress cbFileSendedProgress = this.fileSendedProgress;
            CbFileSendedProgress cbFileSendedProgress2;
            do
            {
                cbFileSendedProgress2 = cbFileSendedProgress;
                CbFileSendedProgress value2 = (CbFileSendedProgress)System.Delegate.Remove(cbFileSendedProgress2, listener);
                cbFileSendedProgress = System.Threading.Interlocked.CompareExchange(ref this.fileSendedProgress, value2, cbFileSendedProgress2);
            }
            while (cbFileSendedProgress != cbFileSendedProgress2);
        }

        /// <summary>
        /// 添加文件传输中断回调。
        /// </summary>
        public void AddFileTransDisruptedListener(CbFileTransDisruptted listener)
        {
            // Same compare-exchange pattern as the progress listeners, applied to the disruption
            // delegate.
            var cbFileTransDisruptted = this.fileTransDisruptted;
            CbFileTransDisruptted cbFileTransDisruptted2;
            do
            {
                cbFileTransDisruptted2 = cbFileTransDisruptted;
                CbFileTransDisruptted value2 = (CbFileTransDisruptted)System.Delegate.Combine(cbFileTransDisruptted2, listener);
                cbFileTransDisruptted = System.Threading.Interlocked.CompareExchange(ref this.fileTransDisruptted, value2, cbFileTransDisruptted2);
            }
            while (cbFileTransDisruptted != cbFileTransDisruptted2);
        }

        /// <summary>
        /// 移除文件传输中断回调。
        /// </summary>
        public void RemoveFileTransDisruptedListener(CbFileTransDisruptted listener)
        {
            var cbFileTransDisruptted = this.fileTransDisruptted;
            CbFileTransDisruptted cbFileTransDisruptted2;
            do
            {
                cbFileTransDisruptted2 = cbFileTransDisruptted;
                CbFileTransDisruptted value2 = (CbFileTransDisruptted)System.Delegate.Remove(cbFileTransDisruptted2, listener);
                cbFileTransDisruptted = System.Threading.Interlocked.CompareExchange(ref this.fileTransDisruptted, value2, cbFileTransDisruptted2);
            }
            while (cbFileTransDisruptted != cbFileTransDisruptted2);
        }

        /// <summary>
        /// 文件传输完成。
        /// </summary>
        public event ESBasic.CbGeneric<string> FileTransCompleted;

        private void FireFileTransCompleted()
        {
            // Waits one second and then raises FileTransCompleted on this thread through the safe
            // trigger, passing the constructor's project ID.
            Thread.Sleep(1000);
            this.eventSafeTrigger.Action<string>(Localization.ResourceCipher.ReadEmbeddedString(27976), this.FileTransCompleted, this.projectID);
        }

        /// <summary>
        /// 处理文件包：按序写入，乱序的包先缓存，写入后顺带写入后续的缓存包。
        /// </summary>
        /// <param name="pkg"></param>
        public void SendFilePackage(FilePackage pkg)
        {
            // After Cancel, the stream is null, so any packages still arriving are ignored without
            // error.
            if (this.cancelled || this.stream == null)
            {
                return;
            }
            this.receivedPackageCount++;
            // Example: with currentPackageIndex at 0, index 1 is expected. If index 3 arrives
            // instead, it is stored in slot 3 and nothing is written yet.
            byte index = (byte)(this.currentPackageIndex + 1);
            if (pkg.Index != index)
            {
                this.packageCaches[pkg.Index] = pkg;
                return;
            }
            // Writes the expected package, then the loop writes following cached packages. With 2
            // and 3 cached after 1 arrives, it writes 1, 2 and 3 and stops at empty slot 4,
            // clearing each slot it uses.
            this.WritePackage(pkg);
            this.currentPackageIndex++;
            index = (byte)(this.currentPackageIndex + 1);
            while (this.packageCaches[index] != null)
            {
                FilePackage fp = this.packageCaches[index];
                this.packageCaches[index] = null;
                this.WritePackage(fp);
                this.currentPackageIndex++;
                index = (byte)(this.currentPackageIndex + 1);
            }
        }

        private void WritePackage(FilePackage fp)
        {
            try
            {
                // Any exception here, from the write or from a listener, is caught below and
                // reported as InnerError. The sender is not cancelled, so later packages are still
                // processed.
                this.stream.Write(fp.Data, 0, fp.Data.Length);
                this.transferredBytes += (ulong)fp.Data.Length;
                this.fileSendedProgress(fp.ProjectID, this.fileLength, this.transferredBytes);
                // Example: with fileLength 1000, packages of 400, 400 and 200 bytes complete the
                // transfer on the third write. A total that skips past 1000 never completes it.
                if (this.transferredBytes == this.fileLength)
                {
                    this.stream.Flush();
                    // Uses ActionAsyn rather than the Action call in FireFileTransCompleted, and
                    // passes the package's project ID instead of the constructor's.
                    this.eventSafeTrigger.ActionAsyn<string>(Localization.ResourceCipher.ReadEmbeddedString(27976), this.FileTransCompleted, fp.ProjectID);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, Localization.ResourceCipher.ReadEmbeddedString(28016), ESBasic.Loggers.ErrorLevel.High);
                this.fileTransDisruptted(this.projectID, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.InnerError, ex.Message);
            }
        }

        /// <summary>
        /// 取消传输。
        /// </summary>
        /// <param name="disrupttedType"></param>
        /// <param name="keyFile"></param>
        /// <param name="message"></param>
        public void Cancel(FileTransDisrupttedType disrupttedType, bool keyFile, string message)
        {
            // If the stream is already null, the method returns before notifying, so disruption
            // listeners hear of each stream's cancellation once. The finally block disposes the
            // stream even when Flush throws, and the outer catch swallows that exception before
            // notifying.
            try
            {
                if (this.stream == null)
                {
                    return;
                }
                this.cancelled = true;
                try
                {
                    this.stream.Flush();
                }
                finally
                {
                    this.stream.Dispose();
                    this.stream = null;
                }
            }
            catch (Exception)
            {
            }
            this.fileTransDisruptted(this.projectID, disrupttedType, message);
        }

        /// <summary>
        /// 传输状态。
        /// </summary>
        /// <returns></returns>
        public Snapshots.FileRecord GetTransferState()
        {
            // Builds a snapshot of the project ID, total length and bytes written so far.
            return new Snapshots.FileRecord(projectID, fileLength, transferredBytes);
        }

        /// <summary>
        /// 是否正在传输。
        /// </summary>
        /// <returns></returns>
        public bool IsTransferring()
        {
            return false;
        }

        /// <summary>
        /// 本地文件路径。
        /// </summary>
        /// <returns></returns>
        public string GetLocalPath()
        {
            return this.localPath;
        }

        /// <summary>
        /// 文件长度。
        /// </summary>
        /// <returns></returns>
        public ulong GetFileLength()
        {
            return this.fileLength;
        }

        public ulong GetFileSize() { return this.fileLength; }

        /// <summary>
        /// 超时、网速检测。
        /// </summary>
        public void ProcessPending()
        {
            // Once cancelled, no further checks run, so Cancel is not repeated from here.
            if (this.cancelled)
            {
                return;
            }
            if (!this.started)
            {
                // The first call only takes a baseline, so a transfer always gets at least one
                // full interval before a timeout.
                this.lastRecordedCount = this.receivedPackageCount;
                this.started = true;
                return;
            }
            // Packages received since the previous call. Any positive count resets the baseline
            // and keeps the transfer alive.
            int num = this.receivedPackageCount - this.lastRecordedCount;
            if (num > 0)
            {
                this.lastRecordedCount = this.receivedPackageCount;
                return;
            }
            // No progress in this interval. Example: counts of 0 then 0 give Timeout4FirstPackage,
            // while counts of 5 then 5 give NetworkSpeedSlow. Both cancel with an empty message.
            if (this.receivedPackageCount == 0)
            {
                this.Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.Timeout4FirstPackage, false, "");
            }
            else
            {
                this.Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.NetworkSpeedSlow, false, "");
            }
        }
    }
}
