/*
 * Tracks outgoing file and folder transfers by transfer id, from registration through a running
 * task to completion, disruption or suspension. SendFile only records a CacheQuery in
 * sendingProjects. ProcessIncomingMessage later looks that record up, builds a folder or file task
 * around the shared packageSender, stores it in transferTasks and starts it. Task callbacks remove
 * both entries and raise the matching event, except that some self-offline disruptions are parked
 * in pendingProjects until TakePendingTasks drains them. The setters and Initialize must run
 * before any transfer is processed, because each task is built from the logger, chunk policy,
 * retry count and package sender they leave behind.
 */
using System;
using System.Collections.Generic;

namespace FileSending
{
    /// <summary>
    /// 文件传输器
    /// </summary>
    internal class FileTransferSession : S6LnQbkLBPZkHxQpyv7.ISessionManager, LNarbgk5SxtY1eujg7a.IFileTransferNotifier
    {
        string selfName;
        /// <summary>
        /// Built once in Initialize and handed to every task created in ProcessIncomingMessage, so
        /// calling Initialize again only affects tasks created afterwards.
        /// </summary>
        PackageSending.PackageSender packageSender;

        /// <summary>
        /// key--transId;
        /// </summary>
        ESBasic.ObjectManagement.Managers.SafeDictionary<string, wypHsAkUWPDv2NwtiYI.CacheQuery> sendingProjects;
        //key--transId;
        ESBasic.ObjectManagement.Managers.SafeDictionary<string, TransferCore.TransferTaskBase> transferTasks;

        /// <summary>
        /// key--transId;
        /// </summary>
        ESBasic.ObjectManagement.Managers.SafeDictionary<string, wypHsAkUWPDv2NwtiYI.CacheQuery> pendingProjects;

        #region 事件
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check and still
        /// works after every subscriber has been removed.
        /// </summary>
        private event ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> fileTransStarted = delegate { };
        private event ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> fileTransSuspended = delegate { };
        private event ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> fileTransResumed = delegate { };
        private event SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress fileSendedProgress = delegate { };
        public event ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> FileTransCompleted = delegate { };
        private event ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> fileTransDisruptted = delegate { };
        #endregion

        #region 变量
        ESBasic.Loggers.IAgileLogger logger;
        MjTTIKU6rsCeyV82nb5.Channel peerNetwork;
        Channels3.IChannel connection;
        SOLTADEX.Communication.Basic.MessageCodec messageCodec;
        /// <summary>
        /// ProcessIncomingMessage dereferences this, so SetChunkPolicy must be called before any
        /// transfer is processed.
        /// </summary>
        lKlEcekSNMiPb66QtVL.ocluQ3kOSbkLXSiKl9H chunkPolicy;
        /// <summary>
        /// Passed to each task when it is created; changing it later does not reach tasks already
        /// running.
        /// </summary>
        int retryCount;
        bool resumeEnabled;
        /// <summary>
        /// Read only when a task is disrupted; when true, self-offline disruptions may be parked in
        /// pendingProjects instead of being reported.
        /// </summary>
        bool keepOffline;
        #endregion

        #region 事件订阅
        /// <summary>
        /// Subscribes to fileTransStarted, which ProcessIncomingMessage raises when a task starts
        /// at breakPos 0.
        /// </summary>
        public void AddSendCompleted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransStarted += handler;
        }

