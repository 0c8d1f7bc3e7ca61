/*
 * Routes incoming file-transfer messages by their header message type to the transceiver, the
 * session manager and the event notifier. All five dependencies come in through setters and must
 * be set before CanProcess or HandleMessage runs, because the fields are used without null checks.
 * An offer, data packages and the sender cancelling go to the transceiver. A reply to an offer,
 * the receiver cancelling and a single-file finished notice go to the session manager. Each branch
 * parses the body with the codec into its own contract type.
 */
using App.Caching.Entries;
using ESBasic.Helpers;
using LBa93wfSmWtebUX6LGL;
using Messages;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.FileTransceiver;
using qNLBlIkB0x42OV71ZAS;
using S6LnQbkLBPZkHxQpyv7;
using System;
using wypHsAkUWPDv2NwtiYI;

namespace FileTransferHandling
{
    /// <summary>
    /// 处理某个应用的FilePackageContract合约.
    /// </summary>
    internal abstract class FileMessageProcessor
    {
        /// <summary>
        /// Holds the message type codes this processor owns: CanProcess tests membership, and
        /// HandleMessage compares the header against the named codes.
        /// </summary>
        protected FileMessageTypeRoom messageTypes;
        protected MessageCodec contractSerializer;
        protected IFileTransceiver fileTransceiver;
        protected ISessionManager sessionManager;
        private FileEventNotifier fileEventNotifier;

        public void SetMessageTypes(FileMessageTypeRoom room)
        {
            this.messageTypes = room;
        }

        public void SetContractSerializer(MessageCodec serializer)
        {
            this.contractSerializer = serializer;
        }

        public void SetFileTransceiver(IFileTransceiver transceiver)
        {
            this.fileTransceiver = transceiver;
        }

        public void SetSessionManager(ISessionManager manager)
        {
            this.sessionManager = manager;
        }

        public void SetFileEventNotifier(FileEventNotifier notifier)
        {
            this.fileEventNotifier = notifier;
        }

        /// <summary>
        /// 是否该处理器要处理给定的合约.
        /// </summary>
        /// <param name="contractType"></param>
        /// <returns></returns>
        public bool CanProcess(int contractType)
        {
            return this.messageTypes.Contains(contractType);
        }

