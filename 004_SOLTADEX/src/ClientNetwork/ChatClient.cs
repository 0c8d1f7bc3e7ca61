using System;
using System.Net;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using App.Discovery;
using Authentication;
using ConnectionStatus;
using InformationHandling;
using DynamicGroupServer;
using EventFilters;
using KeyAllocation;
using Localization;
using MessageDispatch;
using SOLTADEX.Communication.Basic;
using Messaging.Handlers;
using Messaging;
using ProcessorCaching;
using Relay;
using Session.Gateway;
using Streaming.Transport;
using UserAuditing;
using UserSessions;
using App.P2PMessaging;
using ConnectionStatus;
using QueryHandlers;
using Sessions;
using SOLTADEX.Communication.Basic;
using UserRegistry;
using BroadcastGroups;
using ErrorTexts;

namespace ClientNetwork
{

    internal class ChatClient : ChatHost, IMessagingConnection, MessageFilter
    {
        #region Events

        public event CbGeneric<string, int, byte[], string> MessageReceived;


        #endregion Events


        #region Private Members
        /// <summary>
        /// 基础通信套接字。
        /// </summary>
        private IConnectionServer connectionServer;
        private IAuxiliaryListener auxiliaryListener;
        private UserAuditLogger userAuditLogger;
        private KeyAllocator keyAllocator;
        private FileTransferCore.FileTransferManager fileTransferCore;
        private FileTransfer.FileTransferManager fileTransferManager;
        private RelayHandler relayHandler;
        private bool initializeSuccess;
        private int logonMessageType;
        private int heartBeatMessageType;
        private int queryBeforeLoginMessageType;
        private MessageCodec messageCodec;
        private ChannelEntry channelEntry;
        private string workingPath;
        private IAgileLogger logger;

        private bool securityLogEnabled;

        private UserSessionManager userSessionManager;
        private UserOnlineChecker onlineChecker;
        private ISessionService sessionService;
        private IInformationService protocolHandler;
        private DiscoveryBroadcaster discoveryBroadcaster;
        private int connectionLimit;
        private bool reconnectEnabled;
        private int receiveTimeout;
        private IUserRegistry activeCredential;
        private MediaEngineHandle mediaEngine;
        private DynamicGroupService dynamicGroupService;
        private string userName;
        private bool loggedIn;
        private bool keepAlive;
        private SecuritySettings securitySettings;
        private bool useEncryption;

        #endregion Private Members

        public ChatClient()
        {
            this.onlineChecker = new UserOnlineChecker();
            this.messageCodec = new PacketCodec();
            this.channelEntry = new ChannelEntry();
            this.relayHandler = new RelayHandler();
            this.mediaEngine = new MediaEngineHandle();
            this.dynamicGroupService = new DynamicGroupService();
        }

        #region Public Properties

        public bool IsTransportReady()
        {
            // Returns true when there is no connection server yet, meaning before Initialize.
            if (this.connectionServer == null)
            {
                return true;
            }
            return ((Streaming.Transport.ConnectionServer)this.connectionServer).IsListenerMissing();
        }

        internal MessageCodec GetLocalUser()
        {
            return this.messageCodec;
        }

        public IChannel Advanced
        {
            get { return this.channelEntry; }
        }

        public string GetLogFolder()
        {
            return this.workingPath;
        }

        public void SetLogFolder(string value)
        {
            this.workingPath = value;
        }

        public int GetAdvancedTimeout()
        {
            return this.channelEntry.GetTimeout();
        }

        public void SetAdvancedTimeout(int value)
        {
            this.channelEntry.SetTimeout(value);
        }

        public void SetLogger(IAgileLogger value)
        {
            this.logger = value;
        }

        public bool SecurityLogEnabled
        {
            get { return this.securityLogEnabled; }
            set { this.securityLogEnabled = value; }
        }

        public IUserManager GetConnectionInfo()
        {
            return this.userSessionManager;
        }

        public IConnectionManager GetRemoteEndpoint()
        {
            return this.onlineChecker;
        }

        public ISessionService GetSessionStream()
        {
            return this.sessionService;
        }

        public IInformationService GetProtocolHandler()
        {
            return this.protocolHandler;
        }

        public IDiscoveryService GetDataSender()
        {
            return this.discoveryBroadcaster;
        }

        public IErrorTextProvider GetMessageTypes()
        {
            return this.keyAllocator;
        }

