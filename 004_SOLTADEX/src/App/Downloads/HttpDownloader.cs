/*
 * Downloads one URL to a local file on a background thread and reports progress, completion,
 * failure or a stop through four callback lists. Callers register handlers with the Add/Remove
 * pairs, then Start launches DownloadWorker, which copies the response stream into the file in 1
 * KB chunks. Cancel and SetPaused only change flags that the worker polls between chunks, so they
 * take effect at its next loop check. The worker closes both streams through UninitFileInformation
 * before it picks which callback to raise, and its last write to state is the outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.IO;

using ESBasic;
using ESBasic.Helpers;
using SOLTADEX.CoursewareTransfer.Passive;

namespace App.Downloads
{
    /// <summary>
    /// Holds one download's flags, streams and callback lists; these fields are shared by the
    /// calling thread and the worker thread without any lock.
    /// </summary>
    class HttpDownloader
    {
        private string url;
        private string localPath;
        /// <summary>
        /// Set by Cancel and read by the worker loop as its stop signal; Start also tests it before
        /// launching a worker.
        /// </summary>
        private bool isStopped;
        /// <summary>
        /// Polled by the worker on each pass; while true the worker sleeps 100 ms per pass and
        /// reads nothing.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Kept as fields rather than locals so UninitFileInformation can close them from both the
        /// normal path and the exception path.
        /// </summary>
        private FileStream fileStream;
        private Stream responseStream;
        private Thread workerThread;
        private CbGeneric<HttpDownloader> downloadCompleted;
        private CbGeneric<HttpDownloader, ulong, ulong> progressChanged;
        private CbGeneric<HttpDownloader, string> downloadFailed;
        private CbGeneric<HttpDownloader> downloadStopped;
        /// <summary>
        /// Written by Start, Cancel, SetPaused and the worker; the worker's final write records how
        /// the run ended.
        /// </summary>
        private HttpDownloaderState state;

        public void AddCompletedHandler(CbGeneric<HttpDownloader> handler)
        {
            // Lock-free add: delegates are immutable, so Combine builds a new list and
            // CompareExchange installs it only if the field still holds the list that was read. If
            // another thread swapped it first, the loop retries with the newer list, so no
            // concurrent registration is lost.
            CbGeneric<HttpDownloader> current = downloadCompleted;
            CbGeneric<HttpDownloader> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader> updated = (CbGeneric<HttpDownloader>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref downloadCompleted, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void RemoveCompletedHandler(CbGeneric<HttpDownloader> handler)
        {
            // Same retry loop as the add; Delegate.Remove returns the list unchanged when the
            // handler is absent and null when the last handler is removed.
            CbGeneric<HttpDownloader> current = downloadCompleted;
            CbGeneric<HttpDownloader> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader> updated = (CbGeneric<HttpDownloader>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref downloadCompleted, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void AddProgressHandler(CbGeneric<HttpDownloader, ulong, ulong> handler)
        {
            // Same compare-and-swap pattern for progress handlers, which receive the downloader,
            // the total byte count and the bytes received so far.
            CbGeneric<HttpDownloader, ulong, ulong> current = progressChanged;
            CbGeneric<HttpDownloader, ulong, ulong> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader, ulong, ulong> updated = (CbGeneric<HttpDownloader, ulong, ulong>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref progressChanged, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void RemoveProgressHandler(CbGeneric<HttpDownloader, ulong, ulong> handler)
        {
            CbGeneric<HttpDownloader, ulong, ulong> current = progressChanged;
            CbGeneric<HttpDownloader, ulong, ulong> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader, ulong, ulong> updated = (CbGeneric<HttpDownloader, ulong, ulong>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref progressChanged, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void AddFailedHandler(CbGeneric<HttpDownloader, string> handler)
        {
            // Same compare-and-swap pattern for failure handlers, which receive the downloader and
            // a message.
            CbGeneric<HttpDownloader, string> current = downloadFailed;
            CbGeneric<HttpDownloader, string> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader, string> updated = (CbGeneric<HttpDownloader, string>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref downloadFailed, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void RemoveFailedHandler(CbGeneric<HttpDownloader, string> handler)
        {
            CbGeneric<HttpDownloader, string> current = downloadFailed;
            CbGeneric<HttpDownloader, string> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader, string> updated = (CbGeneric<HttpDownloader, string>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref downloadFailed, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void AddStoppedHandler(CbGeneric<HttpDownloader> handler)
        {
            // Same compare-and-swap pattern for handlers raised when a run ends through Cancel.
            CbGeneric<HttpDownloader> current = downloadStopped;
            CbGeneric<HttpDownloader> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader> updated = (CbGeneric<HttpDownloader>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref downloadStopped, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        public void RemoveStoppedHandler(CbGeneric<HttpDownloader> handler)
        {
            CbGeneric<HttpDownloader> current = downloadStopped;
            CbGeneric<HttpDownloader> previous;
            do
            {
                previous = current;
                CbGeneric<HttpDownloader> updated = (CbGeneric<HttpDownloader>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref downloadStopped, updated, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        /// <summary>
        /// The current state of the downloader.
        /// </summary>
        public HttpDownloaderState GetState()
        {
            return state;
        }


        public string GetFileName() { return FileHelper.GetFileNameNoPath(localPath); }

        public string GetUrl() { return url; }


        /// <summary>
        /// A worker is launched only while isStopped is true, for example after Cancel. The flag
        /// is cleared and state becomes Running before the thread starts, so a second Start is
        /// refused and the worker's final state is kept.
        /// </summary>
        public void Start()
        {
            if (isStopped)
            {
                isStopped = false;
                state = HttpDownloaderState.Running;
                workerThread = new Thread(DownloadWorker);
                workerThread.Start();
            }
        }

        public void Cancel()
        {
            if (!isStopped)
            {
                // Only sets the flag; the worker sees it at its next loop check, after any
                // blocking Read returns. If the last chunk of a known length was already read, the
                // worker still reports Completed and overwrites this state.
                isStopped = true;
                state = HttpDownloaderState.Cancelled;
            }
        }

        public void SetPaused(bool pause)
        {
            // State changes here at once, before the worker notices the flag on its next pass.
            paused = pause;
            if (pause)
            {
                state = HttpDownloaderState.Paused;
            }
            else
            {
                state = HttpDownloaderState.Running;
            }
        }

        private void DownloadWorker()
        {
            try
            {
                // Any old file is removed first, and FileShare.ReadWrite lets others open the
                // partial file while it is being written.
                if (File.Exists(localPath))
                    File.Delete(localPath);
                fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                //HttpWebRequest：提供 HttpWebRequest 类，它实现通过 HTTP 1.0 和 1.1 协议来查找和检索统一资源标识符 (URI) 的完全可靠的功能。
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;

                // ContentLength is -1 when the server sends no length. In that case the loop runs
                // to the end of the stream and the run counts as complete unless cancelled.
                bool lengthKnown = webResponse.ContentLength >= 0;
                ulong completeLen = lengthKnown ? (ulong)webResponse.ContentLength : ulong.MaxValue;  //文件大小 
                responseStream = webResponse.GetResponseStream();  //负责流读取 
                ulong readLen = 0;

                byte[] buffer = new byte[1024];
                // The first chunk is read before the loop so the condition can test size; a paused
                // pass skips reading and keeps this chunk in buffer until resume.
                int size = responseStream.Read(buffer, 0, buffer.Length);

                // Example: with ContentLength 3000 and full reads of 1024, 1024 and 952 bytes,
                // readLen goes 1024, 2048, 3000 and the loop ends on the length test without
                // waiting for Read to return 0. Read may return fewer bytes than asked, so chunk
                // sizes can vary.
                while (size > 0 && !isStopped && readLen < completeLen)
                {
                    //暂停。
                    if (paused)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }

                    readLen += (ulong)size;
                    fileStream.Write(buffer, 0, size);
                    // Progress arguments are total first, then received; when no length was sent
                    // the total is ulong.MaxValue.
                    if (progressChanged != null)
                        progressChanged(this, completeLen, readLen);
                    size = responseStream.Read(buffer, 0, buffer.Length);
                }

                // Both streams are closed before any callback runs, so handlers see the file
                // already closed.
                UninitFileInformation();

                // Anything short of the advertised length sets state to Cancelled. Cancelling is
                // reported as a stop; the stream ending early is reported as a failure.
                if (lengthKnown ? readLen >= completeLen : !isStopped)
                {
                    state = HttpDownloaderState.Completed;
                    if (downloadCompleted != null)
                        downloadCompleted(this);
                }
                else
                {
                    state = HttpDownloaderState.Cancelled;
                    // isStopped tells a Cancel apart from a stream that ended early; the failure
                    // message for the latter comes from the embedded resource store.
                    if (isStopped)
                    {
                        if (downloadStopped != null)
                            downloadStopped(this);
                    }
                    else if (downloadFailed != null)
                        downloadFailed(this, Localization.Resources.ResourceCipher.ReadEmbeddedString(21118));
                }
            }
            catch (Exception e)
            {
                // On an exception the partial file is deleted and the message is passed to the
                // failure handlers. State is set to Cancelled.
                UninitFileInformation();
                // This block also runs when a completion or progress handler throws, so such a run
                // ends with the file deleted and a failure reported.
                state = HttpDownloaderState.Cancelled;

                if (File.Exists(localPath))
                    File.Delete(localPath);

                if (downloadFailed != null)
                    downloadFailed(this, e.Message);
            }
        }

        private void UninitFileInformation()
        {
            // The null checks make repeat calls harmless: the catch path may call this after the
            // normal path already did, or before the streams were ever opened.
            if (null != fileStream)
            {
                fileStream.Close();
                fileStream = null;
            }

            if (null != responseStream)
            {
                responseStream.Close();
                responseStream = null;
            }
        }
    }
}