        /// <summary>
        /// 处理合约,如果需要回复，则返回。
        /// </summary>
        /// <param name="rcvContractWrap"></param>
        /// <returns></returns>
        protected Message HandleMessage(Message rcvContractWrap)
        {
            #region 远方要求开始发送文件

            // A remote offer builds a query from the contract and both header user IDs, with false
            // as the eighth argument. It registers the query as a receiving project and raises the
            // request event with the file name stripped of its path and the cache entry the
            // transceiver returned.
            if (rcvContractWrap.Header.MessageType == messageTypes.BeginSendFile)
            {
                var recevingFile = this.contractSerializer.ParseBody<BeginSendFileContract>(rcvContractWrap);

                CacheQuery newFileProject = new CacheQuery(recevingFile.ProjectID, recevingFile.IsFolder, recevingFile.OriginPath, recevingFile.LastUpdateTime, rcvContractWrap.Header.DestUserID, rcvContractWrap.Header.UserID, recevingFile.TotalSize, false, recevingFile.Comment);
                CacheEntry cacheEntry = this.fileTransceiver.GetCacheEntry(newFileProject);
                this.fileTransceiver.AddReceivingProject(newFileProject);
                this.fileEventNotifier.OnFileRequested(recevingFile.ProjectID, rcvContractWrap.Header.UserID, FileHelper.GetFileNameNoPath(recevingFile.OriginPath), recevingFile.TotalSize, cacheEntry, recevingFile.Comment);

                return null;
            }

            #endregion 远方要求开始发送文件

            #region 收到对方要否接受文件的答复

            // A reply whose project ID matches no sending project is dropped. The reject cause is
            // stored before the responded event fires, so handlers can read it. On agreement, the
            // start time and accepted flag are set before sending starts with the receiver's
            // reported counts and disrupted-file position. A refusal cancels sending as
            // RejectAccepting.
            if ((rcvContractWrap.Header.MessageType == messageTypes.RejectOrAcceptFile))
            {
                RejectOrAcceptFileContract info = this.contractSerializer.ParseBody<RejectOrAcceptFileContract>(rcvContractWrap);
                CacheQuery p = this.sessionManager.GetFileSendingProject(info.ProjectID);
                if (p == null)
                {
                    return null;
                }
                p.SetRejectCause(info.RejectCause);
                this.fileEventNotifier.OnFileResponded(p, info.Agree);
                if (info.Agree)
                {
                    p.SetStartTime(DateTime.Now);
                    p.SetAccepted(true);
                    this.sessionManager.StartSending(info.ProjectID, info.ReceivedCount, info.DisrupttedFileRelativePath, info.DisrupttedFileReceivedCount);
                }
                else//远方拒绝接收.
                {
                    this.sessionManager.CancelFileSending(info.ProjectID, FileTransDisrupttedType.RejectAccepting, null);
                }
                return null;
            }
            #endregion

            #region 收到一个文件包
            // Each data package goes to the transceiver together with the sending user's ID.
            if (rcvContractWrap.Header.MessageType == messageTypes.FilePackageData)
            {
                FilePackage filePack = this.contractSerializer.ParseBody<FilePackage>(rcvContractWrap);
                this.fileTransceiver.OnReceiveFilePackage(rcvContractWrap.Header.UserID, filePack);
                return null;
            }
            #endregion

            #region 收到取消发送任务

            // The remote side cancelling its sending stops local receiving. The status is 2 by
            // default and 7 when the contract flags an inner error, and is then cast to the
            // disruption enum. For example, InnerError true gives (FileTransDisrupttedType)7.
            if (rcvContractWrap.Header.MessageType == messageTypes.CancelFileSending)
            {
                CancelFileContract cancelFileContract = this.contractSerializer.ParseBody<CancelFileContract>(rcvContractWrap);
                int taskStatus = 2;
                if (cancelFileContract.InnerError)
                {
                    taskStatus = 7;
                }

                FileTransDisrupttedType cancelType = (FileTransDisrupttedType)taskStatus;

                this.fileTransceiver.CancelFileReceiving(cancelFileContract.ProjectID, cancelType, cancelFileContract.Cause);

                return null;
            }
            #endregion

            #region 收到取消接收任务
            // This is the mirror case: the remote side cancelling its receiving stops local
            // sending, using the same choice between 2 and 7.
            if (rcvContractWrap.Header.MessageType == messageTypes.CancelFileReceiving)
            {
                CancelFileContract cancelFileContract = this.contractSerializer.ParseBody<CancelFileContract>(rcvContractWrap);
                int taskStatus = 2;
                if (cancelFileContract.InnerError)
                {
                    taskStatus = 7;
                }

                FileTransDisrupttedType cancelType = (FileTransDisrupttedType)taskStatus;

                this.sessionManager.CancelFileSending(cancelFileContract.ProjectID, cancelType, cancelFileContract.Cause);
                return null;
            }
            #endregion

            #region 收到传输完单个文件通知
            // A single-file finished notice is passed on to the session manager by project ID.
            if (rcvContractWrap.Header.MessageType == messageTypes.SingleFileRevFinishedNotify)
            {
                SingleFileNotifyContract contract = this.contractSerializer.ParseBody<SingleFileNotifyContract>(rcvContractWrap);
                this.sessionManager.NotifyReceivingFile(contract.ProjectID);
                return null;
            }
            #endregion
            // Unmatched message types end here. Every branch of this method returns null, so no
            // reply message is ever produced.
            return null;
            
        }
    }
}