        public int GetConnectionLimit()
        {
            return this.connectionLimit;
        }

        public void SetConnectionLimit(int value)
        {
            // After a successful Initialize this value is fixed; setting a different value throws,
            // while setting the same value is allowed. Close clears the lock.
            if (this.initializeSuccess && value != this.connectionLimit)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(22836));
            }
            this.connectionLimit = value;
        }

        public bool IsReconnectEnabled()
        {
            return this.reconnectEnabled;
        }

        public void SetReconnectEnabled(bool value)
        {
            if (this.initializeSuccess && value != this.reconnectEnabled)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(22972));
            }
            this.reconnectEnabled = value;
        }

        public int GetReceiveTimeout()
        {
            return this.receiveTimeout;
        }

        public void SetReceiveTimeout(int value)
        {
            if (this.initializeSuccess && value != this.receiveTimeout)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23104));
            }
            this.receiveTimeout = value;
        }

        public IUserRegistry GetActiveCredential()
        {
            return this.activeCredential;
        }

        public void SetActiveCredential(IUserRegistry value)
        {
            if (this.initializeSuccess && value != this.activeCredential)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23246));
            }
            this.activeCredential = value;
        }

        public IMediaEngine GetAuthenticator()
        {
            // The media engine is shown only when a credential registry has been set.
            return this.activeCredential == null ? null : this.mediaEngine;
        }

        public IBroadcastHub GetRoomManager()
        {
            return this.dynamicGroupService;
        }

        public string GetUserName()
        {
            return this.userName;
        }

        public void SetUserName(string value)
        {
            if (this.initializeSuccess && value != this.userName)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23368));
            }
            this.userName = value;
        }

        public bool IsLoggedIn()
        {
            return this.loggedIn;
        }

        public void SetLoggedIn(bool value)
        {
            if (this.initializeSuccess && value != this.loggedIn)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23492));
            }
            this.loggedIn = value;
        }

        public bool GetKeepAlive()
        {
            return this.keepAlive;
        }

        public void SetKeepAlive(bool value)
        {
            // Same lock as the other settings once initialization has succeeded.
            if (this.initializeSuccess && value != this.GetKeepAlive())
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24854));
            }
            this.keepAlive = value;
        }

        public SecuritySettings GetProxySettings()
        {
            return this.securitySettings;
        }

        public void SetProxySettings(SecuritySettings value)
        {
            this.securitySettings = value;
        }

        public bool GetUseEncryption()
        {
            return this.useEncryption;
        }

        public void SetUseEncryption(bool value)
        {
            this.useEncryption = value;
        }

        public int GetLocalPort()
        {
            // These connection-server getters work only after Initialize; before it,
            // connectionServer is null.
            return this.connectionServer.GetSessionCount();
        }

        public int GetBufferSize()
        {
            return this.connectionServer.GetPoolCapacity();
        }

        /// <summary>
        /// 获取套接字的端口。
        /// </summary>
        public int Port
        {
            get
            {
                return this.connectionServer.Port;
            }
        }

        public string GetTransportAddress()
        {
            return this.connectionServer.GetServiceName();
        }

        #endregion Public Properties

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="socketPort">本地套接字端口。</param>
        /// <param name="connectionHost">连接宿主。</param>
        public void Initialize(int socketPort, IConnectionHost connectionHost)
        {
            this.Initialize(socketPort, connectionHost, null);
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="socketPort">本地套接字端口。</param>
        /// <param name="connectionHost">连接宿主。</param>
        /// <param name="authenticator">身份验证器。</param>
        public void Initialize(int socketPort, IConnectionHost connectionHost, IAuthenticator authenticator)
        {
            // An explicit logger is kept. Otherwise a log folder gives a file logger that starts a
            // new file at 1 MiB (1048576 bytes), and no folder gives a logger that discards
            // output.
            if (this.logger == null)
            {
                if (this.workingPath == null)
                {
                    this.logger = new EmptyAgileLogger();
                }
                else
                {
                    FileAgileLogger fileLogger = new FileAgileLogger(this.workingPath);
                    fileLogger.MaxLength4ChangeFile = 1048576L;
                    this.logger = fileLogger;
                }
            }

            EventFilter eventFilter = new EventFilter();
            SecuritySettings settings = this.securitySettings;
            if (settings == null)
            {
                settings = new SecuritySettings();
            }
            if (this.connectionServer != null)
            {
                this.connectionServer.Dispose();
                this.connectionServer = null;
            }
            if (this.auxiliaryListener != null)
            {
                this.auxiliaryListener.Dispose();
                this.auxiliaryListener = null;
            }
            // Falls back to default security settings when none were set; the stored setting stays
            // null.
            this.connectionServer = TlsStreamFactory.CreateSecureStream(ConnectionMode.Default, this.useEncryption, settings.GetCertificate(), settings.GetSslProtocols(), settings.GetCheckCertificateRevocation());

            #region Create Private members

            // The logon, heartbeat and before-login types are copied here so the pre-login filter
            // can compare integers without a room lookup.
            BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
            basicMessageTypeRoom.Initialize();
            this.logonMessageType = basicMessageTypeRoom.Logon;
            this.heartBeatMessageType = basicMessageTypeRoom.HeartBeat;
            this.queryBeforeLoginMessageType = basicMessageTypeRoom.QueryBeforeLogin;

            CustomizeMessageTypeRoom customizeMessageTypeRoom = new CustomizeMessageTypeRoom();
            customizeMessageTypeRoom.Initialize();
            FileMessageTypeRoom fileMessageTypeRoom = new FileMessageTypeRoom();
            fileMessageTypeRoom.Initialize();
            P2PSessionMessageTypeRoom p2PSessionMessageTypeRoom = new P2PSessionMessageTypeRoom();
            p2PSessionMessageTypeRoom.Initialize();
            ContactsMessageTypeRoom contactsMessageTypeRoom = new ContactsMessageTypeRoom();
            contactsMessageTypeRoom.Initialize();
            DynamicGroupMessageTypeRoom dynamicGroupMessageTypeRoom = new DynamicGroupMessageTypeRoom();
            dynamicGroupMessageTypeRoom.Initialize();

            // Every message-type room must be initialized before it goes here, and ValidateRanges
            // checks how their ranges fit together before any handler uses them.
            this.keyAllocator = new KeyAllocator(new KeyRange[] { basicMessageTypeRoom, customizeMessageTypeRoom, fileMessageTypeRoom, p2PSessionMessageTypeRoom, contactsMessageTypeRoom, dynamicGroupMessageTypeRoom }, null);
            this.keyAllocator.ValidateRanges();

            #endregion Create Private members

            this.userSessionManager = new UserSessionManager();
            this.userSessionManager.ServerMode = ServerMode.ReplaceOld;
            // The connection limit is used as the session survive span in seconds.
            this.userSessionManager.SurviveSpanInSecs = this.connectionLimit;
            this.userSessionManager.Logger = this.logger;
            this.userSessionManager.P2PServer = this.connectionServer;
            this.userSessionManager.Initialize();
            this.onlineChecker.SetUserManager(this.userSessionManager);

            MessageHandlerBase messageHandler = new MessageHandlerBase();
            messageHandler.SetUserManager(this.userSessionManager);
            messageHandler.SetEventFilter(eventFilter);
            messageHandler.SetConnectionServer(this.connectionServer);
            messageHandler.SetLogger(this.logger);

            if (authenticator == null)
            {
                authenticator = new UserAuthenticator();
            }

            UserSessionHandler userSessionHandler = new UserSessionHandler();
            userSessionHandler.UserEndPointReported += this.userSessionHandler_UserEndPointReported;
            userSessionHandler.MessageTypes = basicMessageTypeRoom;
            userSessionHandler.Serializer = this.messageCodec;
            userSessionHandler.UserManager = this.userSessionManager;
            // The session handler takes its flags from the settings as they are now, which is why
            // those settings are locked after initialization.
            userSessionHandler.IsAuthorized = this.reconnectEnabled;
            userSessionHandler.MessageChannel = messageHandler;
            // When the channel entry is running, the relay handler replaces the given
            // authenticator; the same switch picks the request handler and user registry below.
            userSessionHandler.Authenticator = this.channelEntry.GetIsRunning() ? this.relayHandler : authenticator;
            userSessionHandler.OnlineChecker = this.onlineChecker;
            userSessionHandler.IsReadOnly = this.loggedIn;
            userSessionHandler.IsGuest = this.keepAlive;
            userSessionHandler.Initialize();
            this.sessionService = userSessionHandler;

            if (connectionHost == null)
            {
                connectionHost = new DefaultQueryHandler();
            }

            MessageDispatcher messageDispatcher = new MessageDispatcher();
            messageDispatcher.SetMessageSerializer(this.messageCodec);
            messageDispatcher.SetLogger(this.logger);
            messageDispatcher.SetRequestHandler(this.channelEntry.GetIsRunning() ? this.relayHandler : connectionHost);
            messageDispatcher.SetMessageTypes(customizeMessageTypeRoom);
            messageDispatcher.SetSender(messageHandler);
            messageDispatcher.SetUserConnections(this.userSessionManager);
            messageDispatcher.SetNodeId(this.receiveTimeout);
            // Compression on gives channel id 10, otherwise 0.
            messageDispatcher.SetChannelId(this.channelEntry.GetIsCompressed() ? 10 : 0);
            messageDispatcher.SetUserOnlineChecker(this.onlineChecker);
            messageDispatcher.MessageReceived += new CbGeneric<string, int, byte[], string>(this.messageDispatcher_MessageReceived);
            messageDispatcher.Initialize(this.channelEntry.GetState(), this.channelEntry.GetIndex());
            // The channel entry is given the polling worker, so it must be initialized after the
            // dispatcher.
            this.channelEntry.Initialize(this.connectionServer, this.channelEntry.GetIsRunning() ? this.relayHandler.Registry() : null, messageDispatcher.GetPollingWorker());
            this.protocolHandler = messageDispatcher;

            P2PMessageHandler p2PSessionHandler = new P2PMessageHandler();
            p2PSessionHandler.SetMessageTypes(p2PSessionMessageTypeRoom);
            p2PSessionHandler.SetSerializer(this.messageCodec);
            p2PSessionHandler.SetMessageChannel(messageHandler);
            p2PSessionHandler.SetUserManager(this.userSessionManager);
            p2PSessionHandler.SetOnlineChecker(this.onlineChecker);
            p2PSessionHandler.SetLogger(this.logger);

            this.fileTransferCore = new FileTransferCore.FileTransferManager();
            this.fileTransferCore.SetLogger(this.logger);
            this.fileTransferManager = new FileTransfer.FileTransferManager();
            this.fileTransferManager.SetLogger(this.logger);
            // The resumed-file time-to-live comes from the channel's max-connections value.
            this.fileTransferCore.TTL4ResumedFileItem = this.channelEntry.GetMaxConnections();
            this.fileTransferManager.SetSender(messageHandler);
            this.fileTransferManager.SetOptions(this.messageCodec);
            this.fileTransferManager.SetTransferPriority(1048576);
            this.fileTransferManager.SetPathResolver(new ChunkFactory(2048));
            this.fileTransferManager.SetPaused(this.channelEntry.GetIsEnabled());
            // The path string read here is also the discovery root path below, so the two stay the
            // same.
            this.fileTransferManager.Initialize(ResourceCipher.ReadEmbeddedString(23612), fileMessageTypeRoom.FilePackageData);

            this.discoveryBroadcaster = new DiscoveryBroadcaster(socketPort);
            this.discoveryBroadcaster.SetPort(this.channelEntry.GetPort());
            this.discoveryBroadcaster.SetLogger(this.logger);
            this.discoveryBroadcaster.SetTransferManager(this.fileTransferManager);
            this.discoveryBroadcaster.SetFileMessageTypes(fileMessageTypeRoom);
            this.discoveryBroadcaster.SetCoreTransferManager(this.fileTransferCore);
            this.discoveryBroadcaster.SetSerializer(this.messageCodec);
            this.discoveryBroadcaster.SetMessageChannel(messageHandler);
            this.discoveryBroadcaster.SetRootPath(ResourceCipher.ReadEmbeddedString(23612));

            MessageRouter messageRouter = new MessageRouter();
            messageRouter.SetMessageTypes(fileMessageTypeRoom);
            messageRouter.Channel = messageHandler;
            messageRouter.SetMessageParser(this.messageCodec);
            messageRouter.SetTransferManager(this.fileTransferManager);
            messageRouter.SetCoreTransferManager(this.fileTransferCore);
            messageRouter.SetRequestDispatcher(this.discoveryBroadcaster);

            // Subscribed after the transfer managers exist, so the disconnect handler can cancel
            // their transfers.
            this.userSessionManager.SomeOneDisconnected += new CbGeneric<UserData, DisconnectReason>(this.userSessionManager_SomeOneDisconnected);

            this.mediaEngine.SetMessageTypes(contactsMessageTypeRoom);
            this.mediaEngine.SetSerializer(this.messageCodec);
            this.mediaEngine.SetMessageChannel(messageHandler);
            this.mediaEngine.SetUserManager(this.userSessionManager);
            this.mediaEngine.SetUserRegistry(this.channelEntry.GetIsRunning() ? this.relayHandler : this.activeCredential);
            this.mediaEngine.SetOnlineChecker(this.onlineChecker);
            this.mediaEngine.Initialize();

            this.dynamicGroupService.MessageTypeRoom = dynamicGroupMessageTypeRoom;
            this.dynamicGroupService.Serializer = this.messageCodec;
            this.dynamicGroupService.ChannelHandler = messageHandler;
            this.dynamicGroupService.UserManager = this.userSessionManager;
            this.dynamicGroupService.ConnectionManager = this.onlineChecker;
            this.dynamicGroupService.MemberDirectory = null;
            this.dynamicGroupService.Initialize();

            // Every handler built above must appear here, or its message types will never reach
            // it.
            IMessageHandler[] handlers = new IMessageHandler[] { userSessionHandler, messageDispatcher, messageRouter, p2PSessionHandler, this.mediaEngine, this.dynamicGroupService };
            // The handler order in the array is the order given to the resolver, so reordering it
            // can change which handler claims a message first.
            ChainedDispatcher chainedDispatcher = new ChainedDispatcher(new ProcessorPipeline(new CachedProcessorResolver(handlers), true), eventFilter);
            chainedDispatcher.SetLogger(this.logger);
            userSessionHandler.BuildDate = chainedDispatcher.GetNextHandler().GetBuildDate();
            // The result is compared with DateTime.Now, which is local time.
            bool expired = DateTime.Now > DateTime.Parse(ResourceCipher.ReadEmbeddedString(23620));

            // The filter, logger, codec and dispatcher must all be set before
            // connectionServer.Initialize below.
            this.connectionServer.SetMessageFilter(this);
            this.connectionServer.SetLogger(this.logger);
            this.connectionServer.SetRemoteAddress(this.userName);
            this.connectionServer.SetMaxRetries(socketPort);
            this.connectionServer.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
            this.connectionServer.SetCompressor(this.messageCodec);
            this.connectionServer.SetDispatcher(chainedDispatcher);
            // Set after the chained dispatcher, so when the parsed date has passed, this
            // dispatcher takes its place.
            if (expired)
            {
                this.connectionServer.SetDispatcher(new ChannelHandler());
            }
            this.connectionServer.SetSendBufferSize(this.channelEntry.GetSendBufferSize());
            this.connectionServer.SetTimeout(this.channelEntry.GetResponseTimeout());
            // A timeout of zero or less becomes -1; otherwise seconds turn into milliseconds, so
            // 30 becomes 30000.
            this.connectionServer.SetWriteTimeout(this.channelEntry.GetTimeout() <= 0 ? -1 : this.channelEntry.GetTimeout() * 1000);
            this.connectionServer.SetMaxBusyRetries(this.channelEntry.GetOffset());
            this.connectionServer.SetCompressed(this.channelEntry.GetIsConnected());
            this.connectionServer.SetEncrypted(this.channelEntry.GetIsReady());
            this.connectionServer.SetMaxMessageSize(this.channelEntry.GetPriority());
            this.connectionServer.Initialize();

            if (this.securityLogEnabled)
            {
                this.userAuditLogger = new UserAuditLogger(this.userSessionManager);
            }

            // The auxiliary listener uses the port after socketPort, so 8000 gives 8001.
            if (this.loggedIn)
            {
                this.auxiliaryListener = this.CreateAuxiliaryListener(socketPort + 1);
            }

            this.relayHandler.Initialize(connectionHost, authenticator, this.activeCredential);
            // Set last, so if any step above throws, the Set methods that are locked after
            // initialization can still be used.
            this.initializeSuccess = true;
        }


        #region Event

        /// <summary>
        /// Raises MessageReceived for custom messages. When the channel is running, each callback
        /// runs inside a registry call.
        /// </summary>
        private void messageDispatcher_MessageReceived(string sourceUserID, int informationType, byte[] info, string tag)
        {
            // With no subscribers the message is dropped and no registry call starts.
            if (this.MessageReceived == null)
                return;

            if (!this.channelEntry.GetIsRunning())
            {
                this.MessageReceived(sourceUserID, informationType, info, tag);
                return;
            }

            // EndCall runs in finally, so every BeginCall is closed. A handler exception is marked
            // as failed and thrown again to the caller.
            int callId = this.relayHandler.Registry().BeginCall(informationType, CallKind.Callback);
            bool failed = false;
            try
            {
                this.MessageReceived(sourceUserID, informationType, info, tag);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.relayHandler.Registry().EndCall(callId, failed);
            }
        }

        /// <summary>
        /// Links the reported endpoint to the user on the connection server.
        /// </summary>
        private void userSessionHandler_UserEndPointReported(string userID, IPEndPoint endPoint)
        {
            this.connectionServer.BindUserToEndPoint(endPoint, userID);
        }

        /// <summary>
        /// A user who goes offline has their file transfers cancelled in both managers. Before
        /// Initialize, fileTransferCore is null and nothing is done.
        /// </summary>
        private void userSessionManager_SomeOneDisconnected(UserData user, DisconnectReason reason)
        {
            if (this.fileTransferCore == null) return;
            this.fileTransferCore.CancelDestOffline(user.UserID);
            this.fileTransferManager.DisruptDestOffline(user.UserID);
        }

        #endregion Event

        #region Method

        private IAuxiliaryListener CreateAuxiliaryListener(int port)
        {
            AuxiliaryListener listener = new AuxiliaryListener();
            listener.Initialize(port);
            return listener;
        }

        /// <summary>
        /// Each part is disposed only if it was created, so Close is safe to call before or after
        /// Initialize. Clearing the flag makes SendMessage a no-op again.
        /// </summary>
        public void Close()
        {
            if (this.connectionServer != null)
            {
                this.connectionServer.Dispose();
            }

            if (this.auxiliaryListener != null)
            {
                this.auxiliaryListener.Dispose();
            }

            if (this.discoveryBroadcaster != null)
            {
                this.discoveryBroadcaster.Dispose();
            }

            if (this.fileTransferCore != null)
            {
                this.fileTransferCore.Dispose();
            }

            if (this.userSessionManager != null)
            {
                this.userSessionManager.Dispose();
            }

            this.initializeSuccess = false;
        }

        /// <summary>
        /// Filter the connection server calls before dispatch, because Initialize registers this
        /// instance as its message filter.
        /// </summary>
        public bool ShouldDispatchMessage(IPEndPoint remoteEndPoint, MessageKind kind, Message message)
        {
            // Every kind other than None is passed through without checking the message type.
            if (kind != MessageKind.None)
            {
                return true;
            }

            int messageType = message.Header.MessageType;
            // Only logon, heartbeat, query-before-login and type 100 may pass while kind is None;
            // any other type is logged with endpoint, type, user and transaction type and then
            // dropped.
            bool allowed = messageType == this.logonMessageType || messageType == this.heartBeatMessageType || messageType == this.queryBeforeLoginMessageType || messageType == 100;
            if (!allowed)
            {
                string text = string.Format(ResourceCipher.ReadEmbeddedString(23662), remoteEndPoint, message.Header.MessageType, message.Header.UserID, (int)message.Header.GetClientType());
                this.logger.LogWithTime(text);
            }

            return allowed;
        }

        /// <summary>
        /// 发送消息。
        /// </summary>
        /// <param name="receiver">接收者。</param>
        /// <param name="messageType">消息类型。</param>
        /// <param name="message">消息实体。</param>
        /// <param name="receiveGroup">目的群组。</param>
        public void SendMessage(string receiver, int messageType, byte[] message, string receiveGroup)
        {
            // Uses 1200 as the default maximum UDP package length.
            this.SendMessage(receiver, messageType, message, receiveGroup, 1200);
        }

        /// <summary>
        /// Does nothing until Initialize has succeeded.
        /// </summary>
        public void SendMessage(string receiver, int messageType, byte[] message, string receiveGroup, int maximumUdpPackageLength)
        {
            if (!this.initializeSuccess) return;

            ((MessageDispatcher)this.protocolHandler).SendBlobByRapidEngine(receiver, messageType, message, receiveGroup, maximumUdpPackageLength);
        }

        /// <summary>
        /// Both casts expect the objects Initialize built, so this works only after initialization.
        /// </summary>
        public void SendSessionPacket(IContentProcessor contentProcessor, IUserOnlineService userOnlineService)
        {
            ((MessageDispatcher)this.protocolHandler).SetContentProcessor(contentProcessor);
            ((UserSessionHandler)this.sessionService).UserOnlineService = userOnlineService;
        }

        #endregion Method
    }
}
