/*
 * Downloads one HTTP resource into a local file on a background thread and reports progress,
 * completion and errors through callbacks that can be added and removed under a lock.
 * StartDownload launches a worker running DownloadProc, which copies the response in 1024-byte
 * chunks. CancelDownload and SetPaused only set flags that the worker polls between chunks. The
 * state field is written both by callers and by the worker, and every callback runs on the worker
 * thread.
 */
using System;
using ESBasic;
using System.Net;
using System.Threading;
using System.IO;
using ESBasic.Helpers;
using HttpDownloaderState = SOLTADEX.CoursewareTransfer.Passive.HttpDownloaderState;

namespace Downloads
{
    internal class FileTransferTask
    {
        private string url;
        private string filePath;

        /// <summary>
        /// True while no worker is running or after a cancel was requested; the worker checks it
        /// before each chunk.
        /// </summary>
        private bool stopped;
        private bool paused;
        private FileStream fileStream;
        private Stream responseStream;
        private Thread thread;

        private readonly object handlerLock = new object();
        private CbGeneric<FileTransferTask> completed;
        private CbGeneric<FileTransferTask, ulong, ulong> progressChanged;
        private CbGeneric<FileTransferTask, string> error;
        private CbGeneric<FileTransferTask> stateChanged;

        /// <summary>
        /// A task that has not started: the URL and the file it is saved to.
        /// </summary>
        public FileTransferTask(string url, string filePath)
        {
            this.url = url;
            this.filePath = filePath;
            // Starting as stopped is what lets the first StartDownload call launch a worker.
            this.stopped = true;
        }

        public string GetSavePath()
        {
            return filePath;
        }

        /// <summary>
        /// param1: this
        /// </summary>
        public void AddCompleted(CbGeneric<FileTransferTask> handler)
        {
            lock (handlerLock)
            {
                completed += handler;
            }
        }

        public void RemoveCompleted(CbGeneric<FileTransferTask> handler)
        {
            lock (handlerLock)
            {
                completed -= handler;
            }
        }

        /// <summary>
        /// param1: this.
        /// param2: totolBytes.
        /// param3: recievedBytes.
        /// </summary>
        public void AddProgressChanged(CbGeneric<FileTransferTask, ulong, ulong> handler)
        {
            lock (handlerLock)
            {
                progressChanged += handler;
            }
        }

        public void RemoveProgressChanged(CbGeneric<FileTransferTask, ulong, ulong> handler)
        {
            lock (handlerLock)
            {
                progressChanged -= handler;
            }
        }

        /// <summary>
        /// param1: this.
        /// param2: message.
        /// </summary>
        public void AddError(CbGeneric<FileTransferTask, string> handler)
        {
            lock (handlerLock)
            {
                error += handler;
            }
        }

        public void RemoveError(CbGeneric<FileTransferTask, string> handler)
        {
            lock (handlerLock)
            {
                error -= handler;
            }
        }

        /// <summary>
        /// param1: this
        /// </summary>
        public void AddStateChanged(CbGeneric<FileTransferTask> handler)
        {
            lock (handlerLock)
            {
                stateChanged += handler;
            }
        }

        public void RemoveStateChanged(CbGeneric<FileTransferTask> handler)
        {
            lock (handlerLock)
            {
                stateChanged -= handler;
            }
        }

        private HttpDownloaderState state;
        public HttpDownloaderState GetState()
        {
            return state;
        }

        public string GetFileName()
        {
            return FileHelper.GetFileNameNoPath(filePath);
        }

        public string GetUrl()
        {
            return url;
        }

        public void StartDownload()
        {
            // A new worker starts only while stopped is set; it is cleared and the state set
            // before the thread starts, so a second start is refused and the final state is kept.
            if (stopped)
            {
                stopped = false;
                state = HttpDownloaderState.Running;
                thread = new Thread(DownloadProc);
                thread.Start();
            }
        }

        public void CancelDownload()
        {
            // A task that was never started or is already cancelled keeps its current state.
            if (stopped)
            {
                return;
            }

            stopped = true;
            state = HttpDownloaderState.Cancelled;
        }

        /// <summary>
        /// Works whether or not a worker is running; a paused worker sleeps in 100 ms steps until
        /// the flag clears or a cancel arrives.
        /// </summary>
        public void SetPaused(bool pause)
        {
            paused = pause;
            state = pause ? HttpDownloaderState.Paused : HttpDownloaderState.Running;
        }

        private void DownloadProc()
        {
            byte[] bytes;

            try
            {
                // The target file is always recreated, so each download starts from byte zero and
                // never resumes.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                var request = WebRequest.Create(url) as HttpWebRequest;
                var response = request.GetResponse() as HttpWebResponse;
                // ContentLength is negative when the server sends no length; the total then
                // becomes ulong.MaxValue, so only end of stream or a cancel ends the loop, and
                // progress handlers receive ulong.MaxValue as the total.
                bool lengthKnown = response.ContentLength >= 0;
                ulong totalBytes = lengthKnown ? (ulong)response.ContentLength : ulong.MaxValue;

                responseStream = response.GetResponseStream();
                bytes = new byte[1024];
                ulong recievedBytes = 0;
                int count = responseStream.Read(bytes, 0, bytes.Length);
                // With a length of 2500, the reads return 1024, 1024 and 452 bytes; received
                // reaches 2500, which is not below the total, so the loop ends.
                while ((recievedBytes < totalBytes) && count > 0)
                {
                    if (stopped)
                    {
                        break;
                    }

                    // The chunk already read stays in bytes and Read is skipped, so that chunk is
                    // written after resuming and no data is lost.
                    if (paused)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    recievedBytes += (ulong)count;
                    fileStream.Write(bytes, 0, count);
                    this.progressChanged?.Invoke(this, totalBytes, recievedBytes);

                    count = responseStream.Read(bytes, 0, bytes.Length);
                }

                // Completion means the known length was reached, or an unknown length ended at end
                // of stream without a cancel; a cancel or a stream that ends short of a known
                // length goes to the error branch.
                if (recievedBytes >= totalBytes || (!lengthKnown && !stopped))
                {
                    state = HttpDownloaderState.Completed;
                    CloseStreams();
                    this.completed?.Invoke(this);
                }
                else
                {
                    // Unlike the exception path, this branch leaves the partly written file on
                    // disk.
                    state = HttpDownloaderState.Cancelled;
                    CloseStreams();
                    this.error?.Invoke(this, Resources.ResourceStringDecoder.DecodeResourceString(21118));
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a network or file error, ends as Cancelled; the streams are
                // closed first so the partial file can be deleted.
                state = HttpDownloaderState.Cancelled;
                CloseStreams();
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                this.error?.Invoke(this, e.Message);
            }
        }

        /// <summary>
        /// Each field is set to null after closing, so calling this again does nothing more.
        /// </summary>
        private void CloseStreams()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }

            if (responseStream != null)
            {
                responseStream.Close();
                responseStream = null;
            }
        }
    }
}
