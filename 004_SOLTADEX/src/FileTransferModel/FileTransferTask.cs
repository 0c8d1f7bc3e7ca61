/*
 * Streams one file from disk to a destination address as numbered packages and reports progress,
 * completion or disruption through callbacks. StartSending runs SendFile on a pool task or a
 * dedicated thread. SendFile reads the file in buffer-sized chunks, cuts each chunk into blockSize
 * packages and hands them to the package sender, waiting while the sender has a backlog. Cancel
 * and MonitorTransferSpeed, called from other threads, stop the loop by setting the volatile
 * cancelled flag and record the reason in disruptedType and disruptedCause. NotifyDisrupted makes
 * the disrupted callback fire at most once, whichever path gets there first.
 */
using System;
using System.IO;
using System.Threading;
using SOLTADEX.Communication.Plus.FileTransceiver;
using ESBasic.Helpers;
using System.Threading.Tasks;

namespace FileTransferModel
{
    class FileTransferTask : TransferCore.TransferTaskBase
    {
        /// <summary>
        /// Creates the one Random shared by all instances.
        /// </summary>
        static FileTransferTask()
        {
            random = new Random();
        }

        private static Random random;

        private string filePath;
        private string destAddress;
        /// <summary>
        /// Byte position the send resumes from; sentSize starts here, so progress includes bytes
        /// sent before the resume.
        /// </summary>
        private ulong startOffset;
        /// <summary>
        /// Set from the stream length only when SendFile starts, so CreateFileInfo reports 0 for
        /// the total before then.
        /// </summary>
        private ulong totalSize;
        /// <summary>
        /// Advanced by the sending thread and read by MonitorTransferSpeed on another thread to
        /// detect a stall.
        /// </summary>
        private ulong sentSize;
        private PackageSending.PackageSender packageSender;
        private ESBasic.Loggers.IAgileLogger logger;
        /// <summary>
        /// Volatile so the sending loop sees a stop set by Cancel or MonitorTransferSpeed on
        /// another thread.
        /// </summary>
        private volatile bool cancelled = false;
        private FileTransDisrupttedType disruptedType;
        private string disruptedCause;
        /// <summary>
        /// Together with sendThreadStarted, lets MonitorTransferSpeed tell which stage a stalled
        /// transfer stopped in.
        /// </summary>
        private bool fileDataRead;
        private bool sendThreadStarted;
        /// <summary>
        /// Empty delegates as initial values let the callbacks be invoked without a null check.
        /// </summary>
        private CbFileSendedProgress fileSendedProgress = delegate { };
        private CbFileTransDisruptted fileTransDisruptted = delegate { };
        public event CbFileTransCompleted FileTransCompleted = delegate { };
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddSendProgressHandler(CbFileSendedProgress handler)
        {
            // Lock-free add: combine the handler with a snapshot and publish it only if no other
            // thread replaced the field meanwhile; otherwise retry with the value CompareExchange
            // returned.
            CbFileSendedProgress current = fileSendedProgress;
            CbFileSendedProgress previous;
            do
            {
                previous = current;
                CbFileSendedProgress combined = (CbFileSendedProgress)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref fileSendedProgress, combined, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveSendProgressHandler(CbFileSendedProgress handler)
        {
            CbFileSendedProgress current = fileSendedProgress;
            CbFileSendedProgress previous;
            do
            {
                previous = current;
                // Same compare-and-retry loop as the add, so a concurrent add or remove is never
                // lost.
                CbFileSendedProgress remaining = (CbFileSendedProgress)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref fileSendedProgress, remaining, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddDisruptedHandler(CbFileTransDisruptted handler)
        {
            // Same lock-free pattern as the progress handlers, applied to the disrupted callback
            // list.
            CbFileTransDisruptted current = fileTransDisruptted;
            CbFileTransDisruptted previous;
            do
            {
                previous = current;
                CbFileTransDisruptted combined = (CbFileTransDisruptted)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref fileTransDisruptted, combined, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveDisruptedHandler(CbFileTransDisruptted handler)
        {
            CbFileTransDisruptted current = fileTransDisruptted;
            CbFileTransDisruptted previous;
            do
            {
                previous = current;
                CbFileTransDisruptted remaining = (CbFileTransDisruptted)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref fileTransDisruptted, remaining, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsPaused()
        {
            return false;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetFileId()
        {
            return fileId;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFileId(string id)
        {
            fileId = id;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetFileName()
        {
            return FileHelper.GetFileNameNoPath(filePath);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetBlockSize()
        {
            return blockSize;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetBlockSize(int size)
        {
            blockSize = size;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetRetryDelay()
        {
            return retryDelay;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetRetryDelay(int delay)
        {
            retryDelay = delay;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ulong GetFileSize()
        {
            // Reads the size from the file each call instead of using totalSize, so it works
            // before sending starts.
            return FileHelper.GetFileSize(filePath);
        }
        private int blockSize;
        private int retryDelay;
        private int bufferSize;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetBufferSize()
        {
            return bufferSize;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetBufferSize(int size)
        {
            bufferSize = size;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TransferInfos.TransferStatus CreateFileInfo()
        {
            // Snapshot of id and counters; the counters may be mid-update while the sending thread
            // runs.
            return new TransferInfos.TransferStatus(fileId, totalSize, sentSize);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StartSending(bool useTask)
        {
            // True runs SendFile on the thread pool; false starts a dedicated thread and keeps it
            // in sendThread.
            if (useTask)
            {
                System.Threading.Tasks.Task.Run(new Action(SendFile));
            }
            else
            {
                sendThread = new Thread(SendThreadProc);
                sendThread.Start();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void SendThreadProc(object state)
        {
            SendFile();
        }
        private Thread sendThread;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void SendFile()
        {
            // Set first so MonitorTransferSpeed can tell a thread that never ran from one blocked
            // on reading.
            sendThreadStarted = true;
            FileStream stream = null;
            try
            {
                // FileShare.ReadWrite lets other handles keep the file open, including for
                // writing, while it is read.
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Resuming: with startOffset 4096 on a 10000-byte file, sentSize starts at 4096
                // and the loop sends the remaining 5904 bytes.
                stream.Seek((long)startOffset, SeekOrigin.Begin);
                totalSize = (ulong)stream.Length;
                sentSize = startOffset;
                // The read buffer must hold at least one whole block, or blockCount below would be
                // 0 and only a remainder would go out.
                if (bufferSize < blockSize)
                {
                    bufferSize = blockSize;
                }
                byte[] buffer = new byte[bufferSize];
                byte[] block = new byte[blockSize];
                // The index is a byte, so in the default unchecked context it wraps from 255 to 0
                // after 255 packages.
                byte packageIndex = 0;
                while (sentSize < totalSize && !cancelled)
                {
                    // With a 65536-byte buffer and 100000 bytes left, a full buffer is read; on
                    // the next pass 34464 are left, so the buffer is shrunk to that exact size for
                    // the final chunk.
                    ulong left = totalSize - sentSize;
                    if (left > (uint)buffer.Length)
                    {
                        FileHelper.ReadFileData(stream, buffer, buffer.Length, 0);
                    }
                    else
                    {
                        buffer = new byte[left];
                        FileHelper.ReadFileData(stream, buffer, (int)left, 0);
                    }
                    // Marks that a read returned, which MonitorTransferSpeed uses to rule out a
                    // blocked read.
                    fileDataRead = true;
                    // For a 34464-byte chunk and blockSize 8192 this gives 4 full blocks and a
                    // remainder of 1696. A blockSize of 0 throws here and is reported as
                    // InnerError by the catch.
                    int blockCount = buffer.Length / blockSize;
                    int remainder = buffer.Length % blockSize;
                    for (int i = 0; i < blockCount; i++)
                    {
                        if (cancelled)
                        {
                            break;
                        }
                        // The same block array is reused for every full block of every chunk.
                        Buffer.BlockCopy(buffer, i * blockSize, block, 0, blockSize);
                        sentSize += (uint)block.Length;
                        FilePackage package = new FilePackage(fileId, ++packageIndex, block, PackageType.FileTransferingPackage);
                        int waitCount = 0;
                        // Backpressure: while the sender holds 3 or more pending packages, sleep 5
                        // ms, up to 200 times (about one second), then send anyway.
                        while (waitCount < 200)
                        {
                            if (packageSender.GetPendingCount() >= 3)
                            {
                                System.Threading.Thread.Sleep(5);
                                waitCount++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        packageSender.Send(destAddress, package);
                        fileSendedProgress(GetFileId(), totalSize, sentSize);
                        // Optional fixed pause between packages, skipped once the task is
                        // cancelled.
                        if (retryDelay > 0 && !cancelled)
                        {
                            System.Threading.Thread.Sleep(retryDelay);
                        }
                    }

                    if (remainder > 0 && !cancelled)
                    {
                        // A fresh array sized to the remainder, so the last package of a chunk
                        // carries only file bytes.
                        byte[] lastBlock = new byte[remainder];
                        Buffer.BlockCopy(buffer, blockCount * blockSize, lastBlock, 0, remainder);
                        sentSize += (uint)lastBlock.Length;
                        FilePackage lastPackage = new FilePackage(fileId, ++packageIndex, lastBlock, PackageType.FileTransferingPackage);

                        packageSender.Send(destAddress, lastPackage);
                        fileSendedProgress(GetFileId(), totalSize, sentSize);
                        if (retryDelay > 0 && !cancelled)
                        {
                            System.Threading.Thread.Sleep(retryDelay);
                        }
                    }
                }
                // The loop ends when all bytes are counted or the task is cancelled; only an
                // uncancelled run reports completion.
                stream.Close();
                if (!cancelled)
                {
                    FileTransCompleted(GetFileId());
                }
                else if (disruptedType != FileTransDisrupttedType.NetworkSpeedSlow)
                {
                    NotifyDisrupted(disruptedType, disruptedCause);
                }

            }
            catch (Exception error)
            {
                // Any failure, including open, seek or read errors, is logged and reported as
                // InnerError; if a disruption was already reported, the once-only guard drops this
                // one.
                logger.Log(error, Resources.ResourceStringDecoder.DecodeResourceString(28292), ESBasic.Loggers.ErrorLevel.Standard);
                NotifyDisrupted(FileTransDisrupttedType.InnerError, error.Message);
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Cancel(FileTransDisrupttedType type, string cause)
        {
            // Only sets the flag; the loop checks it between packages, so a package already being
            // sent still goes out.
            cancelled = true;
            disruptedType = type;
            disruptedCause = cause;
            // For destination cancellation with this one cause, the disruption is reported at once
            // instead of after the sending loop exits.
            if (type == FileTransDisrupttedType.DestCancel && cause == Resources.ResourceStringDecoder.DecodeResourceString(28410))
            {
                NotifyDisrupted(disruptedType, disruptedCause);
            }
        }
        private string fileId;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void NotifyDisrupted(FileTransDisrupttedType type, string cause)
        {
            // The lock and flag make the callback fire once even when the sending thread, Cancel
            // and the monitor race to report.
            lock (disruptedLocker)
            {
                if (!disruptedNotified)
                {
                    disruptedNotified = true;
                    fileTransDisruptted(GetFileId(), type, cause);
                }
            }
        }

        private bool disruptedNotified;
        private object disruptedLocker = new object();
        private ulong lastSentSize;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MonitorTransferSpeed()
        {
            // Meant to be called periodically: the first call records a baseline, and each later
            // call checks whether sentSize moved since the previous call.
            if (cancelled)
            {
                return;
            }

            if (!monitorStarted)
            {
                lastSentSize = sentSize;
                monitorStarted = true;
                return;
            }

            // Unsigned subtraction is safe because sentSize only grows after sending starts.
            ulong sentSinceLastCheck = sentSize - lastSentSize;
            // Any progress, even one byte, resets the baseline; e.g. 8192 then 16384 passes, while
            // 16384 twice in a row stops the transfer.
            if (sentSinceLastCheck != 0)
            {
                lastSentSize = sentSize;
                return;
            }

            // No progress between two checks: stop the loop, then pick the cause by how far
            // sending got.
            cancelled = true;
            if (!sendThreadStarted)
            {
                // The send thread or task never began running.
                disruptedType = FileTransDisrupttedType.SendThreadNotStarted;
                NotifyDisrupted(disruptedType, disruptedCause);
                return;
            }

            if (!fileDataRead)
            {
                // Sending began but no file read has returned yet.
                disruptedType = FileTransDisrupttedType.ReadFileBlocked;
                NotifyDisrupted(disruptedType, disruptedCause);
                return;
            }
            // Data was read but no more bytes went out since the last check.
            disruptedType = FileTransDisrupttedType.NetworkSpeedSlow;
            NotifyDisrupted(disruptedType, disruptedCause);
        }

        private bool monitorStarted = false;
    }
}