        public void RemoveSendCompleted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransStarted -= handler;
        }

        /// <summary>
        /// Subscribes to fileTransSuspended, raised only when OnTaskDisruptted parks a transfer in
        /// pendingProjects.
        /// </summary>
        public void AddCancelled(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransSuspended += handler;
        }

        public void RemoveCancelled(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransSuspended -= handler;
        }

        /// <summary>
        /// Subscribes to fileTransResumed, raised when a task is created with a non-zero breakPos.
        /// </summary>
        public void AddStarted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransResumed += handler;
        }

        public void RemoveStarted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs> handler)
        {
            this.fileTransResumed -= handler;
        }

        public void AddProgress(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler)
        {
            this.fileSendedProgress += handler;
        }

        public void RemoveProgress(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler)
        {
            this.fileSendedProgress -= handler;
        }

        /// <summary>
        /// Subscribes to fileTransDisruptted, raised by OnTaskDisruptted and by CancelTask for a
        /// project that has no running task yet.
        /// </summary>
        public void AddDisrupted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> handler)
        {
            this.fileTransDisruptted += handler;
        }

        public void RemoveDisrupted(ESBasic.CbGeneric<qdJiRNkWZcnXVXyFMWp.FileTransferEventArgs, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> handler)
        {
            this.fileTransDisruptted -= handler;
        }
        #endregion

        #region IFileTransceiver members
        /// <summary>
        /// Reads connection, peerNetwork and messageCodec, so the matching setters must run first.
        /// With no connection, the sender is built over peerNetwork and named selfName, which
        /// requires peerNetwork to be set. Otherwise it writes to connection under a decoded
        /// resource string instead of selfName.
        /// </summary>
        public void Initialize(string peerName, int blockSize)
        {
            this.selfName = peerName;
            if (this.IsDisconnected())
            {
                packageSender = new m0ONUDkJWcyMmstJNKy.yIlG9HkIFq9JuseNRTu(selfName, blockSize, peerNetwork, messageCodec, peerNetwork.bv5GVmvgnvp().kVJGVZG6j2O());
            }
            else
            {
                packageSender = new FilePackaging.FilePackageSender(Resources.ResourceStringDecoder.DecodeResourceString(23612), blockSize, connection, messageCodec);
            }
        }
        #endregion

        #region properties
        public void SetLogger(ESBasic.Loggers.IAgileLogger value)
        {
            // A null logger becomes an EmptyAgileLogger, so tasks always receive a logger they can
            // call.
            this.logger = value ?? new ESBasic.Loggers.EmptyAgileLogger();
        }

        public void SetPeerNetwork(MjTTIKU6rsCeyV82nb5.Channel value)
        {
            peerNetwork = value;
        }

        public void SetConnection(Channels3.IChannel value)
        {
            connection = value;
        }

        public void SetConfiguration(SOLTADEX.Communication.Basic.MessageCodec value)
        {
            messageCodec = value;
        }

        public void SetChunkPolicy(lKlEcekSNMiPb66QtVL.ocluQ3kOSbkLXSiKl9H value)
        {
            // Null selects the default policy object rather than leaving the field null.
            chunkPolicy = value ?? new ChunkPolicies.tnareakmqIHn7uWWftx();
        }

        public int GetRetryCount()
        {
            return retryCount;
        }

        public void SetRetryCount(int value)
        {
            retryCount = value;
        }

        /// <summary>
        /// Initialize branches on this, so SetConnection must be called before Initialize for the
        /// connection path to be chosen.
        /// </summary>
        public bool IsDisconnected()
        {
            return connection == null;
        }

        public bool IsResumeEnabled()
        {
            return resumeEnabled;
        }

        public void SetResumeEnabled(bool value)
        {
            resumeEnabled = value;
        }

        public bool IsKeepOffline()
        {
            return keepOffline;
        }

        public void SetKeepOffline(bool value)
        {
            keepOffline = value;
        }
        #endregion

        /// <summary>
        /// 取出并清空暂存的中断传输
        /// </summary>
        public System.Collections.Generic.List<wypHsAkUWPDv2NwtiYI.CacheQuery> TakePendingTasks()
        {
            // Returns the parked transfers and clears them, so a second call with nothing newly
            // parked returns an empty list.
            System.Collections.Generic.List<wypHsAkUWPDv2NwtiYI.CacheQuery> pending = pendingProjects.GetAll();
            pendingProjects.Clear();
            return pending;
        }

        #region FileClient functions

        /// <summary>
        /// Only registers the transfer; no data moves until ProcessIncomingMessage is called for
        /// the id. The key is the value EdKG9zudrxi() returns, and the same key is used later to
        /// find, remove and cancel the transfer.
        /// </summary>
        public void SendFile(string dest, string filePath, bool compress, ulong breakPos, DateTime checkPoint, string transId, Limits.ConnectionLimits limits, string checkedFileName)
        {
            wypHsAkUWPDv2NwtiYI.CacheQuery project = new wypHsAkUWPDv2NwtiYI.CacheQuery(transId, compress, filePath, checkPoint,
                dest, selfName, breakPos, true, checkedFileName);
            project.vntrck2uJq(limits);
            sendingProjects.Add(project.EdKG9zudrxi(), project);
        }

        /// <summary>
        /// Stream variant of the registration above; it takes no compress flag or checkpoint.
        /// </summary>
        public void SendFile(string dest, System.IO.Stream stream, string fileName, ulong breakPos, string transId, Limits.ConnectionLimits limits, string checkedFileName)
        {
            wypHsAkUWPDv2NwtiYI.CacheQuery project = new wypHsAkUWPDv2NwtiYI.CacheQuery(transId, stream, fileName, dest, selfName, breakPos, true, checkedFileName);
            project.vntrck2uJq(limits);
            sendingProjects.Add(project.EdKG9zudrxi(), project);
        }

        /// <summary>
        /// Ignores ids that were never registered or have already finished. For a registered
        /// project, it starts the transfer at breakPos, and for folders also at folderFileName and
        /// folderFilePos.
        /// </summary>
        public void ProcessIncomingMessage(string transId, ulong breakPos, string folderFileName, ulong folderFilePos)
        {
            wypHsAkUWPDv2NwtiYI.CacheQuery project = FindSendTask(transId);
            if (project == null)
            {
                return;
            }
            // Limits come from the chunk policy for project.NKLrIgpgLC(), but a non-null
            // project.lVCr1yBe5I() overrides both block size and request count.
            Limits.ConnectionLimits limits = chunkPolicy.hGlGoPo5nQx(project.NKLrIgpgLC());
            int blockSize = limits.MaxBatchSize();//分块大小
            int requests = limits.MaxRequests();
            if (project.lVCr1yBe5I() != null)
            {
                blockSize = project.lVCr1yBe5I().MaxBatchSize();
                requests = project.lVCr1yBe5I().MaxRequests();
            }
            // Caps a block at MaxLengthOfMessage - 100; if MaxLengthOfMessage were 1,000,000, a
            // requested block of 2,000,000 would be cut to 999,900, while smaller blocks pass
            // unchanged.
            if (blockSize > SOLTADEX.GlobalUtil.MaxLengthOfMessage - 100)
            {
                blockSize = SOLTADEX.GlobalUtil.MaxLengthOfMessage - 100;
            }

            TransferCore.TransferTaskBase task = null;
            // MM3rt4Yj4T() selects FolderSender. Otherwise a null ikkriZVAgb() selects
            // FileTransferTask, and a non-null one selects FileSender, which is not given
            // breakPos.
            if (project.MM3rt4Yj4T())
            {
                task = new FileTransfer.FolderSender(logger, packageSender, project.nJwrxswlEr(), project.NKLrIgpgLC(), folderFileName, breakPos, folderFilePos);
            }
            else if (project.ikkriZVAgb() == null)
            {
                task = new FileTransferModel.FileTransferTask(logger, packageSender, project.nJwrxswlEr(), project.NKLrIgpgLC(), breakPos);
            }
            else
            {
                task = new FileTransferModel.FileSender(logger, packageSender, project.nJwrxswlEr(), project.ikkriZVAgb(),
                    project.yTeGdCgRLhq(), project.NKLrIgpgLC());
            }

            // The task is configured, wired to this session's callbacks and added to transferTasks
            // before it is started, so any callback it raises can find both its project and itself
            // by id.
            task.DxVGdhtAbQ6(blockSize);//分块大小
            task.ufnGdvRbq9G(requests);
            task.j3FGdPjUQtm(retryCount);
            task.QoPGdghxFCC(project.EdKG9zudrxi());
            task.shZGd8rU5FL(OnFileSendedProgress);
            task.FileTransCompleted += OnTaskCompleted;
            task.BS8Gd0SM3NJ(OnTaskDisruptted);
            transferTasks.Add(task.EdKG9zudrxi(), task);

            // breakPos 0 raises fileTransStarted; any other value, for example 4096, raises
            // fileTransResumed.
            if (breakPos == 0)
            {
                fileTransStarted(project);
            }
            else
            {
                fileTransResumed(project);
            }
            // The final call on the new task, made after the start or resume event; it receives
            // the current resumeEnabled value.
            task.C3RGdiiC0eJ(resumeEnabled);
        }

        private void OnFileSendedProgress(string transId, ulong total, ulong sended)
        {
            fileSendedProgress(transId, total, sended);
        }

        /// <summary>
        /// Ignores ids already removed, so a completion arriving after a disruption or cancellation
        /// raises nothing. Both dictionaries drop the id before FileTransCompleted is raised.
        /// </summary>
        private void OnTaskCompleted(string transId)
        {
            wypHsAkUWPDv2NwtiYI.CacheQuery project = FindSendTask(transId);
            if (project == null)
            {
                return;
            }
            transferTasks.Remove(transId);
            sendingProjects.Remove(transId);
            FileTransCompleted(project);
        }

        private void OnTaskDisruptted(string transId, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disrupttedType, string cause)
        {
            wypHsAkUWPDv2NwtiYI.CacheQuery project = FindSendTask(transId);
            if (project == null)
            {
                return;
            }

            // The cause is handed to the project before it leaves both dictionaries, so handlers
            // of either event below receive the project with it.
            project.BWHrasebBp(cause);
            transferTasks.Remove(transId);
            sendingProjects.Remove(transId);
            // Parks the transfer only when keepOffline is on, the disruption is SelfOffline and
            // PathResolver.IsEmptyOrRooted accepts project.NKLrIgpgLC(). Any other combination is
            // reported through fileTransDisruptted.
            if (keepOffline && disrupttedType == SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.SelfOffline
                && TextUtilities.PathResolver.IsEmptyOrRooted(project.NKLrIgpgLC()))
            {
                pendingProjects.Add(transId, project);
                fileTransSuspended(project);
                return;
            }
            fileTransDisruptted(project, disrupttedType);
        }
        #endregion

        #region FileServer functions
        /// <summary>
        /// A running task is cancelled through its own Cancel, and this method raises nothing
        /// itself in that case. A registered project with no task yet is removed here and reported
        /// directly. An unknown id does nothing.
        /// </summary>
        public void CancelTask(string transId, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disrupttedType, string cause)
        {
            TransferCore.TransferTaskBase task = transferTasks.Get(transId);
            if (task != null)
            {
                task.Cancel(disrupttedType, cause);
                return;
            }
            wypHsAkUWPDv2NwtiYI.CacheQuery project = sendingProjects.Get(transId);
            if (project == null)
            {
                return;
            }
            sendingProjects.Remove(transId);
            project.BWHrasebBp(cause);
            fileTransDisruptted(project, disrupttedType);//发出中断
        }

        /// <summary>
        /// Cancels with DestOffline. A null peerName makes GetTaskIdsForPeer return every id in
        /// transferTasks, so every running task is cancelled.
        /// </summary>
        public void CancelTasksForPeerOffline(string peerName)
        {
            foreach (string transId in GetTaskIdsForPeer(peerName))
            {
                CancelTask(transId, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.DestOffline, null);
            }
        }

        /// <summary>
        /// Same walk as above, but cancels with ReliableP2PChannelClosed.
        /// </summary>
        public void CancelTasksForChannelClosed(string peerName)
        {
            foreach (string transId in GetTaskIdsForPeer(peerName))
            {
                CancelTask(transId, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.ReliableP2PChannelClosed, null);
            }
        }

        /// <summary>
        /// Walks sendingProjects, so registered transfers without a task are cancelled too.
        /// SelfOffline is the one type that OnTaskDisruptted may park when keepOffline is set.
        /// </summary>
        public void CancelAllTasks()
        {
            foreach (string transId in sendingProjects.GetKeyList())
            {
                CancelTask(transId, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.SelfOffline, null);
            }
        }

        public wypHsAkUWPDv2NwtiYI.CacheQuery FindSendTask(string transId)
        {
            return sendingProjects.Get(transId);
        }

        /// <summary>
        /// Returns the running task's status from DtZGdQDpGa6(). Returns null when no task exists
        /// for the id, including projects that are registered but not yet processed.
        /// </summary>
        public TransferInfos.TransferStatus FindReceiveTask(string transId)
        {
            TransferCore.TransferTaskBase task = transferTasks.Get(transId);
            if (task != null)
            {
                TransferInfos.TransferStatus status = task.DtZGdQDpGa6();
                return status;
            }
            return null;
        }

        /// <summary>
        /// Both outputs stay 0 when no task exists for the id.
        /// </summary>
        public void GetTaskProgress(string transId, out int interval, out int blockSize)
        {
            interval = 0;
            blockSize = 0;

            TransferCore.TransferTaskBase task = transferTasks.Get(transId);
            if (task != null)
            {
                interval = task.hAMGdxKDXWn();
                blockSize = task.tVLGd1xkeW9();
            }
        }

        /// <summary>
        /// 获取该对端已经建立的连接传输
        /// </summary>
        public System.Collections.Generic.List<string> GetTaskIdsForPeer(string peerName)
        {
            // Null returns ids from transferTasks. A non-null name filters sendingProjects
            // instead, so it also returns registered transfers that have no task yet.
            if (peerName == null) return transferTasks.GetKeyList();
            System.Collections.Generic.List<string> transIds = new System.Collections.Generic.List<string>();
            foreach (wypHsAkUWPDv2NwtiYI.CacheQuery project in sendingProjects.GetAll())
            {
                if (project.NKLrIgpgLC() == peerName) transIds.Add(project.EdKG9zudrxi());
            }
            return transIds;
        }

        public void RetryReceiveTask(string transId)
        {
            // Only FolderSender tasks are resumed; other task types and unknown ids are ignored.
            FileTransfer.FolderSender folderSender = transferTasks.Get(transId) as FileTransfer.FolderSender;
            if (folderSender != null)
            {
                folderSender.Resume();
            }
        }

        public void RefreshReceiveTasks()
        {
            // Calls qX7Gd4h7oo9() on each task returned by transferTasks.GetAll().
            foreach (TransferCore.TransferTaskBase task in transferTasks.GetAll())
            {
                task.qX7Gd4h7oo9();
            }
        }

        #endregion
    }
}
