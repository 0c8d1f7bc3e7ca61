/*
 * Routes incoming file-transfer messages, by their header message type, either to the transfer
 * service (fileSender) or to the transfer manager. The setters inject the type room, codec,
 * service, manager and dispatcher, and HandleMessage uses all of them directly, so each must be
 * set before messages arrive. For each message, the body is parsed with messageParser.ParseBody<T>
 * into a contract. The contract's ProjectID is then used to find, create, start, cancel or
 * complete a transfer task, and the outcome is reported through requestDispatcher. HandleMessage
 * returns null on every path.
 */
using System;
using SOLTADEX.Communication.Basic;
using ESBasic.Helpers;
using SOLTADEX.Communication.Plus.FileTransceiver;
using FileCaching.Queries;
using FileCaching.Items;
using SOLTADEX.Communication.Plus.Application.FileTransfering;

namespace FileTransferHandling
{
    /// <summary>
    /// Abstract base: HandleMessage is protected, so subclasses decide when to call it, typically
    /// after CanProcess accepts the type.
    /// </summary>
    internal abstract class FileMessageHandlerBase
    {
        protected SOLTADEX.Communication.Plus.Application.FileTransfering.FileMessageTypeRoom MessageTypes;
        protected MessageCodec messageParser;
        protected ITransferService fileSender;
        protected FileTransfer.FileTransferManager transferManager;
        /// <summary>
        /// Set only through SetRequestDispatcher and used for the OnFileResponded and
        /// RaiseFileRequestReceived notifications.
        /// </summary>
        private App.Discovery.DiscoveryBroadcaster requestDispatcher;

        public void SetMessageTypes(SOLTADEX.Communication.Plus.Application.FileTransfering.FileMessageTypeRoom a)
        {
            this.MessageTypes = a;
        }

        public void SetMessageParser(MessageCodec a)
        {
            this.messageParser = a;
        }

        public void SetFileSender(ITransferService a)
        {
            this.fileSender = a;
        }

        public void SetTransferManager(FileTransfer.FileTransferManager a)
        {
            this.transferManager = a;
        }

        public void SetRequestDispatcher(App.Discovery.DiscoveryBroadcaster a)
        {
            this.requestDispatcher = a;
        }

        /// <summary>
        /// Membership test against MessageTypes; it throws if SetMessageTypes has not been called
        /// yet.
        /// </summary>
        public bool CanProcess(int a)
        {
            return this.MessageTypes.Contains(a);
        }

        /// <summary>
        /// Compares the message type against the known types in a fixed order. result is never
        /// assigned, so every branch returns null and no reply message is ever produced.
        /// </summary>
        protected Message HandleMessage(Message a)
        {
            Message result = null;
            if (a.Header.MessageType == this.MessageTypes.FilePackageData)
            {
                // Raw package data is handed to fileSender together with the sending user's ID,
                // which comes from the header.
                FilePackage a2 = this.messageParser.ParseBody<FilePackage>(a);
                this.fileSender.ReceiveFilePackage(a.Header.UserID, a2);
            }
            else
            {
                if (a.Header.MessageType == this.MessageTypes.RejectOrAcceptFile)
                {
                    RejectOrAcceptFileContract rejectOrAcceptFileContract = this.messageParser.ParseBody<RejectOrAcceptFileContract>(a);
                    FileTransferTask file = this.transferManager.GetTask(rejectOrAcceptFileContract.ProjectID);
                    // An accept/reject for an unknown ProjectID is dropped silently, with nothing
                    // raised.
                    if (file == null)
                    {
                        return result;
                    }
                    // The status text is set before OnFileResponded, so handlers of that call can
                    // already read the reject cause.
                    file.SetStatusText(rejectOrAcceptFileContract.RejectCause);
                    this.requestDispatcher.OnFileResponded(file, rejectOrAcceptFileContract.Agree);
                    if (rejectOrAcceptFileContract.Agree)
                    {
                        // Start time and running flag are set before StartTransfer, which receives
                        // the received counts and the interrupted-file path reported by the peer.
                        file.SetStartTime(DateTime.Now);
                        file.SetIsRunning(true);
                        this.transferManager.StartTransfer(rejectOrAcceptFileContract.ProjectID, rejectOrAcceptFileContract.ReceivedCount, rejectOrAcceptFileContract.DisrupttedFileRelativePath, rejectOrAcceptFileContract.DisrupttedFileReceivedCount);
                    }
                    else
                    {
                        // A refusal ends the transfer as RejectAccepting with a null cause.
                        this.transferManager.DisruptTransfer(rejectOrAcceptFileContract.ProjectID, FileTransDisrupttedType.RejectAccepting, null);
                    }
                    return result;
                }
                if (a.Header.MessageType == this.MessageTypes.BeginSendFile)
                {
                    BeginSendFileContract beginSendFileContract = this.messageParser.ParseBody<BeginSendFileContract>(a);
                    // The task is built from the contract, with the header's DestUserID and UserID
                    // supplying the two user IDs.
                    FileTransferTask file2 = new FileTransferTask(beginSendFileContract.ProjectID, beginSendFileContract.IsFolder, beginSendFileContract.OriginPath, beginSendFileContract.LastUpdateTime, a.Header.DestUserID, a.Header.UserID, beginSendFileContract.TotalSize, false, beginSendFileContract.Comment);
                    // PrepareReceiving runs before AddTask, and its cache item is passed on to the
                    // request-received notification alongside the path-stripped file name.
                    CacheFileItem cacheItem = this.fileSender.PrepareReceiving(file2);
                    this.fileSender.AddTask(file2);
                    this.requestDispatcher.RaiseFileRequestReceived(beginSendFileContract.ProjectID, a.Header.UserID, FileHelper.GetFileNameNoPath(beginSendFileContract.OriginPath), beginSendFileContract.TotalSize, cacheItem, beginSendFileContract.Comment);
                }
                else
                {
                    if (a.Header.MessageType == this.MessageTypes.CancelFileSending)
                    {
                        CancelFileContract cancelFileContract = this.messageParser.ParseBody<CancelFileContract>(a);
                        // InnerError chooses DestInnerError over DestCancel. A cancelled sending
                        // cancels the receiving side in fileSender, whereas CancelFileReceiving
                        // below disrupts the task in transferManager.
                        this.fileSender.CancelReceiving(cancelFileContract.ProjectID, (cancelFileContract.InnerError ? FileTransDisrupttedType.DestInnerError : FileTransDisrupttedType.DestCancel), cancelFileContract.Cause);
                    }
                    else
                    {
                        if (a.Header.MessageType == this.MessageTypes.CancelFileReceiving)
                        {
                            CancelFileContract cancelFileContract2 = this.messageParser.ParseBody<CancelFileContract>(a);
                            this.transferManager.DisruptTransfer(cancelFileContract2.ProjectID, (cancelFileContract2.InnerError ? FileTransDisrupttedType.DestInnerError : FileTransDisrupttedType.DestCancel), cancelFileContract2.Cause);
                        }
                        else
                        {
                            // Any other message type is ignored and returns null.
                            if (a.Header.MessageType != this.MessageTypes.SingleFileRevFinishedNotify)
                            {
                                return result;
                            }
                            SingleFileNotifyContract singleFileNotifyContract = this.messageParser.ParseBody<SingleFileNotifyContract>(a);
                            this.transferManager.OnSingleFileReceived(singleFileNotifyContract.ProjectID);
                        }
                    }
                }
            }

            return result;
        }
    }
}
