/*
 * Holds the state of one file send and can be passed wherever a FileTransferEventArgs is expected.
 * It carries user ids, a file size, two paths, two streams, creation and access times, cancel and
 * error state, a display name, a destination ConnectionLimits and a free tag. Every field changes
 * only through its setter, with no checks. Two flags drive the derived values: useTrimmedPath
 * picks both the path ResolveFileName reads and the id DestUserID returns, and isRunning decides
 * whether that path is trimmed first.
 */
namespace FileTransfer.Send
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using ESBasic.Helpers;
    using Limits;
    using qdJiRNkWZcnXVXyFMWp;

    internal class CacheQuery : FileTransferEventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetIsRunning()
        {
            return this.isRunning;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetIsRunning(bool value)
        {
            this.isRunning = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetUseTrimmedPath()
        {
            return this.useTrimmedPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetUseTrimmedPath(bool value)
        {
            this.useTrimmedPath = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetSenderId()
        {
            return this.senderId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetSenderId(string value)
        {
            this.senderId = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ulong GetFileSize()
        {
            return this.fileSize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetFileSize(ulong value)
        {
            this.fileSize = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetLocalFilePath()
        {
            return this.localFilePath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetLocalFilePath(string value)
        {
            this.localFilePath = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Stream GetContentStream()
        {
            return this.contentStream;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetContentStream(Stream value)
        {
            this.contentStream = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public DateTime GetCreatedTime()
        {
            return this.createdTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetCreatedTime(DateTime value)
        {
            this.createdTime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetSourceFilePath()
        {
            return this.sourceFilePath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetSourceFilePath(string value)
        {
            this.sourceFilePath = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Stream GetOutputStream()
        {
            return this.outputStream;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetOutputStream(Stream value)
        {
            this.outputStream = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ResolveFileName()
        {
            // The local path is chosen when the trimmed-path flag is set, and also when no source
            // path was set; e.g. useTrimmedPath false with sourceFilePath null still selects
            // localFilePath.
            bool useLocalPath = this.useTrimmedPath || this.sourceFilePath == null;
            // While running, the chosen path has leading and trailing white space stripped before
            // it goes to FileHelper.GetFileNameNoPath; e.g. " D:\in\a.txt " is passed as
            // "D:\in\a.txt". A null localFilePath here makes Trim throw NullReferenceException,
            // but the source path is never null on this branch because a null one selects the
            // local path.
            if (this.isRunning)
            {
                if (useLocalPath)
                {
                    return FileHelper.GetFileNameNoPath(this.localFilePath.Trim());
                }

                return FileHelper.GetFileNameNoPath(this.sourceFilePath.Trim());
            }

            // When not running, the path is passed exactly as stored, surrounding white space
            // included, so the same object can yield different names before and after isRunning
            // changes.
            if (useLocalPath)
            {
                return FileHelper.GetFileNameNoPath(this.localFilePath);
            }

            return FileHelper.GetFileNameNoPath(this.sourceFilePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetReceiverId()
        {
            return this.receiverId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetReceiverId(string value)
        {
            this.receiverId = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetDestUserId()
        {
            return this.destUserId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDestUserId(string value)
        {
            this.destUserId = value;
        }

        /// <summary>
        /// Picks the destination id with the same flag that picks the path: receiverId when
        /// useTrimmedPath is set, otherwise destUserId; e.g. receiverId "r1", destUserId "d1" and
        /// the flag set gives "r1".
        /// </summary>
        public string DestUserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.useTrimmedPath ? this.receiverId : this.destUserId;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public DateTime GetLastAccessTime()
        {
            return this.lastAccessTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetLastAccessTime(DateTime value)
        {
            this.lastAccessTime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal ConnectionLimits GetDestination()
        {
            return this.destination;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetDestination(ConnectionLimits value)
        {
            this.destination = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetIsCancelled()
        {
            return this.isCancelled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetIsCancelled(bool value)
        {
            this.isCancelled = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetErrorMessage()
        {
            return this.errorMessage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetErrorMessage(string value)
        {
            this.errorMessage = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetDisplayName()
        {
            return this.displayName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public object GetTag()
        {
            return this.tag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetTag(object value)
        {
            this.tag = value;
        }

        /// <summary>
        /// Internal while GetDisplayName is public, so only code in this assembly can change the
        /// display name; nothing here derives it from the file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetDisplayName(string value)
        {
            this.displayName = value;
        }

        /// <summary>
        /// Returns the raw destUserId field and ignores useTrimmedPath, so it can differ from
        /// DestUserID when that flag is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ReadDestUserId()
        {
            return this.GetDestUserId();
        }

        /// <summary>
        /// Returns receiverId whatever the flags say; DestUserID gives the same value only when
        /// useTrimmedPath is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ReadReceiverId()
        {
            return this.GetReceiverId();
        }

        /// <summary>
        /// Read only by ResolveFileName, where it decides whether the chosen path is trimmed.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Read by both ResolveFileName and DestUserID, so changing it switches the path and the
        /// destination id together.
        /// </summary>
        private bool useTrimmedPath;

        private string senderId;

        /// <summary>
        /// Unsigned, so a size cannot be negative; it is never compared with either stream's length
        /// here.
        /// </summary>
        private ulong fileSize;

        private string localFilePath;

        /// <summary>
        /// Both streams are only stored and returned; this class never opens, reads, positions or
        /// disposes them.
        /// </summary>
        private Stream contentStream;

        /// <summary>
        /// Set only by callers; nothing here stamps createdTime or updates lastAccessTime when
        /// members are read.
        /// </summary>
        private DateTime createdTime;

        private string sourceFilePath;

        private Stream outputStream;

        private string receiverId;

        private string destUserId;

        private DateTime lastAccessTime;

        /// <summary>
        /// Its getter and setter are internal, unlike the public accessors around it, so code
        /// outside this assembly cannot read or replace it.
        /// </summary>
        private ConnectionLimits destination;

        private bool isCancelled;

        private string errorMessage;

        private string displayName;

        private object tag;
    }
}
