/*
 * Carries the state of one file or folder transfer: paths, size, two user IDs, times, streams, a
 * chunk pair, status text and a free tag. The offer constructor stores isFolder in isCompleted and
 * isSender in isPaused. ResolveFileName reads those flags to choose and trim a path, and
 * DestUserID reads isPaused to choose between the two stored user IDs. The other members are plain
 * get/set pairs with no checks.
 */
using System;
using System.IO;
using ESBasic.Helpers;
using ServerInfo;

namespace FileCaching.Queries
{
    class FileTransferTask : FileTransferInfo
    {
        /// <summary>
        /// Set from isFolder by the offer constructor; ResolveFileName trims the chosen path only
        /// when this is true.
        /// </summary>
        private bool isCompleted;
        /// <summary>
        /// Set from isSender by the offer constructor; when true, ResolveFileName uses
        /// localFilePath and DestUserID returns destUserId.
        /// </summary>
        private bool isPaused;
        private String sourcePath;
        private UInt64 totalBytes;
        private String localFilePath;
        private Stream dataStream;
        private DateTime startTime;
        private String fileFullPath;
        private Stream resumeStream;
        private String destUserId;
        /// <summary>
        /// Filled from senderID by the offer constructor; DestUserID returns it whenever isPaused
        /// is false.
        /// </summary>
        private String fallbackUserId;
        private DateTime endTime;
        private Bounds.BoundsPair chunk;
        private bool isRunning;
        private String errorMessage;
        private String statusText;
        private Object tag;
        private string comment;

        /// <summary>
        /// Leaves every field at its default: both flags false, IDs, paths and streams null,
        /// totalBytes zero.
        /// </summary>
        public FileTransferTask()
        {
        }

        /// <summary>
        /// A task as an offer describes it: isCompleted holds isFolder and isPaused holds isSender,
        /// as the transfer choice and ResolveFileName read them.
        /// </summary>
        public FileTransferTask(string projectID, bool isFolder, string originPath, DateTime lastUpdateTime, string destUserID, string senderID, ulong totalSize, bool isSender, string comment)
        {
            // projectID lands in sourcePath, originPath in localFilePath and lastUpdateTime in
            // startTime; fileFullPath, both streams, endTime and chunk stay unset.
            this.sourcePath = projectID;
            this.isCompleted = isFolder;
            this.localFilePath = originPath;
            this.startTime = lastUpdateTime;
            this.destUserId = destUserID;
            this.fallbackUserId = senderID;
            this.totalBytes = totalSize;
            this.isPaused = isSender;
            this.comment = comment;
        }

        /// <summary>
        /// The sender's comment on the offer.
        /// </summary>
        public string GetComment() { return this.comment; }
       
       
        
        public Boolean GetIsCompleted() { return this.isCompleted; }

        public void SetIsCompleted(Boolean value) { this.isCompleted = value; }

        
        public Boolean GetIsPaused() { return this.isPaused; }

        public void SetIsPaused(Boolean value) { this.isPaused = value; }

        
        public String GetSourcePath() { return this.sourcePath; }

        public void SetSourcePath(String value) { this.sourcePath = value; }

        
        public UInt64 GetTotalBytes() { return this.totalBytes; }

        public void SetTotalBytes(UInt64 value) { this.totalBytes = value; }

        
        public String GetLocalFilePath() { return this.localFilePath; }

        public void SetLocalFilePath(String value) { this.localFilePath = value; }

        
        public Stream GetDataStream() { return this.dataStream; }

        public void SetDataStream(Stream value) { this.dataStream = value; }

        
        public DateTime GetStartTime() { return this.startTime; }

        public void SetStartTime(DateTime value) { this.startTime = value; }

        
        public String GetFileFullPath() { return this.fileFullPath; }

        public void SetFileFullPath(String value) { this.fileFullPath = value; }

        
        public Stream GetResumeStream() { return this.resumeStream; }

        public void SetResumeStream(Stream value) { this.resumeStream = value; }

        
        /// <summary>
        /// Uses localFilePath for a sender or when fileFullPath is null, otherwise fileFullPath.
        /// For example, isCompleted true, isPaused false and fileFullPath " D:\x\a.txt " give the
        /// name part of "D:\x\a.txt".
        /// </summary>
        public String ResolveFileName() //文件名+扩展名
        {
            String fileName = null;

            if (isCompleted)
            {
                if (isPaused || fileFullPath == null)
                {
                    // Trim throws NullReferenceException on a null localFilePath, so a folder task
                    // taking this branch needs that path set.
                    fileName = FileHelper.GetFileNameNoPath(localFilePath.Trim());
                }
                else
                {
                    fileName = FileHelper.GetFileNameNoPath(fileFullPath.Trim());
                }
            }
            else
            {
                // The non-folder case passes the path untrimmed, so surrounding spaces reach
                // GetFileNameNoPath as they are.
                if (isPaused || fileFullPath == null)
                {
                    fileName = FileHelper.GetFileNameNoPath(localFilePath);
                }
                else
                {
                    fileName = FileHelper.GetFileNameNoPath(fileFullPath);
                }
            }
            return fileName;
        }

       
        public String GetDestUserId() { return this.destUserId; }

        public void SetDestUserId(string value) { this.destUserId = value; }

        
        public String GetFallbackUserId() { return this.fallbackUserId; }

        /// <summary>
        /// Forwards to GetFallbackUserId, so both return the same value.
        /// </summary>
        public String ReadFallbackUserId() { return this.GetFallbackUserId(); }
    
        public void SetFallbackUserId(string value) { this.fallbackUserId = value; }

        /// <summary>收方用户ID
        /// </summary>
        public string DestUserID
        {
            get
            {
                // A sender task returns destUserId; any other returns fallbackUserId, which the
                // offer constructor fills from senderID.
                if (isPaused) return destUserId; else return fallbackUserId;
            }
        }

        public string ReadDestUserId() { return this.GetDestUserId(); }


        public DateTime GetEndTime() { return this.endTime; }

        public void SetEndTime(DateTime value) { this.endTime = value; }

        internal Bounds.BoundsPair GetChunk() { return this.chunk; }

        internal void SetChunk(Bounds.BoundsPair value) { this.chunk = value; }

        
        public Boolean GetIsRunning() { return this.isRunning; }

        public void SetIsRunning(Boolean value) { this.isRunning = value; }

        
        public String GetErrorMessage() { return this.errorMessage; }

        public void SetErrorMessage(String value) { this.errorMessage = value; }

        
        public String GetStatusText() { return this.statusText; }

        /// <summary>
        /// Unlike most setters here this one is internal, so code outside the assembly can read the
        /// status text but not change it.
        /// </summary>
        internal void SetStatusText(String value) { this.statusText = value; }

        
        public Object GetTag() { return this.tag; }

        public void SetTag(Object value) { this.tag = value; }
    }
}
