/*
 * Coordinates file transfers keyed by a string project id. A task first waits in a pending map,
 * moves to a running map when HandleTransferRequest accepts it, and gets a transfer object in the
 * transceivers map; that object then receives incoming packages and cancellations. Each transfer
 * object reports completion, disruption and progress to private handlers, which clear the running
 * and transceiver entries and then raise the matching callback to subscribers. On disruption the
 * task's and transfer's state is stored in the file cache, and HandleTransferRequest can build a
 * new transfer from such a cache item when resuming. Subscribers attach through lock-free
 * add/remove methods, either directly or through the two service interfaces, which forward to the
 * public methods.
 */
namespace FileTransferCore
{
    using App.FileTransfer;
    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using FileCaching.Items;
    using FileCaching.Queries;
    using FileCaching;
    using ServerInfo;
    using FileTransfer;
    using FileTransferEvents;
    using Localization;
    using SOLTADEX.Communication.Plus;
    using SOLTADEX.Communication.Plus.FileTransceiver;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading;

    internal class FileTransferManager : ITransferService, IFileTransferService, IDisposable
    {
        /// <summary>
        /// Maps project id to the live transfer object. An entry exists from HandleTransferRequest
        /// until the completion or disruption handler removes it, and DeliverPackage, CancelTask,
        /// GetSessionToken and FindSessionInfo only reach transfers found here.
        /// </summary>
        private IObjectManager<string, FileTransfer.IFileTransferObserver> transceivers;
        /// <summary>
        /// Tasks accepted by HandleTransferRequest. The Contains check there makes a second request
        /// for an id that is already running return before a second transfer object is built.
        /// </summary>
        private IObjectManager<string, FileTransferTask> runningTasks;
        /// <summary>
        /// Tasks added by AddOutgoingTask, keyed by GetSourcePath(). That key is the same string
        /// the other methods look up as the project id. A task leaves this map through
        /// HandleTransferRequest, RejectOutgoing or CancelTask.
        /// </summary>
        private IObjectManager<string, FileTransferTask> pendingTasks;
        /// <summary>
        /// Tag passed to both FileTransferClient constructors and to the non-resumed
        /// FileSendSession. It is read once from embedded resources when the type is initialised.
        /// </summary>
        public static string TransferTag = ResourceCipher.ReadEmbeddedString(0x4f9c);
        /// <summary>
        /// Holds CacheFileItem records written by OnFileTransDisrupted. CreateStatus looks them up,
        /// HandleTransferRequest removes the one it was given, and ReleaseSessions purges the
        /// cache.
        /// </summary>
        private IFileCache fileCache;
        /// <summary>
        /// Never null after construction, because SetLogger replaces null with an EmptyAgileLogger.
        /// The same instance is handed to every transfer object this class creates.
        /// </summary>
        private IAgileLogger logger;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<string> fileTransStopped;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<FileTransferInfo> fileTransStarted = delegate { };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbFileSendedProgress fileTransProgress = delegate { };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<FileTransferInfo> fileTransCompleted = delegate { };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<FileTransferInfo, FileTransDisrupttedType> fileTransDisrupted = delegate { };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<FileTransferInfo> fileTransOffered = delegate { };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<FileTransferInfo> fileTransAccepted = delegate { };

