/*
 * Keeps six separate lists of file-transfer callbacks: started, accepted, queued, send progress,
 * disrupted and completed. Each list is a delegate field that is swapped whole with a lock-free
 * compare-and-swap loop, so threads can subscribe and unsubscribe at the same time without losing
 * an update. The private On methods read the current field once and invoke it on the calling
 * thread.
 */
using ESBasic;
using SOLTADEX.Communication.Plus.FileTransceiver;
using System;
using System.Threading;

namespace FileSending
{
    internal class FileTransferNotifier : IFileTransferService
    {
        /// <summary>
        /// Each field is null while it has no subscribers. Delegates are immutable, so the field is
        /// only ever replaced with a new combined delegate and never edited in place.
        /// </summary>
        private CbGeneric<FileTransferInfo> transferStarted;
        private CbGeneric<FileTransferInfo> transferAccepted;
        private CbGeneric<FileTransferInfo> transferQueued;
        private CbFileSendedProgress sendProgress;
        private CbGeneric<FileTransferInfo, FileTransDisrupttedType> transferDisrupted;
        private CbGeneric<FileTransferInfo> transferCompleted;

        /// <summary>
        /// Completion is the only list exposed as a C# event, but its accessors use the same retry
        /// loop as the Subscribe methods below.
        /// </summary>
        public event CbGeneric<FileTransferInfo> FileTransCompleted
        {
            add
            {
                // This snapshot is the value the compare-and-swap expects to find. If another
                // thread changes the field first, the loop reloads it and tries again.
                CbGeneric<FileTransferInfo> cbGeneric = transferCompleted;
                while (true)
                {
                    CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                    // CompareExchange writes the combined delegate only if the field still equals
                    // cbGeneric2, and it returns the value it found. For example, if thread A
                    // reads null, then thread B stores handler X before A swaps, A gets X back
                    // instead of null and retries with X + A's handler. Without the retry, X would
                    // be lost.
                    cbGeneric = Interlocked.CompareExchange(ref transferCompleted, Delegate.Combine(cbGeneric2, value) as CbGeneric<FileTransferInfo>, cbGeneric2);
                    // Reference equality means the swap took effect. Otherwise cbGeneric already
                    // holds the newer value for the next attempt.
                    if (cbGeneric == cbGeneric2)
                    {
                        return;
                    }
                }
            }
            remove
            {
                CbGeneric<FileTransferInfo> cbGeneric = transferCompleted;
                while (true)
                {
                    CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                    // Delegate.Remove takes out the last matching occurrence. If the handler is
                    // absent, the list is returned unchanged and the swap still succeeds. Removing
                    // the only handler leaves null.
                    cbGeneric = Interlocked.CompareExchange(ref transferCompleted, Delegate.Remove(cbGeneric2, value) as CbGeneric<FileTransferInfo>, cbGeneric2);
                    if (cbGeneric == cbGeneric2)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adding the same handler twice puts it in the list twice, so it runs twice per
        /// notification and needs two unsubscribes.
        /// </summary>
        public void SubscribeTransferStarted(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferStarted;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                // Combining with a null field just yields the handler itself, so the first
                // subscriber needs no special case.
                cbGeneric = Interlocked.CompareExchange(ref transferStarted, Delegate.Combine(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// This mirrors the subscribe loop, with Remove in place of Combine. It has the same retry
        /// rule and the same semantics for absent or duplicate handlers.
        /// </summary>
        public void UnsubscribeTransferStarted(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferStarted;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferStarted, Delegate.Remove(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        public void SubscribeTransferAccepted(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferAccepted;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferAccepted, Delegate.Combine(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        public void UnsubscribeTransferAccepted(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferAccepted;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferAccepted, Delegate.Remove(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        public void SubscribeTransferQueued(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferQueued;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferQueued, Delegate.Combine(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        public void UnsubscribeTransferQueued(CbGeneric<FileTransferInfo> handler)
        {
            CbGeneric<FileTransferInfo> cbGeneric = transferQueued;
            while (true)
            {
                CbGeneric<FileTransferInfo> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferQueued, Delegate.Remove(cbGeneric2, handler) as CbGeneric<FileTransferInfo>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Progress uses its own delegate type. It carries a path and two ulong counts instead of a
        /// FileTransferInfo.
        /// </summary>
        public void SubscribeSendProgress(CbFileSendedProgress handler)
        {
            CbFileSendedProgress progress = sendProgress;
            while (true)
            {
                CbFileSendedProgress progress2 = progress;
                progress = Interlocked.CompareExchange(ref sendProgress, Delegate.Combine(progress2, handler) as CbFileSendedProgress, progress2);
                if (progress == progress2)
                {
                    break;
                }
            }
        }

        public void UnsubscribeSendProgress(CbFileSendedProgress handler)
        {
            CbFileSendedProgress progress = sendProgress;
            while (true)
            {
                CbFileSendedProgress progress2 = progress;
                progress = Interlocked.CompareExchange(ref sendProgress, Delegate.Remove(progress2, handler) as CbFileSendedProgress, progress2);
                if (progress == progress2)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Disruption handlers also receive the FileTransDisrupttedType value that goes with the
        /// transfer.
        /// </summary>
        public void SubscribeTransferDisrupted(CbGeneric<FileTransferInfo, FileTransDisrupttedType> handler)
        {
            CbGeneric<FileTransferInfo, FileTransDisrupttedType> cbGeneric = transferDisrupted;
            while (true)
            {
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferDisrupted, Delegate.Combine(cbGeneric2, handler) as CbGeneric<FileTransferInfo, FileTransDisrupttedType>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        public void UnsubscribeTransferDisrupted(CbGeneric<FileTransferInfo, FileTransDisrupttedType> handler)
        {
            CbGeneric<FileTransferInfo, FileTransDisrupttedType> cbGeneric = transferDisrupted;
            while (true)
            {
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> cbGeneric2 = cbGeneric;
                cbGeneric = Interlocked.CompareExchange(ref transferDisrupted, Delegate.Remove(cbGeneric2, handler) as CbGeneric<FileTransferInfo, FileTransDisrupttedType>, cbGeneric2);
                if (cbGeneric == cbGeneric2)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The field is copied to a local before the null check. If another thread unsubscribed the
        /// last handler between the check and the call, reading the field twice could invoke null.
        /// </summary>
        private void OnTransferStarted(FileTransferInfo file)
        {
            CbGeneric<FileTransferInfo> handler = transferStarted;
            if (handler != null)
            {
                // Handlers run synchronously in subscription order on the caller's thread. If one
                // throws, the rest are skipped and the exception reaches the caller.
                handler(file);
            }
        }

        /// <summary>
        /// The path and both counts go to every progress handler exactly as received. No ratio or
        /// percentage is worked out here.
        /// </summary>
        private void OnSendProgress(string path, ulong allCount, ulong transsededCount)
        {
            CbFileSendedProgress handler = sendProgress;
            if (handler != null)
            {
                handler(path, allCount, transsededCount);
            }
        }

        private void OnTransferAccepted(FileTransferInfo file)
        {
            CbGeneric<FileTransferInfo> handler = transferAccepted;
            if (handler != null)
            {
                handler(file);
            }
        }

        /// <summary>
        /// The disruption type is forwarded unchanged alongside the file.
        /// </summary>
        private void OnTransferDisrupted(FileTransferInfo file, FileTransDisrupttedType disruptType)
        {
            CbGeneric<FileTransferInfo, FileTransDisrupttedType> handler = transferDisrupted;
            if (handler != null)
            {
                handler(file, disruptType);
            }
        }

        /// <summary>
        /// The list read here is the one filled through the FileTransCompleted event accessors.
        /// </summary>
        private void OnTransferCompleted(FileTransferInfo file)
        {
            CbGeneric<FileTransferInfo> handler = transferCompleted;
            if (handler != null)
            {
                handler(file);
            }
        }

        /// <summary>
        /// Like every other raise method, this does nothing when the list is null.
        /// </summary>
        private void OnTransferQueued(FileTransferInfo file)
        {
            CbGeneric<FileTransferInfo> handler = transferQueued;
            if (handler != null)
            {
                handler(file);
            }
        }
    }
}
