/*
 * Sends one file to a destination as a series of FilePackage blocks on a background thread or
 * task, reporting progress after each block and finally raising either the completion event or a
 * disruption notice. SendFile reads the stream into a buffer of currentBlockSize bytes, cuts it
 * into blockSize blocks, hands each block to packageSender and advances sendedSize. Cancel and
 * MonitorSpeed run from other threads and stop the loop through the volatile isStopSending flag,
 * which the loop checks before each block. NotifyDisrupted uses locker and isDisruptedNotified so
 * that handlers see at most one disruption, whichever path reports it first.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Communication.Plus.FileTransceiver;

namespace FileReceiving
{
    /// <summary>
    /// Controls the sending of one file.
    /// </summary>
    internal class FileSender : MyLTpZNJlwFlUN6Zwk2.GroupTransferTask
    {
        private static Random random = new Random();
        private aYkP8XNllPgXRnaxKYT.FileSenderBase packageSender;
        private IAgileLogger logger;
        /// <summary>
        /// Volatile so the sending loop sees a stop set by Cancel or MonitorSpeed on another thread
        /// without waiting for any other synchronisation.
        /// </summary>
        private volatile bool isStopSending;
        private FileTransDisrupttedType cancelReason;
        private string filePath;
        private Stream fileStream;
        private string destID;
        private ulong totalSize;
        private ulong sendedSize;
        private bool isFileRead;
        private bool isSendThreadStarted;
        /// <summary>
        /// Both handler fields start as empty delegates, so they can be invoked without a null
        /// check, and removing the last added handler leaves that empty delegate rather than null.
        /// </summary>
        private CbFileSendedProgress fileSendedProgress = delegate { };
        private CbFileTransDisruptted fileTransDisruptted = delegate { };
        private string transferKey;
        private int blockSize;
        private int sleepInterval;
        private int currentBlockSize;
        private Thread sendThread;
        private string cancelComment;
        private bool isDisruptedNotified;
        private object locker;
        /// <summary>
        /// The value of sendedSize at the previous MonitorSpeed call, used to tell whether any
        /// bytes went out in between.
        /// </summary>
        private ulong lastSendedSize;
        private bool isMonitorStarted;

        /// <summary>
        /// Adds without a lock: it builds the combined list and publishes it with CompareExchange,
        /// and if another thread changed the field in the meantime the loop retries on the newer
        /// value, so concurrent adds and removes are not lost.
        /// </summary>
        public void AddSendedProgressHandler(CbFileSendedProgress handler)
        {
            CbFileSendedProgress current = this.fileSendedProgress;
            CbFileSendedProgress comparand;
            do
            {
                comparand = current;
                CbFileSendedProgress combined = (CbFileSendedProgress)Delegate.Combine(comparand, handler);
                current = Interlocked.CompareExchange(ref this.fileSendedProgress, combined, comparand);
            }
            while (current != comparand);
        }

        /// <summary>
        /// Same compare-and-retry pattern as the add method; removing a handler that is not in the
        /// list leaves it unchanged, and the loop ends after one pass.
        /// </summary>
        public void RemoveSendedProgressHandler(CbFileSendedProgress handler)
        {
            CbFileSendedProgress current = this.fileSendedProgress;
            CbFileSendedProgress comparand;
            do
            {
                comparand = current;
                CbFileSendedProgress removed = (CbFileSendedProgress)Delegate.Remove(comparand, handler);
                current = Interlocked.CompareExchange(ref this.fileSendedProgress, removed, comparand);
            }
            while (current != comparand);
        }

        /// <summary>
        /// Same lock-free add as for progress handlers, applied to the disruption list.
        /// </summary>
        public void AddDisruptedHandler(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted current = this.fileTransDisruptted;
            CbFileTransDisruptted comparand;
            do
            {
                comparand = current;
                CbFileTransDisruptted combined = (CbFileTransDisruptted)Delegate.Combine(comparand, handler);
                current = Interlocked.CompareExchange(ref this.fileTransDisruptted, combined, comparand);
            }
            while (current != comparand);
        }

        /// <summary>
        /// Same lock-free removal as for progress handlers.
        /// </summary>
        public void RemoveDisruptedHandler(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted current = this.fileTransDisruptted;
            CbFileTransDisruptted comparand;
            do
            {
                comparand = current;
                CbFileTransDisruptted removed = (CbFileTransDisruptted)Delegate.Remove(comparand, handler);
                current = Interlocked.CompareExchange(ref this.fileTransDisruptted, removed, comparand);
            }
            while (current != comparand);
        }

        /// <summary>
        /// Raised when the whole file has been sent.
        /// </summary>
        public event CbFileTransCompleted FileTransCompleted = delegate { };

        /// <summary>
        /// Resuming is not supported here; the result is always false.
        /// </summary>
        public bool CanResume()
        {
            return false;
        }

        public string GetTransferKey()
        {
            return this.transferKey;
        }

        public void SetTransferKey(string key)
        {
            this.transferKey = key;
        }

        public string FilePath()
        {
            return this.filePath;
        }

        public int BlockSize()
        {
            return this.blockSize;
        }

        public void SetBlockSize(int size)
        {
            this.blockSize = size;
        }

        public int SleepInterval()
        {
            return this.sleepInterval;
        }

        public void SetSleepInterval(int interval)
        {
            this.sleepInterval = interval;
        }

        /// <summary>
        /// Asks the file system on each call instead of returning totalSize.
        /// </summary>
        public ulong FileSize()
        {
            return FileHelper.GetFileSize(this.filePath);
        }

        public int CurrentBlockSize()
        {
            return this.currentBlockSize;
        }

        public void SetCurrentBlockSize(int size)
        {
            this.currentBlockSize = size;
        }

        /// <summary>
        /// Captures the key together with the total and sent byte counts as they stand at the
        /// moment of the call.
        /// </summary>
        public Snapshots.FileRecord CreateTransferState()
        {
            return new Snapshots.FileRecord(this.transferKey, this.totalSize, this.sendedSize);
        }

        /// <summary>
        /// Returns at once in both modes: true queues SendFile on the thread pool, false starts a
        /// dedicated thread kept in sendThread.
        /// </summary>
        public void BeginSend(bool useTask)
        {
            if (useTask)
            {
                Task.Run(new Action(this.SendFile));
                return;
            }

            this.sendThread = new Thread(new ParameterizedThreadStart(this.SendThreadProc));
            this.sendThread.Start();
        }

        private void SendThreadProc(object state)
        {
            this.SendFile();
        }

        /// <summary>
        /// Reads the file chunk by chunk and sends each chunk in blocks.
        /// </summary>
        private void SendFile()
        {
            // Set first so that MonitorSpeed can tell a send that never began from one that
            // stalled later.
            this.isSendThreadStarted = true;
            try
            {
                // The read buffer is never smaller than one block.
                if (this.currentBlockSize < this.blockSize)
                {
                    this.currentBlockSize = this.blockSize;
                }

                byte[] buffer = new byte[this.currentBlockSize];
                byte[] block = new byte[this.blockSize];
                // Numbers the packages of this call; the first package gets 1, and because the
                // value is a byte, 255 is followed by 0.
                byte packageIndex = 0;

                while (this.sendedSize < this.totalSize && !this.isStopSending)
                {
                    ulong remaining = this.totalSize - this.sendedSize;
                    // Example: with 10 bytes remaining and a 64-byte buffer, the else branch makes
                    // a 10-byte buffer and reads exactly 10 bytes, so the final read never goes
                    // past the data left.
                    if (remaining > (uint)buffer.Length)
                    {
                        FileHelper.ReadFileData(this.fileStream, buffer, buffer.Length, 0);
                    }
                    else
                    {
                        buffer = new byte[remaining];
                        FileHelper.ReadFileData(this.fileStream, buffer, (int)remaining, 0);
                    }
                    // Tells MonitorSpeed that at least one read has returned, which separates a
                    // blocked read from a slow network.
                    this.isFileRead = true;

                    // Example: a 40-byte buffer with blockSize 16 gives 2 full blocks and an
                    // 8-byte tail sent separately below.
                    int blockCount = buffer.Length / this.blockSize;
                    int lastLength = buffer.Length % this.blockSize;

                    for (int i = 0; i < blockCount && !this.isStopSending; i++)
                    {
                        Buffer.BlockCopy(buffer, i * this.blockSize, block, 0, this.blockSize);
                        // sendedSize is advanced before the package is handed over, so progress
                        // counts bytes passed to the sender.
                        this.sendedSize += (uint)block.Length;
                        FilePackage package = new FilePackage(this.transferKey, packageIndex = (byte)(packageIndex + 1), block, PackageType.FileTransferingPackage);
                        this.packageSender.DOHBiS4gLTY(this.destID, package);
                        // Progress handlers run on the sending thread after each block.
                        this.fileSendedProgress(this.GetTransferKey(), this.totalSize, this.sendedSize);

                        // The optional pause after each block throttles sending; it is skipped
                        // once a stop has been requested.
                        if (this.sleepInterval > 0 && !this.isStopSending)
                        {
                            Thread.Sleep(this.sleepInterval);
                        }
                    }

                    // the rest that does not fill a whole block
                    if (lastLength > 0 && !this.isStopSending)
                    {
                        byte[] lastBlock = new byte[lastLength];
                        Buffer.BlockCopy(buffer, blockCount * this.blockSize, lastBlock, 0, lastLength);
                        this.sendedSize += (uint)lastBlock.Length;
                        FilePackage lastPackage = new FilePackage(this.transferKey, packageIndex = (byte)(packageIndex + 1), lastBlock, PackageType.FileTransferingPackage);
                        this.packageSender.DOHBiS4gLTY(this.destID, lastPackage);
                        this.fileSendedProgress(this.GetTransferKey(), this.totalSize, this.sendedSize);

                        if (this.sleepInterval > 0 && !this.isStopSending)
                        {
                            Thread.Sleep(this.sleepInterval);
                        }
                    }
                }

                // Completion is raised only if the loop ended without a stop. A NetworkSpeedSlow
                // stop is not reported here because MonitorSpeed has already reported it; other
                // reasons go through NotifyDisrupted, which drops repeats.
                if (!this.isStopSending)
                {
                    this.FileTransCompleted(this.GetTransferKey());
                }
                else if (this.cancelReason != FileTransDisrupttedType.NetworkSpeedSlow)
                {
                    this.NotifyDisrupted(this.cancelReason, this.cancelComment);
                }
            }
            catch (Exception ex)
            {
                // Any failure in reading or sending is logged and reported as InnerError with the
                // exception message.
                this.logger.Log(ex, Localization.ResourceCipher.ReadEmbeddedString(28292), ErrorLevel.High);
                this.NotifyDisrupted(FileTransDisrupttedType.InnerError, ex.Message);
            }
        }

        /// <summary>
        /// Only records the request; the loop notices it at its next check, and SendFile then
        /// reports the disruption on exit. For DestCancel with one particular embedded comment, the
        /// notice is raised here at once instead.
        /// </summary>
        public void Cancel(FileTransDisrupttedType reason, string comment)
        {
            this.isStopSending = true;
            this.cancelReason = reason;
            this.cancelComment = comment;

            if (reason == FileTransDisrupttedType.DestCancel && comment == Localization.ResourceCipher.ReadEmbeddedString(28410))
            {
                this.NotifyDisrupted(this.cancelReason, this.cancelComment);
            }
        }

        /// <summary>
        /// Raises the interruption only once.
        /// </summary>
        private void NotifyDisrupted(FileTransDisrupttedType reason, string comment)
        {
            // The lock makes the check and the set a single step across the sending thread, Cancel
            // and MonitorSpeed.
            lock (this.locker)
            {
                if (!this.isDisruptedNotified)
                {
                    this.isDisruptedNotified = true;
                    this.fileTransDisruptted(this.GetTransferKey(), reason, comment);
                }
            }
        }

        /// <summary>
        /// Called periodically; stops the transfer when nothing was sent since the last call.
        /// </summary>
        public void MonitorSpeed()
        {
            // Does nothing once the transfer has stopped.
            if (this.isStopSending)
            {
                return;
            }

            // The first call only records a baseline, so a stall can be detected no earlier than
            // the second call.
            if (!this.isMonitorStarted)
            {
                this.lastSendedSize = this.sendedSize;
                this.isMonitorStarted = true;
                return;
            }

            // Example: a baseline of 4096 and a current value of 8192 give 4096, so the baseline
            // moves on; equal values mean nothing was sent and the transfer is stopped.
            ulong sendedSinceLast = this.sendedSize - this.lastSendedSize;
            if (sendedSinceLast != 0ul)
            {
                this.lastSendedSize = this.sendedSize;
                return;
            }

            this.isStopSending = true;
            // The reason reflects how far sending got: the thread never ran, no read returned, or
            // reads worked but bytes stopped flowing.
            if (!this.isSendThreadStarted)
            {
                this.cancelReason = FileTransDisrupttedType.SendThreadNotStarted;
            }
            else if (!this.isFileRead)
            {
                this.cancelReason = FileTransDisrupttedType.ReadFileBlocked;
            }
            else
            {
                this.cancelReason = FileTransDisrupttedType.NetworkSpeedSlow;
            }
            // Passes whatever comment Cancel last stored, which may be null if Cancel was never
            // called.
            this.NotifyDisrupted(this.cancelReason, this.cancelComment);
        }
    }
}