        /// <summary>
        /// Starts with empty maps, a new file cache and an empty logger; a real logger only arrives
        /// through SetLogger.
        /// </summary>
        public FileTransferManager()
        {
            this.transceivers = new ObjectManager<string, FileTransfer.IFileTransferObserver>();
            this.runningTasks = new ObjectManager<string, FileTransferTask>();
            this.pendingTasks = new ObjectManager<string, FileTransferTask>();
            this.fileCache = new FileCaching.FileCache();
            this.logger = new EmptyAgileLogger();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogger(IAgileLogger value)
        {
            FileTransferManager manager = this;
            IAgileLogger agileLogger = value;
            // A null argument falls back to an empty logger, so the field and the transfer objects
            // never receive null.
            if (value == null)
            {
                agileLogger = new EmptyAgileLogger();
            }
            manager.logger = agileLogger;
        }

        /// <summary>
        /// Reads and writes the file cache's own setting; nothing in this class stores or uses the
        /// value.
        /// </summary>
        public int TTL4ResumedFileItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this.fileCache.TTL4ResumedFileItem;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this.fileCache.TTL4ResumedFileItem = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddStoppedHandler(CbGeneric<string> handler)
        {
            // Lock-free add. The handler is combined with the delegate just read, and the result
            // is swapped in only if the field still holds that same delegate. If another thread
            // changed it in between, the loop rereads the field and retries, so no concurrent
            // addition is lost.
            CbGeneric<string> handlers = this.fileTransStopped;
            while (true)
            {
                CbGeneric<string> comparand = handlers;
                CbGeneric<string> objB = (CbGeneric<string>) Delegate.Combine(comparand, handler);
                if (ReferenceEquals(Interlocked.CompareExchange<CbGeneric<string>>(ref this.fileTransStopped, (CbGeneric<string>) objB, comparand), comparand))
                {
                    return;
                }
                handlers = this.fileTransStopped;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveStoppedHandler(CbGeneric<string> handler)
        {
            // Same retry loop with Delegate.Remove. Removing a handler that was never added leaves
            // the invocation list unchanged.
            CbGeneric<string> handlers = this.fileTransStopped;
            while (true)
            {
                CbGeneric<string> comparand = handlers;
                CbGeneric<string> objB = (CbGeneric<string>) Delegate.Remove(comparand, handler);
                if (ReferenceEquals(Interlocked.CompareExchange<CbGeneric<string>>(ref this.fileTransStopped, (CbGeneric<string>) objB, comparand), comparand))
                {
                    return;
                }
                handlers = this.fileTransStopped;
            }
        }

        /// <summary>
        /// Packages are routed by their own ProjectID, so sourceUserID plays no part in choosing
        /// the transfer.
        /// </summary>
        void ITransferService.ReceiveFilePackage(string sourceUserID, FilePackage package) => this.DeliverPackage(sourceUserID, package);

        CacheFileItem ITransferService.PrepareReceiving(FileTransferTask task) => this.CreateStatus(task);

        /// <summary>
        /// Through this path the task only becomes pending; no subscriber callback is raised.
        /// </summary>
        void ITransferService.AddTask(FileTransferTask task) => this.AddOutgoingTask(task);

        void ITransferService.CancelReceiving(string projectID, FileTransDisrupttedType type, string cause) => this.CancelTask(projectID, type, cause);

        // IFileTransferService lists its stages in the order the other notifier holds them (started, accepted, offered, progress, disrupted).
        void IFileTransferService.AddFileSentListener(CbGeneric<FileTransferInfo> handler) => this.AddStartedHandler(handler);

        void IFileTransferService.RemoveFileSentListener(CbGeneric<FileTransferInfo> handler) => this.RemoveStartedHandler(handler);

        void IFileTransferService.AddFileReceivedListener(CbGeneric<FileTransferInfo> handler) => this.AddAcceptedHandler(handler);

        void IFileTransferService.RemoveFileReceivedListener(CbGeneric<FileTransferInfo> handler) => this.RemoveAcceptedHandler(handler);

        void IFileTransferService.AddFileCompletedListener(CbGeneric<FileTransferInfo> handler) => this.AddOfferHandler(handler);

        void IFileTransferService.RemoveFileCompletedListener(CbGeneric<FileTransferInfo> handler) => this.RemoveOfferHandler(handler);

        void IFileTransferService.AddProgressListener(CbFileSendedProgress handler) => this.AddProgressHandler(handler);

        void IFileTransferService.RemoveProgressListener(CbFileSendedProgress handler) => this.RemoveProgressHandler(handler);

        void IFileTransferService.AddDisruptionListener(CbGeneric<FileTransferInfo, FileTransDisrupttedType> handler) => this.AddDisruptedHandler(handler);

        void IFileTransferService.RemoveDisruptionListener(CbGeneric<FileTransferInfo, FileTransDisrupttedType> handler) => this.RemoveDisruptedHandler(handler);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddOutgoingTask(FileTransferTask task)
        {
            // Nothing is raised to subscribers here. The task stays pending until it is accepted,
            // rejected or cancelled.
            this.pendingTasks.Add(task.GetSourcePath(), task);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RejectOutgoing(string projectId)
        {
            // Unknown ids are ignored. A found task is removed before the disrupted callback runs,
            // so a handler that looks it up again will no longer find it pending.
            FileTransferTask item = this.pendingTasks.Get(projectId);
            if (item != null)
            {
                this.pendingTasks.Remove(projectId);
                this.fileTransDisrupted(item, FileTransDisrupttedType.RejectAccepting);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileTransferTask GetOutgoingTask(string projectId) => 
            this.pendingTasks.Get(projectId);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CacheFileItem CreateStatus(FileTransferTask task) => 
            this.fileCache.Find(task);

        /// <summary>
        /// The transfer kind is chosen in order. If GetIsCompleted() is true, a FileTransferClient
        /// is built; otherwise, if there is no resume stream, a FileSendSession; otherwise, a
        /// FileSender over that stream. Resuming needs both the flag and a cache item. For example,
        /// resume=true with cacheItem=null builds the fresh variant and raises fileTransOffered,
        /// while resume=true with an item builds from the item and raises fileTransStarted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleTransferRequest(FileTransferTask task, CacheFileItem cacheItem, bool resume)
        {
            // The task leaves the pending map first, even when the duplicate check below returns
            // early, so a repeated request cannot leave the id in both maps.
            this.pendingTasks.Remove(task.GetSourcePath());
            if (this.runningTasks.Contains(task.GetSourcePath()))
            {
                return;
            }
            // The task is registered as running here so that FindTask, which the completion and
            // disruption handlers use, can resolve the id.
            this.runningTasks.Add(task.GetSourcePath(), task);
            bool resumed = resume && (cacheItem != null);
            FileTransfer.IFileTransferObserver transfer = null;
            if (task.GetIsCompleted())
            {
                FileTransferClient client;
                if (resumed)
                {
                    client = new FileTransferClient(this.logger, task.GetSourcePath(), TransferTag, cacheItem);
                }
                else
                {
                    client = new FileTransferClient(this.logger, task.GetSourcePath(), task.GetFileFullPath(), task.GetTotalBytes(), TransferTag);
                }
                // Only this branch wires the stopped notification, so OnTransStopped is reached
                // only through FileTransferClient transfers.
                client.AddTransCompletedHandler(new CbGeneric<string>(this.OnTransStopped));
                transfer = client;
            }
            else if (task.GetResumeStream() == null)
            {
                FileSendSession session;
                if (!resumed)
                {
                    session = new FileSendSession(this.logger, task.GetSourcePath(), task.GetFileFullPath(), task.GetTotalBytes(), TransferTag);
                }
                else
                {
                    session = new FileSendSession(this.logger, task.GetSourcePath(), cacheItem);
                }
                transfer = session;
            }
            else
            {
                // This branch ignores cacheItem and the resume flag. The cache removal and the
                // callback choice below still follow them.
                transfer = new FileSender(this.logger, task.GetSourcePath(), task.GetResumeStream(), task.GetTotalBytes());
            }
            // The three handlers are attached before the transfer is put in the map. The
            // completion and disruption handlers later take it out again.
            transfer.FileTransCompleted += new CbGeneric<string>(this.OnFileTransCompleted);
            transfer.AddFileTransDisruptedListener(new CbFileTransDisruptted(this.OnFileTransDisrupted));
            transfer.AddFileSendedListener(new CbFileSendedProgress(this.OnFileSendedProgress));
            this.transceivers.Add(task.GetSourcePath(), transfer);
            // The call is made whether or not the item was used, including when cacheItem is null.
            // The second argument is true only when the transfer was built fresh.
            this.fileCache.Remove(cacheItem, !resumed);
            // Exactly one of the two callbacks is raised for each request that gets past the
            // duplicate check.
            if (resumed)
            {
                this.fileTransStarted(task);
                return;
            }
            this.fileTransOffered(task);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTransStopped(string projectId)
        {
            // This check is needed because this field has no empty default, unlike the other
            // callback fields.
            if (this.fileTransStopped != null)
            {
                this.fileTransStopped(projectId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileTransferTask FindTask(string projectId)
        {
            // Running tasks take precedence over pending ones. The result is null when the id is
            // in neither map.
            FileTransferTask item = this.runningTasks.Get(projectId);
            if (item == null)
            {
                item = this.pendingTasks.Get(projectId);
            }
            return item;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Snapshots.FileRecord FindSessionInfo(string projectId)
        {
            FileTransfer.IFileTransferObserver transfer = this.transceivers.Get(projectId);
            // Null when no transfer is registered, for example before acceptance or after
            // completion or disruption has removed it.
            return ((transfer == null) ? null : transfer.GetTransferState());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeliverPackage(string sourceUserId, FilePackage package)
        {
            // Packages whose ProjectID has no registered transfer are dropped without any
            // callback.
            FileTransfer.IFileTransferObserver transfer = this.transceivers.Get(package.ProjectID);
            if (transfer != null)
            {
                transfer.SendFilePackage(package);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelTask(string projectId, FileTransDisrupttedType type, string cause)
        {
            // The outcome depends on the stage. A pending task is removed and reported as
            // disrupted right away. A registered transfer is asked to cancel and is left in the
            // maps here. A running entry with no transfer is dropped silently.
            if (this.pendingTasks.Contains(projectId))
            {
                FileTransferTask task = this.pendingTasks.Get(projectId);
                // The cause is set before the callback, so handlers can read it from the task.
                task.SetStatusText(cause);
                this.pendingTasks.Remove(projectId);
                this.fileTransDisrupted(task, type);
                return;
            }
            FileTransfer.IFileTransferObserver item = this.transceivers.Get(projectId);
            if (item != null)
            {
                // This branch returns without touching any map; the entry stays until a transfer
                // callback removes it.
                item.Cancel(type, false, cause);
                return;
            }
            if (this.runningTasks.Contains(projectId))
            {
                // No callback is raised for this case.
                this.runningTasks.Remove(projectId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelAllSelfOffline()
        {
            // Only transceiver keys are enumerated, so pending tasks are not cancelled by going
            // offline here.
            using (List<string>.Enumerator enumerator = this.transceivers.GetKeyList().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    this.CancelTask(current, FileTransDisrupttedType.SelfOffline, null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelDestOffline(string userId)
        {
            // The ids are collected into a separate list before any cancelling starts. A null
            // userId makes GetTaskKeys return every registered and pending id, so all of them are
            // cancelled.
            IList<string> list = this.GetTaskKeys(userId);
            using (IEnumerator<string> enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    this.CancelTask(current, FileTransDisrupttedType.DestOffline, null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelChannelClosed(string userId)
        {
            // Same pattern as CancelDestOffline, with ReliableP2PChannelClosed as the reason; the
            // finally block disposes the enumerator even if a cancellation throws.
            IEnumerator<string> enumerator = this.GetTaskKeys(userId).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    this.CancelTask(current, FileTransDisrupttedType.ReliableP2PChannelClosed, null);
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSessionToken(string projectId)
        {
            // Returns the transfer's GetLocalPath result, or null when no transfer is registered
            // under the id.
            FileTransfer.IFileTransferObserver transfer = this.transceivers.Get(projectId);
            if (transfer == null)
            {
                return null;
            }
            return transfer.GetLocalPath();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetTaskKeys(string userId)
        {
            // With a user id, tasks are matched by GetFallbackUserId and their source paths are
            // returned, running tasks first, then pending. For example, running A and pending B,
            // both for user u, give [A, B]. With a null userId, the result is every transceiver
            // key followed by every pending key, so running entries that have no transfer are left
            // out.
            if (userId != null)
            {
                List<string> list = new List<string>();
                foreach (FileTransferTask task in this.runningTasks.GetAll())
                {
                    if (task.GetFallbackUserId() == userId)
                    {
                        list.Add(task.GetSourcePath());
                    }
                }
                foreach (FileTransferTask task2 in this.pendingTasks.GetAll())
                {
                    if (task2.GetFallbackUserId() == userId)
                    {
                        list.Add(task2.GetSourcePath());
                    }
                }
                return list;
            }
            List<string> keyList = this.transceivers.GetKeyList();
            // The list returned by GetKeyList is extended in place with the pending keys.
            keyList.AddRange(this.pendingTasks.GetKeyList());
            return keyList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseSessions()
        {
            // ProcessPending is called on every registered transfer before the file cache is
            // purged.
            using (List<FileTransfer.IFileTransferObserver>.Enumerator enumerator = this.transceivers.GetAll().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ProcessPending();
                }
            }
            this.fileCache.Purge();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only the file cache is disposed; the maps and the transfer objects are left as they
            // are.
            this.fileCache.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddDisruptedHandler(CbGeneric<FileTransferInfo, FileTransDisrupttedType> value)
        {
            // Same compare-and-swap retry as the stopped handler. Here the value CompareExchange
            // returns is used as the next snapshot instead of rereading the field.
            CbGeneric<FileTransferInfo, FileTransDisrupttedType> handlers = this.fileTransDisrupted;
            while (true)
            {
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> comparand = handlers;
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> objB = (CbGeneric<FileTransferInfo, FileTransDisrupttedType>) Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo, FileTransDisrupttedType>>(ref this.fileTransDisrupted, (CbGeneric<FileTransferInfo, FileTransDisrupttedType>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDisruptedHandler(CbGeneric<FileTransferInfo, FileTransDisrupttedType> value)
        {
            CbGeneric<FileTransferInfo, FileTransDisrupttedType> handlers = this.fileTransDisrupted;
            while (true)
            {
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> comparand = handlers;
                CbGeneric<FileTransferInfo, FileTransDisrupttedType> objB = (CbGeneric<FileTransferInfo, FileTransDisrupttedType>) Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo, FileTransDisrupttedType>>(ref this.fileTransDisrupted, (CbGeneric<FileTransferInfo, FileTransDisrupttedType>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddStartedHandler(CbGeneric<FileTransferInfo> value)
        {
            // This is the target of the interface's AddFileSentListener. HandleTransferRequest
            // raises fileTransStarted when it resumes from a cache item.
            CbGeneric<FileTransferInfo> handlers = this.fileTransStarted;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransStarted, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveStartedHandler(CbGeneric<FileTransferInfo> value)
        {
            CbGeneric<FileTransferInfo> handlers = this.fileTransStarted;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransStarted, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddOfferHandler(CbGeneric<FileTransferInfo> value)
        {
            // This is the target of the interface's AddFileCompletedListener.
            // HandleTransferRequest raises fileTransOffered when it starts without resuming.
            CbGeneric<FileTransferInfo> handlers = this.fileTransOffered;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransOffered, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveOfferHandler(CbGeneric<FileTransferInfo> value)
        {
            CbGeneric<FileTransferInfo> handlers = this.fileTransOffered;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransOffered, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddAcceptedHandler(CbGeneric<FileTransferInfo> value)
        {
            // This is the target of the interface's AddFileReceivedListener and uses the same
            // retry loop.
            CbGeneric<FileTransferInfo> handlers = this.fileTransAccepted;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransAccepted, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAcceptedHandler(CbGeneric<FileTransferInfo> value)
        {
            CbGeneric<FileTransferInfo> handlers = this.fileTransAccepted;
            while (true)
            {
                CbGeneric<FileTransferInfo> comparand = handlers;
                CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransAccepted, (CbGeneric<FileTransferInfo>) objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A public event over fileTransCompleted with the same compare-and-swap accessors.
        /// OnFileTransCompleted raises it.
        /// </summary>
        public event CbGeneric<FileTransferInfo> FileTransCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                CbGeneric<FileTransferInfo> handlers = this.fileTransCompleted;
                while (true)
                {
                    CbGeneric<FileTransferInfo> comparand = handlers;
                    CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Combine(comparand, value);
                    handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransCompleted, (CbGeneric<FileTransferInfo>) objB, comparand);
                    if (ReferenceEquals(handlers, comparand))
                    {
                        return;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<FileTransferInfo> handlers = this.fileTransCompleted;
                while (true)
                {
                    CbGeneric<FileTransferInfo> comparand = handlers;
                    CbGeneric<FileTransferInfo> objB = (CbGeneric<FileTransferInfo>) Delegate.Remove(comparand, value);
                    handlers = Interlocked.CompareExchange<CbGeneric<FileTransferInfo>>(ref this.fileTransCompleted, (CbGeneric<FileTransferInfo>) objB, comparand);
                    if (ReferenceEquals(handlers, comparand))
                    {
                        return;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddProgressHandler(CbFileSendedProgress value)
        {
            // Progress handlers receive the project id with the total and transferred byte counts.
            CbFileSendedProgress handlers = this.fileTransProgress;
            while (true)
            {
                CbFileSendedProgress comparand = handlers;
                CbFileSendedProgress objB = (CbFileSendedProgress) Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.fileTransProgress, objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveProgressHandler(CbFileSendedProgress value)
        {
            CbFileSendedProgress handlers = this.fileTransProgress;
            while (true)
            {
                CbFileSendedProgress comparand = handlers;
                CbFileSendedProgress objB = (CbFileSendedProgress) Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.fileTransProgress, objB, comparand);
                if (ReferenceEquals(handlers, comparand))
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFileTransCompleted(string projectId)
        {
            // The task is looked up before the maps are cleared, because FindTask would miss it
            // afterwards. If the id was in neither map, subscribers receive null.
            FileTransferTask item = this.FindTask(projectId);
            this.runningTasks.Remove(projectId);
            this.transceivers.Remove(projectId);
            this.fileTransCompleted(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFileSendedProgress(string projectId, ulong total, ulong transferred)
        {
            // Values are forwarded unchanged. For example, a transfer reporting (id, 1000, 250)
            // reaches subscribers as the same three values.
            this.fileTransProgress(projectId, total, transferred);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFileTransDisrupted(string projectId, FileTransDisrupttedType type, string cause)
        {
            // The task and its transfer are both looked up before anything is removed; the cause
            // is stored on the task first so disrupted handlers can read it.
            FileTransferTask task = this.FindTask(projectId);
            task.SetStatusText(cause);
            FileTransfer.IFileTransferObserver transfer = this.transceivers.Get(projectId);
            CacheFileItem cacheItem;
            // When IsTransferring is true, the cast requires the transfer to be a
            // FileTransferClient. Its relative path, file length and sent bytes are then added to
            // the cache record; other transfers get the shorter record.
            if (transfer.IsTransferring())
            {
                FileTransferClient client = (FileTransferClient) transfer;
                cacheItem = new CacheFileItem(task.GetFallbackUserId(), task.GetLocalFilePath(), task.GetTotalBytes(), task.GetStartTime(), transfer.GetSourceAddress(), transfer.GetFileName(), transfer.GetTransferredBytes(), client.RelativeFilePath(), client.FileLength(), client.FileSentBytes());
            }
            else
            {
                cacheItem = new CacheFileItem(task.GetFallbackUserId(), task.GetLocalFilePath(), task.GetTotalBytes(), task.GetStartTime(), transfer.GetSourceAddress(), transfer.GetFileName(), transfer.GetTransferredBytes());
            }
            // The record is stored before the maps are cleared, so CreateStatus can find it for a
            // later resumed HandleTransferRequest.
            this.fileCache.Store(cacheItem);
            this.runningTasks.Remove(projectId);
            this.transceivers.Remove(projectId);
            // The callback is raised last, so handlers already see the id gone from both the
            // running and transceiver maps.
            this.fileTransDisrupted(task, type);
        }
    }
}
