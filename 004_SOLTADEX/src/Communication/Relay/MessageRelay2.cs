/*
 * Routes information, request/response, acknowledgement and fragmented blob messages for one
 * channel. ProcessMessage compares each incoming message's type with the CustomizeMessageTypeRoom
 * and then does one of three things: handles it here, hands it to the response queue, or forwards
 * it to its destination user. Locally handled messages pass through ProcessLocally, which either
 * queues them on the WorkDispatcher that Initialize creates for asynchronous channels or runs
 * ProcessMessageCore inline, and from there they reach the IConnectionHost. The waiting send
 * methods match replies by MessageID through the same response queue that ProcessMessage fills.
 * Blobs are split by SendBlobFragments under a per-call blob ID and rebuilt on receipt by the
 * shared BlobFragmentAssembler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;

using ESBasic;
using ESBasic.Loggers;

using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;

using Channels3;
using Messages;
using Resources;
using ServerClients;
using TextUtilities;
using WorkDispatch;

namespace Communication.Relay
{
    /// <summary>
    /// Acts both as the handler that decides where an incoming message goes and as the sender of
    /// outgoing ones. The property setters must be filled before Initialize runs, because
    /// Initialize reads the sequence number, the channel ID and the user manager.
    /// </summary>
    internal class MessageRelay2 : IMessageHandler, IMessageProcessor
    {
        /// <summary>
        /// Raised only for a completed BlobByRapidEngine blob handled locally. Its arguments are
        /// the sender ID, the value from WydS75VnIt, and the message bytes and tag unpacked from
        /// the BlobAndTagContract.
        /// </summary>
        internal event CbGeneric<string, int, byte[], string> MessageReceived;
        /// <summary>
        /// Listeners see every incoming message except Ack, BlobInformation and BlobByRapidEngine.
        /// Each one is parsed as a BinaryInformationContract before routing, whichever branch later
        /// takes it.
        /// </summary>
        private event CbGeneric<BlobFragmentResult> InformationReceived;
        /// <summary>
        /// Raised by ForwardMessage when a non-blob message cannot be delivered because its
        /// destination is not in the online registry.
        /// </summary>
        private event CbGeneric<BlobFragmentResult> BlobReceived;

        /// <summary>
        /// Shared by the receive paths for BlobInformation, BlobByRapidEngine and BlobQuery, and
        /// told about disconnects in userManager_SomeOneDisconnected.
        /// </summary>
        private BlobFragmentAssembler blobFragmentReceiver = new BlobFragmentAssembler();
        /// <summary>
        /// Created once in Initialize. Waiting senders pick replies up from it by message type and
        /// MessageID, and ProcessMessage pushes Response, Ack and GetClientTimeResponse messages
        /// into it.
        /// </summary>
        private IResponseQueue responseQueue;
        private MessageCodec codec;
        private IChannel channel;
        private CustomizeMessageTypeRoom messageTypeRoom;
        private IConnectionHost informationHandler;
        private IUserManager userManager;
        /// <summary>
        /// Used only when Initialize builds the response queue, together with sequenceNumber.
        /// Changing either one after Initialize has no effect on the existing queue.
        /// </summary>
        private int channelId;
        private IOnlineUserRegistry userRegistry;
        private int sequenceNumber;
        protected IAgileLogger logger;
        /// <summary>
        /// Stays null unless Initialize receives ChannelStatus.Asynchronous. ProcessLocally treats
        /// null as the signal to process inline.
        /// </summary>
        private WorkDispatcher dispatcher;
        /// <summary>
        /// Incremented atomically for each blob sent, so concurrent sends get distinct IDs.
        /// Interlocked.Increment wraps around on overflow.
        /// </summary>
        private int blobID;

        public void AddInformationListener(CbGeneric<BlobFragmentResult> listener)
        {
            this.InformationReceived += listener;
        }

        public void RemoveInformationListener(CbGeneric<BlobFragmentResult> listener)
        {
            this.InformationReceived -= listener;
        }

        public void AddBlobListener(CbGeneric<BlobFragmentResult> listener)
        {
            this.BlobReceived += listener;
        }

        public void RemoveBlobListener(CbGeneric<BlobFragmentResult> listener)
        {
            this.BlobReceived -= listener;
        }

        /// <summary>
        /// Optional. When set, ProcessMessage calls it for InformationBySend/Post and Request
        /// messages whose destination the user manager reports as offline.
        /// </summary>
        public RelayServiceBase BlobTransport { get; set; }

        public MessageCodec Serializer
        {
            set { codec = value; }
        }

        public IChannel MessageSender
        {
            set { channel = value; }
        }

        public CustomizeMessageTypeRoom MessageTypes
        {
            get { return messageTypeRoom; }
            set { messageTypeRoom = value; }
        }

        public IConnectionHost InformationHandler
        {
            set { informationHandler = value; }
        }

        public IUserManager ConnectedUsers
        {
            get { return userManager; }
            set { userManager = value; }
        }

        public int ChannelId
        {
            get { return channelId; }
            set { channelId = value; }
        }

        public IOnlineUserRegistry UserRegistry
        {
            set { userRegistry = value; }
        }

        public int SequenceNumber
        {
            get { return sequenceNumber; }
            set { sequenceNumber = value; }
        }

        /// <summary>
        /// A null value is ignored, so an existing logger is kept rather than cleared.
        /// </summary>
        public IAgileLogger Logger
        {
            set
            {
                if (value != null)
                {
                    this.logger = value;
                }
            }
        }

        internal WorkDispatcher PendingCallback
        {
            get { return dispatcher; }
        }

        /// <summary>
        /// Must run before any messages flow. It creates the response queue, subscribes to
        /// disconnect notices, and for an asynchronous channel starts a dispatcher with
        /// workerThreadCount workers that calls ProcessMessageAsyn.
        /// </summary>
        public void Initialize(ChannelStatus status, int workerThreadCount)
        {
            this.responseQueue = new ResponseKey(this.sequenceNumber, this.channelId);
            // Subscribing here means the disconnect handler is attached once per Initialize call;
            // calling it twice adds a second subscription.
            this.userManager.SomeOneDisconnected += new CbGeneric<UserData, ConnectionContext>(this.userManager_SomeOneDisconnected);
            if (status == ChannelStatus.Asynchronous)
            {
                this.dispatcher = new WorkDispatcher(workerThreadCount, new CbGeneric<Message>(this.ProcessMessageAsyn));
            }
        }

        /// <summary>
        /// Passes the ID of the disconnected user to the assembler's Ob3DrO3M48.
        /// </summary>
        void userManager_SomeOneDisconnected(UserData userData, ConnectionContext context)
        {
            this.blobFragmentReceiver.Ob3DrO3M48(userData.UserID);
        }

        /// <summary>
        /// True only for message types held in messageTypeRoom.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return messageTypeRoom.Contains(messageType);
        }

        /// <summary>
        /// Dispatcher entry point. Exceptions are logged rather than rethrown so that one bad
        /// message does not escape the worker thread. On the inline path, exceptions instead
        /// propagate to the caller of ProcessMessage.
        /// </summary>
        private void ProcessMessageAsyn(Message msg)
        {
            try
            {
                ProcessMessageCore(msg);
            }
            catch (System.Exception ex)
            {
                this.logger.Log(ex, ResourceStringDecoder.DecodeResourceString(30116), ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Handles messages addressed to this side, after ProcessMessage has decided not to forward
        /// them. Each branch returns, so a message matches at most one type.
        /// </summary>
        private void ProcessMessageCore(Message msg)
        {
            if (msg.Header.MessageType == this.messageTypeRoom.InformationBySend || msg.Header.MessageType == this.messageTypeRoom.InformationByPost)
            {
                BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(msg);
                this.informationHandler.HandleInformation(msg.Header.UserID, contract.InformationType, contract.Content);
                return;
            }

            // Blob fragments are fed to the assembler keyed by sender and destination. A null
            // result ends handling of this fragment.
            if (msg.Header.MessageType == this.messageTypeRoom.BlobInformation || msg.Header.MessageType == this.messageTypeRoom.BlobByRapidEngine)
            {
                BlobFragmentContract fragment = this.codec.ParseBody<BlobFragmentContract>(msg);
                BlobFragmentResult blob = this.blobFragmentReceiver.GkcDFK9S1O(msg.Header.UserID, msg.Header.DestUserID, fragment);
                if (blob == null)
                {
                    return;
                }

                // A BlobInformation blob goes to the information handler, while a
                // BlobByRapidEngine blob is unpacked for MessageReceived listeners.
                if (msg.Header.MessageType == this.messageTypeRoom.BlobInformation)
                {
                    this.informationHandler.HandleInformation(msg.Header.UserID, blob.WydS75VnIt(), blob.Rb4SkguNI7());
                    return;
                }

                if (this.MessageReceived != null)
                {
                    // Reverses the serialization done in SendBlobAndTag, reading the
                    // BlobAndTagContract from offset 0 of the assembled bytes.
                    BlobAndTagContract blobAndTag = global::PropertySerialization.Serializer.GetInstance().Deserialize<BlobAndTagContract>(blob.Rb4SkguNI7(), 0);
                    this.MessageReceived(msg.Header.UserID, blob.WydS75VnIt(), blobAndTag.Message, blobAndTag.Tag);
                }
                return;
            }

            // A BlobQuery is answered only once the assembler returns a result for it. The query
            // result is then sent back in fragments.
            if (msg.Header.MessageType == this.messageTypeRoom.BlobQuery)
            {
                BlobFragmentContract fragment = this.codec.ParseBody<BlobFragmentContract>(msg);
                BlobFragmentResult query = this.blobFragmentReceiver.GkcDFK9S1O(msg.Header.UserID, msg.Header.DestUserID, fragment);
                if (query != null)
                {
                    byte[] result = this.informationHandler.HandleQuery(msg.Header.UserID, query.WydS75VnIt(), query.Rb4SkguNI7());
                    int messageID = msg.Header.MessageID;
                    // The MessageID is copied to a local before the task starts. Sending the
                    // fragmented reply then runs on a thread-pool task instead of the thread
                    // processing this message.
                    Task.Run(delegate()
                    {
                        this.SendBlobQueryResult(msg.Header.UserID, query.WydS75VnIt(), result, messageID);
                    });
                }
                return;
            }

            // The ack is sent before the information is handled, so the sender's SendWithAck or
            // callback is released even if HandleInformation throws.
            if (msg.Header.MessageType == this.messageTypeRoom.InformationNeedAck)
            {
                MessageHeader ackHeader = this.codec.CreateResponseHeader(msg.Header);
                ackHeader.MessageType = this.messageTypeRoom.Ack;
                Message ackMsg = this.codec.CreateMessage<EmptyContract>(ackHeader, null);
                this.channel.SendMessage(true, ackMsg, ActionTypeOnChannelIsBusy.Continue);
                BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(msg);
                this.informationHandler.HandleInformation(msg.Header.UserID, contract.InformationType, contract.Content);
                return;
            }

            // The response header is built first so that it exists for the finally block below.
            if (msg.Header.MessageType == this.messageTypeRoom.Request)
            {
                MessageHeader responseHeader = this.codec.CreateResponseHeader(msg.Header);
                responseHeader.MessageType = this.messageTypeRoom.Response;
                BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(msg);
                BinaryInformationContract response = null;
                // If HandleQuery throws, response stays null. The finally block still sends a
                // Response with a null body and the exception then propagates, and on the
                // requesting side a null parsed body leads to a ChannelException in SendRequest or
                // OnRequestResult.
                try
                {
                    byte[] responseContent = this.informationHandler.HandleQuery(msg.Header.UserID, contract.InformationType, contract.Content);
                    response = new BinaryInformationContract(responseContent);
                }
                finally
                {
                    Message responseMsg = this.codec.CreateMessage<BinaryInformationContract>(responseHeader, response);
                    this.channel.SendMessage(true, responseMsg, msg.Header.UserID, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Always splits the result into 1200-byte fragments. It passes the query's MessageID so
        /// that the final fragment carries the ID of the BlobQuery it answers.
        /// </summary>
        private void SendBlobQueryResult(string userID, int informationType, byte[] blob, int messageID)
        {
            this.SendBlobFragments(userID, informationType, blob, 1200, this.messageTypeRoom.BlobQueryResult, messageID);
        }

        /// <summary>
        /// Queues the message when a dispatcher exists; otherwise it is handled synchronously on
        /// the calling thread.
        /// </summary>
        private void ProcessLocally(Message msg)
        {
            if (this.dispatcher != null)
            {
                this.dispatcher.Enqueue(msg);
            }
            else
            {
                this.ProcessMessageCore(msg);
            }
        }

        /// <summary>
        /// Returns a Message only when a Request to an offline user is answered by BlobTransport;
        /// every other path returns null. For each type, a destination for which
        /// PathResolver.IsEmptyOrRooted holds means the message is handled here, and any other
        /// destination means it is forwarded.
        /// </summary>
        public Message ProcessMessage(Message o)
        {
            if (this.InformationReceived != null
                && o.Header.MessageType != this.messageTypeRoom.Ack
                && o.Header.MessageType != this.messageTypeRoom.BlobInformation
                && o.Header.MessageType != this.messageTypeRoom.BlobByRapidEngine)
            {
                BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(o);
                BlobFragmentResult information = new BlobFragmentResult(o.Header.UserID, o.Header.DestUserID, contract.InformationType, contract.Content);
                this.InformationReceived(information);
            }

            // InformationByPost is forwarded with post set to true and InformationBySend with post
            // set to false.
            if (o.Header.MessageType == this.messageTypeRoom.InformationBySend || o.Header.MessageType == this.messageTypeRoom.InformationByPost)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.ProcessLocally(o);
                    return null;
                }

                // Online status here comes from userManager, while ForwardMessage checks
                // userRegistry. When BlobTransport is set and the user manager reports the
                // destination offline, BlobTransport receives a copy of the information and the
                // message is still forwarded afterwards.
                if (!this.userManager.IsUserOnLine(o.Header.DestUserID) && this.BlobTransport != null)
                {
                    BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(o);
                    this.BlobTransport.eVQGiu7x2p9(o.Header.UserID, o.Header.DestUserID, contract.InformationType, contract.Content);
                }

                this.ForwardMessage(o, o.Header.MessageType == this.messageTypeRoom.InformationByPost, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (o.Header.MessageType == this.messageTypeRoom.BlobInformation
                || o.Header.MessageType == this.messageTypeRoom.BlobByRapidEngine
                || o.Header.MessageType == this.messageTypeRoom.BlobQuery)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.ProcessLocally(o);
                }
                else
                {
                    this.ForwardMessage(o, true, ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }

            if (o.Header.MessageType == this.messageTypeRoom.InformationNeedAck)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.ProcessLocally(o);
                }
                else
                {
                    this.ForwardMessage(o, true, ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }

            // Response and Ack messages for this side complete a waiting sender through the
            // response queue instead of going to ProcessLocally.
            if (o.Header.MessageType == this.messageTypeRoom.Response)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.responseQueue.PushResponse(o);
                }
                else
                {
                    this.ForwardMessage(o, true, ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }

            if (o.Header.MessageType == this.messageTypeRoom.Ack)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.responseQueue.PushResponse(o);
                }
                else
                {
                    this.ForwardMessage(o, true, ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }

            if (o.Header.MessageType == this.messageTypeRoom.Request)
            {
                if (PathResolver.IsEmptyOrRooted(o.Header.DestUserID))
                {
                    this.ProcessLocally(o);
                    return null;
                }

                // For an offline destination, BlobTransport may produce the answer directly. A
                // non-null byte array is wrapped into a Response built from the request's header
                // and returned to the caller. A null result falls through to normal forwarding.
                if (!this.userManager.IsUserOnLine(o.Header.DestUserID) && this.BlobTransport != null)
                {
                    BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(o);
                    byte[] response = this.BlobTransport.RTrGiV6ZaDU(o.Header.UserID, o.Header.DestUserID, contract.InformationType, contract.Content);
                    if (response != null)
                    {
                        MessageHeader responseHeader = this.codec.CreateResponseHeader(o.Header);
                        responseHeader.MessageType = this.messageTypeRoom.Response;
                        BinaryInformationContract responseContract = new BinaryInformationContract(response);
                        return this.codec.CreateMessage<BinaryInformationContract>(responseHeader, responseContract);
                    }
                }

                this.ForwardMessage(o, true, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            // GetClientTimeResponse is always pushed to the queue, regardless of destination, so
            // that it can complete GetClientTime.
            if (o.Header.MessageType == this.messageTypeRoom.GetClientTimeResponse)
            {
                this.responseQueue.PushResponse(o);
                return null;
            }

            // Types not listed in messageTypeRoom's branches above are ignored.
            return null;
        }

        /// <summary>
        /// Sends to the destination when userRegistry reports it online. Otherwise, blob-type
        /// messages are dropped, and any other message is parsed as a BinaryInformationContract and
        /// handed to BlobReceived listeners, if there are any.
        /// </summary>
        private void ForwardMessage(Message msg, bool post, ActionTypeOnChannelIsBusy action)
        {
            if (this.userRegistry.IsUserOnLine(msg.Header.DestUserID))
            {
                this.channel.SendMessage(post, msg, msg.Header.DestUserID, action);
                return;
            }

            if (msg.Header.MessageType == this.messageTypeRoom.BlobByRapidEngine)
            {
                return;
            }

            if (msg.Header.MessageType == this.messageTypeRoom.BlobInformation || msg.Header.MessageType == this.messageTypeRoom.BlobQuery)
            {
                return;
            }

            BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(msg);
            BlobFragmentResult information = new BlobFragmentResult(msg.Header.UserID, msg.Header.DestUserID, contract.InformationType, contract.Content);
            if (this.BlobReceived != null)
            {
                this.BlobReceived(information);
            }
        }

        /// <summary>
        /// Packs the blob and tag into one BlobAndTagContract and sends it as BlobByRapidEngine
        /// fragments. The receiving side unpacks it in ProcessMessageCore and raises
        /// MessageReceived.
        /// </summary>
        internal void SendBlobAndTag(string userID, int informationType, byte[] blob, string tag, int fragmentSize)
        {
            BlobAndTagContract contract = new BlobAndTagContract(blob, tag);
            byte[] content = global::PropertySerialization.Serializer.GetInstance().Serialize<BlobAndTagContract>(contract);
            this.SendBlobFragments(userID, informationType, content, fragmentSize, this.messageTypeRoom.BlobByRapidEngine, null);
        }

        /// <summary>
        /// Fire-and-forget send. It always uses InformationBySend with post set to false, and
        /// unlike the waiting methods it does not check whether the user is online.
        /// </summary>
        public void Send(string userID, int informationType, byte[] info)
        {
            Message msg = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.InformationBySend, new BinaryInformationContract(informationType, info), userID);
            this.channel.SendMessage(false, msg, userID, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Throws if the user manager reports the user offline. After sending, it retrieves the Ack
        /// matching this message's MessageID from the response queue; ProcessMessage fills that
        /// queue when the Ack arrives.
        /// </summary>
        public void SendWithAck(string userID, int informationType, byte[] info)
        {
            if (!this.userManager.IsUserOnLine(userID))
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(30296), userID));
            }

            Message msg = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.InformationNeedAck, new BinaryInformationContract(informationType, info), userID);
            this.channel.SendMessage(false, msg, userID, ActionTypeOnChannelIsBusy.Continue);
            this.responseQueue.PickupResponse(this.messageTypeRoom.Ack, msg.Header.MessageID);
        }

        /// <summary>
        /// The callback is registered before the send, so it is already known to the queue when the
        /// matching Ack is pushed.
        /// </summary>
        public void SendWithAckCallback(string userID, int informationType, byte[] info, ResultHandler handler, object tag)
        {
            if (!this.userManager.IsUserOnLine(userID))
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(30296), userID));
            }

            Message msg = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.InformationNeedAck, new BinaryInformationContract(informationType, info), userID);
            this.responseQueue.RegisterCallback(this.messageTypeRoom.Ack, msg.Header.MessageID, new ExceptionCallback(this.OnAckResult), new CallbackState<ResultHandler>(handler, tag));
            this.channel.SendMessage(false, msg, userID, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Invokes the delegate returned by uWO4MNSGSGE, when it is not null, with success meaning
        /// ex is null, plus the value from Ha44MrZ1JrO.
        /// </summary>
        private void OnAckResult(Exception ex, Message msg, object state)
        {
            CallbackState<ResultHandler> callbackState = (CallbackState<ResultHandler>)state;
            if (callbackState.uWO4MNSGSGE() != null)
            {
                callbackState.uWO4MNSGSGE().Invoke(ex == null, callbackState.Ha44MrZ1JrO());
            }
        }

        /// <summary>
        /// The post flag picks both the message type (InformationByPost or InformationBySend) and
        /// the send mode. The return value is the channel's result.
        /// </summary>
        public bool Send(string userID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action)
        {
            int messageType = post ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            Message msg = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), messageType, new BinaryInformationContract(informationType, info), userID);
            return this.channel.SendMessage(post, msg, userID, action);
        }

        /// <summary>
        /// Uses sourceUserID as the sender instead of the default. It always builds an
        /// InformationBySend message and leaves route, fragmentSize and post to the channel's
        /// eonGuseOKZu.
        /// </summary>
        public bool SendRouted(string userID, int informationType, byte[] info, string route, string sourceUserID, int fragmentSize, bool post)
        {
            Message msg = this.codec.CreateMessage<BinaryInformationContract>(sourceUserID, this.messageTypeRoom.InformationBySend, new BinaryInformationContract(informationType, info), userID);
            return this.channel.eonGuseOKZu(msg, userID, route, fragmentSize, post);
        }

        /// <summary>
        /// Synchronous request: it sends a Request and then retrieves the Response with the same
        /// MessageID. A null parsed body, such as the one sent when the remote HandleQuery throws,
        /// becomes a ChannelException.
        /// </summary>
        public byte[] SendRequest(string userID, int informationType, byte[] info)
        {
            if (!this.userManager.IsUserOnLine(userID))
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(30296), userID));
            }

            Message request = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.Request, new BinaryInformationContract(informationType, info), userID);
            this.channel.SendMessage(false, request, userID, ActionTypeOnChannelIsBusy.Continue);
            Message response = this.responseQueue.PickupResponse(this.messageTypeRoom.Response, request.Header.MessageID);
            BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(response);
            if (contract == null)
            {
                string error = string.Format(ResourceStringDecoder.DecodeResourceString(30384), userID, informationType);
                throw new ChannelException(error);
            }
            return contract.Content;
        }

        /// <summary>
        /// Same checks as SendRequest, but the response is delivered to OnRequestResult through a
        /// callback registered before sending.
        /// </summary>
        public void SendRequestAsync(string userID, int informationType, byte[] info, CallbackHandler handler, object tag)
        {
            if (!this.userManager.IsUserOnLine(userID))
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(30296), userID));
            }

            Message request = this.codec.CreateMessage<BinaryInformationContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.Request, new BinaryInformationContract(informationType, info), userID);
            this.responseQueue.RegisterCallback(this.messageTypeRoom.Response, request.Header.MessageID, new ExceptionCallback(this.OnRequestResult), new CallbackState<CallbackHandler>(handler, tag));
            this.channel.SendMessage(false, request, userID, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// A transport exception is passed through unchanged. A response whose body parses to null
        /// becomes a ChannelException with null content, and otherwise the body's Content is passed
        /// to the handler.
        /// </summary>
        private void OnRequestResult(Exception ex, Message response, object state)
        {
            CallbackState<CallbackHandler> callbackState = (CallbackState<CallbackHandler>)state;
            byte[] content = null;
            if (ex == null)
            {
                BinaryInformationContract contract = this.codec.ParseBody<BinaryInformationContract>(response);
                if (contract == null)
                {
                    ex = new ChannelException(ResourceStringDecoder.DecodeResourceString(30516));
                }
                else
                {
                    content = contract.Content;
                }
            }

            if (callbackState.uWO4MNSGSGE() != null)
            {
                callbackState.uWO4MNSGSGE().Invoke(ex, content, callbackState.Ha44MrZ1JrO());
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the user manager reports the user offline.
        /// Otherwise it waits on the response queue for the GetClientTimeResponse that matches the
        /// request's MessageID.
        /// </summary>
        public DateTime? GetClientTime(string userID)
        {
            if (!this.userManager.IsUserOnLine(userID))
            {
                return null;
            }

            Message request = this.codec.CreateMessage<EmptyContract>(ResourceStringDecoder.DecodeResourceString(23612), this.messageTypeRoom.GetClientTimeRequest, null, userID);
            this.channel.SendMessage(false, request, userID, ActionTypeOnChannelIsBusy.Continue);
            Message response = this.responseQueue.PickupResponse(this.messageTypeRoom.GetClientTimeResponse, request.Header.MessageID);
            ResGetTimeContract contract = this.codec.ParseBody<ResGetTimeContract>(response);
            return contract.Time;
        }

        /// <summary>
        /// Sends as BlobInformation with no MessageID override; the receiver hands the assembled
        /// result to HandleInformation.
        /// </summary>
        public void SendBlob(string userID, int informationType, byte[] blob, int fragmentSize)
        {
            this.SendBlobFragments(userID, informationType, blob, fragmentSize, this.messageTypeRoom.BlobInformation, null);
        }

        /// <summary>
        /// Null or empty blobs, a null user ID, and users not in the online registry return
        /// silently before any checks on fragmentSize. A fragmentSize of zero throws because it
        /// would make the division below fail.
        /// </summary>
        public void SendBlobFragments(string userID, int informationType, byte[] blob, int fragmentSize, int messageType, int? lastMessageID = null)
        {
            if (blob == null || blob.Length == 0 || userID == null)
            {
                return;
            }

            if (!this.userRegistry.IsUserOnLine(userID))
            {
                return;
            }

            if (fragmentSize == 0)
            {
                throw new ArgumentException(ResourceStringDecoder.DecodeResourceString(30640));
            }

            // All fragments of this call share one blob ID, so the receiver can tell them apart
            // from other blobs sent at the same time.
            int currentBlobID = Interlocked.Increment(ref this.blobID);
            // Ceiling division. For a 2500-byte blob with fragmentSize 1200: 2500 / 1200 = 2, and
            // the remainder of 100 adds one more, giving 3 fragments.
            int fragmentCount = blob.Length / fragmentSize;
            if (blob.Length % fragmentSize > 0)
            {
                fragmentCount++;
            }

            for (int i = 0; i < fragmentCount; i++)
            {
                byte[] fragment = null;
                if (i < fragmentCount - 1)
                {
                    fragment = new byte[fragmentSize];
                }
                else
                {
                    // Only the last fragment can be shorter. Continuing the example, fragment 2 is
                    // 2500 − 2×1200 = 100 bytes, copied from offset 2400.
                    fragment = new byte[blob.Length - i * fragmentSize];
                }
                Buffer.BlockCopy(blob, i * fragmentSize, fragment, 0, fragment.Length);

                // The last argument marks the final fragment, which is index fragmentCount − 1.
                BlobFragmentContract contract = new BlobFragmentContract(currentBlobID, informationType, i, fragment, i == fragmentCount - 1);
                Message msg = this.codec.CreateMessage<BlobFragmentContract>(ResourceStringDecoder.DecodeResourceString(23612), messageType, contract, userID);
                // Only the final fragment takes lastMessageID, so a blob query reply is matched by
                // the ID of the original query.
                if (i == fragmentCount - 1 && lastMessageID.HasValue)
                {
                    msg.Header.MessageID = lastMessageID.Value;
                }
                this.channel.SendMessage(false, msg, userID, ActionTypeOnChannelIsBusy.Continue);
            }
        }
    }
}
