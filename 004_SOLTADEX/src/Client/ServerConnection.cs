/*
 * Hosts a TLS-capable TCP channel for clients and, at the same time, connects and logs on to a
 * remote server as one node of a cluster. Settings are held in fields until Initialize runs. After
 * that, several setters throw if given a different value. Initialize builds the logger, the
 * message-type ranges, the user session manager and a set of message handlers, and puts them
 * behind one dispatcher that the channel feeds. It then connects onward through serverConnection.
 * Custom messages arrive from the relay through OnMessageReceived to the public MessageReceived
 * event, and Close disposes the built parts so Initialize can run again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using App.Channels;
using App.P2PMessaging;
using App.Security;
using Broadcasting;
using ChannelMessaging;
using Channels2;
using Communication.Relay;
using Discovery;
using DynamicGroupService;
using EventFiltering;
using FileSending;
using FileReceiving;
using ForwardingProxy;
using Identifiers;
using MessageDispatch;
using MessageProtocol;
using Messages;
using Messaging.Server;
using NameFiltering;
using Net.Handling;
using Relay;
using Resources;
using RoomKeyManagement;
using ServerClients;
using ServiceContracts;
using SessionState;
using Tls;
using UserActivity;
using UserSessions;

namespace Client
{
    /// <summary>
    /// 通讯对象。
    /// </summary>
    internal class ServerConnection : SessionInfo, ISink, IServerEngine, ChannelBase, QueryProvider
    {
        ///<summary>
        ///消息到来事件。
        ///</summary>
        public event CbGeneric<string, int, byte[], string> MessageReceived;

        /// <summary>
        /// Outbound link to the remote server: Initialize connects and logs on through it, and
        /// SendText, SendData and ResolveUserName go through it. Its server registry is bound into
        /// userStateProxy and the group handler, and Close shuts it down.
        /// </summary>
        private ServerConnectivity.ServerConnection serverConnection;
        private NameFilter nameFilter;
        private IChannel channel;
        private IRelayHandler relayHandler;
        private UserStateProxy userStateProxy;
        private UserActivityLogger userActivityLogger;
        private string nodeId;
        /// <summary>
        /// Message type ids copied from the basic type room during Initialize, so that
        /// ShouldLogMessage can tell which messages a client that is not logged on may send.
        /// </summary>
        private int logonMessageType;
        private int heartBeatMessageType;
        private int queryBeforeLoginMessageType;
        private RoomRegistry roomRegistry;
        private FileTransferManager fileTransferManager;
        private FileTransferSession fileTransferSession;
        private ForwardingHandler forwardingHandler;
        /// <summary>
        /// Set true only as the last step of Initialize and false in Close. It decides whether the
        /// guarded setters throw and whether SendMessage sends anything.
        /// </summary>
        private bool initialized;
        private string remoteServerIP;
        private int remoteServerPort;
        /// <summary>
        /// Kept private and exposed only through the Add/Remove handler methods. OnConnected and
        /// OnLogonResponse raise them.
        /// </summary>
        private event CbGeneric connected;
        private event CbGeneric loggedOn;
        /// <summary>
        /// Supplies the heartbeat interval (stored as its priority) and the channel's threshold,
        /// buffer size, ready, locked and version values. Its IsActive flag decides whether
        /// forwardingHandler replaces the authenticator, events handler and user service in
        /// Initialize.
        /// </summary>
        private Sessions.SessionState sessionState;
        private string logFilePath;
        private IAgileLogger logger;
        private bool securityLogEnabled;
        private UserSessionManager userSessionManager;
        private IMessageHandler messageHandler;
        private IMessageProcessor messageProcessor;
        private BeaconSender beaconSender;
        /// <summary>
        /// Copied into the user session manager as SurviveSpanInSecs when Initialize runs, so it
        /// only takes effect at that point.
        /// </summary>
        private int timeout;
        private bool autoReconnect;
        private int retryCount;
        private IOnlineUserService userInfo;
        private MediaContext mediaContext;
        private DynamicGroupMessageHandler dynamicGroupHandler;
        private string serverId;
        /// <summary>
        /// Passed to the server processor's IsMaintenanceMode and, when true, makes Initialize
        /// create a relay handler on the port after the channel port.
        /// </summary>
        private bool compressionEnabled;
        private bool keepAliveEnabled;
        private TlsOptions tlsOptions;
        private IInformationHandler informationHandler;

        /// <summary>
        /// 登录。
        /// </summary>
        /// <param name="response">回应</param>
        private void OnLogonResponse(LogonResponse response)
        {
            // Any result other than Succeed returns here, so loggedOn subscribers hear only about
            // successful logons.
            if (response.LogonResult != LogonResult.Succeed)
            {
                return;
            }

            // Checked because raising a C# event with no subscribers would throw a
            // NullReferenceException.
            if (this.loggedOn != null)
            {
                this.loggedOn();
            }
        }

        private void OnConnected()
        {
            if (this.connected != null)
            {
                this.connected();
            }
        }

        public void AddConnectedHandler(CbGeneric handler)
        {
            // Paired with RemoveConnectedHandler; subscribers are called from OnConnected in the
            // order they were added.
            this.connected += handler;
        }

        public void RemoveConnectedHandler(CbGeneric handler)
        {
            this.connected -= handler;
        }

        public void AddLogonResultHandler(CbGeneric handler)
        {
            this.loggedOn += handler;
        }

        public void RemoveLogonResultHandler(CbGeneric handler)
        {
            this.loggedOn -= handler;
        }

        /// <summary>
        /// 是否连接到了服务器。
        /// </summary>
        public bool IsConnected()
        {
            // Reports the state of the outbound server client inside serverConnection, not of the
            // channel hosted for clients.
            return this.serverConnection.GetServerClient().Connected;
        }

        /// <summary>
        /// 获取高级功能访问对象
        /// </summary>
        public AdvancedOptions Advanced
        {
            // Hands out sessionState itself, so changes made through it act on the same values
            // Initialize later reads for the channel.
            get { return this.sessionState; }
        }

        public string GetLogFilePath()
        {
            return this.logFilePath;
        }

        public void SetLogFilePath(string path)
        {
            this.logFilePath = path;
        }

        /// <summary>
        /// 日志存储对象。
        /// </summary>
        public void SetLogger(IAgileLogger agileLogger)
        {
            this.logger = agileLogger;
        }

        /// <summary>
        /// 是否开启了安全日志记录功能。
        /// </summary>
        public bool SecurityLogEnabled
        {
            get { return this.securityLogEnabled; }
            set { this.securityLogEnabled = value; }
        }

        public IUserManager GetServerManager()
        {
            return this.userSessionManager;
        }

        public IOnlineUserRegistry GetMessageQueue()
        {
            return this.userStateProxy;
        }

        public IMessageHandler GetRequestProcessor()
        {
            return this.messageHandler;
        }

        public IMessageProcessor GetMessageSender()
        {
            return this.messageProcessor;
        }

        public IDiscoveryListener GetSessionHandler()
        {
            return this.beaconSender;
        }

        public ConverterBase GetSessionContext()
        {
            return this.roomRegistry;
        }

        public int GetTimeout()
        {
            return this.timeout;
        }

        public void SetTimeout(int value)
        {
            // After Initialize only a different value throws: with timeout 30, setting 30 again
            // passes, while setting 60 throws. The same rule holds for the other guarded setters.
            if (this.initialized && value != this.timeout)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(22836));
            }

            this.timeout = value;
        }

        public bool GetAutoReconnect()
        {
            return this.autoReconnect;
        }

        public void SetAutoReconnect(bool value)
        {
            if (this.initialized && value != this.autoReconnect)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(22972));
            }

            this.autoReconnect = value;
        }

        public int GetRetryCount()
        {
            return this.retryCount;
        }

        public void SetRetryCount(int value)
        {
            if (this.initialized && value != this.retryCount)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(23104));
            }

            this.retryCount = value;
        }

        /// <summary>
        /// The heartbeat interval is kept as sessionState's priority; Initialize turns it into a
        /// channel timeout in milliseconds.
        /// </summary>
        public int GetHeartbeatInterval()
        {
            return this.sessionState.GetPriority();
        }

        /// <summary>
        /// Not guarded by initialized; the channel reads this value only inside Initialize.
        /// </summary>
        public void SetHeartbeatInterval(int value)
        {
            this.sessionState.SetPriority(value);
        }

        public IOnlineUserService GetUserInfo()
        {
            return this.userInfo;
        }

        public void SetUserInfo(IOnlineUserService service)
        {
            if (this.initialized && service != this.userInfo)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(23246));
            }

            this.userInfo = service;
        }

        public IMediaService GetActiveLogon()
        {
            // Without a user service, null is returned even though mediaContext exists.
            if (this.userInfo == null)
            {
                return null;
            }

            return this.mediaContext;
        }

        public IBroadcaster GetMessageHandler()
        {
            return this.dynamicGroupHandler;
        }

        public string GetServerId()
        {
            return this.serverId;
        }

        public void SetServerId(string value)
        {
            if (this.initialized && value != this.serverId)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(23368));
            }

            this.serverId = value;
        }

        public bool GetCompressionEnabled()
        {
            return this.compressionEnabled;
        }

        public void SetCompressionEnabled(bool value)
        {
            if (this.initialized && value != this.compressionEnabled)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(23492));
            }

            this.compressionEnabled = value;
        }

        public bool GetKeepAliveEnabled()
        {
            return this.keepAliveEnabled;
        }

        /// <summary>
        /// Not guarded; only read when Initialize creates the channel.
        /// </summary>
        public void SetKeepAliveEnabled(bool value)
        {
            this.keepAliveEnabled = value;
        }

        public TlsOptions GetCredentials()
        {
            return this.tlsOptions;
        }

        /// <summary>
        /// Read once in Initialize, where null falls back to a default TlsOptions.
        /// </summary>
        public void SetCredentials(TlsOptions options)
        {
            this.tlsOptions = options;
        }

        /// <summary>
        /// These forward to the channel, which exists only once Initialize has created it.
        /// </summary>
        public int GetHostName()
        {
            return this.channel.GetHostName();
        }

        public int GetConnectionCount()
        {
            return this.channel.GetConnectionCount();
        }

        public int Port
        {
            get { return this.channel.Port; }
        }

        public string GetHost()
        {
            return this.channel.GetHost();
        }

        public void SetNetworkSettings(IInformationHandler handler)
        {
            this.informationHandler = handler;
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        public void Initialize(int port, IConnectionHost eventsHandler)
        {
            // Passes a null authenticator, so the three-argument overload falls back to a new
            // UserAuthenticator.
            this.Initialize(port, eventsHandler, null);
        }

        /// <summary>
        /// 初始化，可以指定信息处理器和验证器。
        /// </summary>
        public void Initialize(int port, IConnectionHost eventsHandler, IAuthenticator authenticator)
        {
            // The logger is settled first because almost every component built below receives it.
            // An explicit SetLogger wins; otherwise a file logger is used when a path was set,
            // else an empty logger.
            if (this.logger == null)
            {
                if (this.logFilePath == null)
                {
                    this.logger = new EmptyAgileLogger();
                }
                else
                {
                    FileAgileLogger fileLogger = new FileAgileLogger(this.logFilePath);
                    // Sets the length at which the file logger changes to a new file.
                    fileLogger.MaxLength4ChangeFile = 1048576L;
                    this.logger = fileLogger;
                }
            }

            ContractSerializer serializer = new ContractSerializer();
            EventFilter eventFilter = new EventFilter();
            TlsOptions options = this.tlsOptions ?? new TlsOptions();
            // Creates the channel over TCP using the keep-alive flag plus the certificate,
            // protocols and client-certificate requirement from the TLS options.
            this.channel = ChannelFactory.CreateSslAuthenticator(ConnectionMode.Tcp, this.keepAliveEnabled, options.Certificate(), options.Protocols(), options.RequireClientCertificate());

            // Each message-type room is initialized before all six are handed to the registry as
            // key ranges. RebuildKeys runs only after the registry holds every range.
            BasicMessageTypeRoom basicTypes = new BasicMessageTypeRoom();
            basicTypes.Initialize();
            this.logonMessageType = basicTypes.Logon;
            this.heartBeatMessageType = basicTypes.HeartBeat;
            this.queryBeforeLoginMessageType = basicTypes.QueryBeforeLogin;
            CustomizeMessageTypeRoom customizeTypes = new CustomizeMessageTypeRoom();
            customizeTypes.Initialize();
            FileMessageTypeRoom fileTypes = new FileMessageTypeRoom();
            fileTypes.Initialize();
            P2PSessionMessageTypeRoom p2pTypes = new P2PSessionMessageTypeRoom();
            p2pTypes.Initialize();
            ContactsMessageTypeRoom contactsTypes = new ContactsMessageTypeRoom();
            contactsTypes.Initialize();
            DynamicGroupMessageTypeRoom groupTypes = new DynamicGroupMessageTypeRoom();
            groupTypes.Initialize();
            this.roomRegistry = new RoomRegistry(new KeyAllocation.KeyRange[] { basicTypes, customizeTypes, fileTypes, p2pTypes, contactsTypes, groupTypes }, null);
            this.roomRegistry.RebuildKeys();

            // The session manager runs in cluster mode with a survive span equal to timeout
            // seconds, and is initialized before userStateProxy binds it to the remote server
            // registry.
            this.userSessionManager = new UserSessionManager();
            this.userSessionManager.P2PServer = this.channel;
            this.userSessionManager.SetServerMode(ServerMode.Cluster);
            this.userSessionManager.SurviveSpanInSecs = this.timeout;
            this.userSessionManager.Logger = this.logger;
            this.userSessionManager.Initialize();
            this.userStateProxy.BindSource(this.serverConnection.GetServerRegistry(), this.userSessionManager);

            // This one handler is the shared sender for the processor, relay, P2P, file, contacts
            // and group handlers, and at the end becomes serverConnection's message router.
            ChannelMessageHandler channelHandler = new ChannelMessageHandler();
            channelHandler.SetChannelName(this.nodeId);
            channelHandler.SetUserManager(this.userSessionManager);
            channelHandler.SetEventFilter(eventFilter);
            channelHandler.SetChannel(this.channel);
            channelHandler.SetNameFilter(this.nameFilter);
            channelHandler.SetLogger(this.logger);

            if (authenticator == null)
            {
                authenticator = new UserAuthenticator();
            }

            // The processor sends datagrams back through SendToEndPoint and accepts logons
            // according to autoReconnect. Its authenticator is forwardingHandler whenever
            // sessionState is active, otherwise the one passed in or the default.
            ServerMessageProcessor serverProcessor = new ServerMessageProcessor();
            serverProcessor.UserDisconnected3(new CbGeneric<string, IPEndPoint>(this.SendToEndPoint));
            serverProcessor.MessageTypes(basicTypes);
            serverProcessor.MessageCodec(serializer);
            serverProcessor.UserManager(this.userSessionManager);
            serverProcessor.AllowLogon(this.autoReconnect);
            serverProcessor.Channel(channelHandler);
            serverProcessor.Authenticator(this.sessionState.GetIsActive() ? this.forwardingHandler : authenticator);
            serverProcessor.OnlineUserRegistry(this.userStateProxy);
            serverProcessor.IsMaintenanceMode(this.compressionEnabled);
            serverProcessor.Initialize();
            this.messageHandler = serverProcessor;

            if (eventsHandler == null)
            {
                eventsHandler = new EmptyMeetingEvents();
            }

            // The relay handles custom messages and raises OnMessageReceived. sessionState is
            // initialized only after the relay, because it takes the relay's pending callback, and
            // it also takes the call tracker when active.
            MessageRelay2 relay = new MessageRelay2();
            relay.Serializer(serializer);
            relay.Logger(this.logger);
            relay.InformationHandler(this.sessionState.GetIsActive() ? this.forwardingHandler : eventsHandler);
            relay.SetCustomizeMessageTypes(customizeTypes);
            relay.MessageSender(channelHandler);
            relay.SetUserManager(this.userSessionManager);
            relay.SetRetryCount(this.retryCount);
            relay.UserRegistry(this.userStateProxy);
            relay.MessageReceived += new CbGeneric<string, int, byte[], string>(this.OnMessageReceived);
            relay.Initialize(this.sessionState.GetPeer(), this.sessionState.GetSequenceNumber());
            this.sessionState.Initialize(this.channel, this.sessionState.GetIsActive() ? this.forwardingHandler.CallTracker() : null, relay.PendingCallback());
            this.messageProcessor = relay;

            P2PMessageHandler p2pHandler = new P2PMessageHandler();
            p2pHandler.SetMessageTypes(p2pTypes);
            p2pHandler.SetMessageCodec(serializer);
            p2pHandler.SetMessageSender(channelHandler);
            p2pHandler.SetAddressRegistry(this.userSessionManager);
            p2pHandler.SetUserDirectory(this.userStateProxy);
            p2pHandler.SetLogger(this.logger);

            // Both file components share the logger and the common sender and serializer. Resumed
            // items get a TTL of 300, and the session uses a chunk policy of 2048.
            this.fileTransferManager = new FileTransferManager();
            this.fileTransferManager.SetLogger(this.logger);
            this.fileTransferSession = new FileTransferSession();
            this.fileTransferSession.SetLogger(this.logger);
            this.fileTransferManager.TTL4ResumedFileItem = 300;
            this.fileTransferSession.SetConnection(channelHandler);
            this.fileTransferSession.SetConfiguration(serializer);
            this.fileTransferSession.SetRetryCount(1048576);
            this.fileTransferSession.SetChunkPolicy(new ChunkSizePolicy(2048));
            this.fileTransferSession.Initialize(ResourceStringDecoder.DecodeResourceString(23612), fileTypes.FilePackageData);

            // The beacon sender is built on the given port and tied to the file session, manager
            // and types, so it can act as the file event notifier for busyHandler below.
            this.beaconSender = new BeaconSender(port);
            this.beaconSender.SetLogger(this.logger);
            this.beaconSender.SetFileTransferSession(this.fileTransferSession);
            this.beaconSender.SetFileMessageTypes(fileTypes);
            this.beaconSender.SetFileTransferManager(this.fileTransferManager);
            this.beaconSender.SetSerializer(serializer);
            this.beaconSender.Handler(channelHandler);
            this.beaconSender.SetName(ResourceStringDecoder.DecodeResourceString(23612));

            BusyChannelHandler busyHandler = new BusyChannelHandler();
            busyHandler.SetMessageTypes(fileTypes);
            busyHandler.SetSender(channelHandler);
            busyHandler.SetContractSerializer(serializer);
            busyHandler.SetSessionManager(this.fileTransferSession);
            busyHandler.SetFileTransceiver(this.fileTransferManager);
            busyHandler.SetFileEventNotifier(this.beaconSender);

            // When any user disconnects, OnSomeOneDisconnected cancels that user's file transfers.
            this.userSessionManager.SomeOneDisconnected += new CbGeneric<UserData, ConnectionContext>(this.OnSomeOneDisconnected);

            // mediaContext and dynamicGroupHandler are configured here but not created; they get
            // the shared serializer, sender, session manager and userStateProxy.
            this.mediaContext.SetContactsMessageTypes(contactsTypes);
            this.mediaContext.SetSerializer(serializer);
            this.mediaContext.SetSender(channelHandler);
            this.mediaContext.SetUserManager(this.userSessionManager);
            this.mediaContext.SetUserService(this.sessionState.GetIsActive() ? this.forwardingHandler : this.userInfo);
            this.mediaContext.SetUserRegistry(this.userStateProxy);
            this.mediaContext.Setup();

            this.dynamicGroupHandler.SetMessageTypes(groupTypes);
            this.dynamicGroupHandler.SetSerializer(serializer);
            this.dynamicGroupHandler.SetChannelSender(channelHandler);
            this.dynamicGroupHandler.SetUserStatusNotifier(this.userSessionManager);
            this.dynamicGroupHandler.SetConnectionHub(this.userStateProxy);
            this.dynamicGroupHandler.SetMemberRegistry(this.serverConnection.GetServerRegistry());
            this.dynamicGroupHandler.SubscribeConnectionEvents();

            // All six handlers sit behind a cached rule resolver wrapped in a versioned handler.
            // The dispatcher applies the same event filter given to channelHandler.
            IMessageHandler[] handlers = new IMessageHandler[] { serverProcessor, relay, busyHandler, p2pHandler, this.mediaContext, this.dynamicGroupHandler };
            MessageDispatcher dispatcher = new MessageDispatcher(new VersionedMessageHandler(new CachedRuleResolver(handlers), true), eventFilter);
            dispatcher.SetLogger(this.logger);
            // The processor's user limit is taken from the version date that the dispatcher's
            // message processor reports.
            serverProcessor.SetUserLimit(dispatcher.GetMessageProcessor().GetVersionDate());
            // Compares the current time with a date parsed from a resource string. If the text
            // cannot be parsed, DateTime.Parse throws here and Initialize stops before initialized
            // is set.
            bool expired = DateTime.Now > DateTime.Parse(ResourceStringDecoder.DecodeResourceString(23620));

            // The channel is configured completely before its Initialize call at the end of this
            // block.
            this.channel.SetNodeId(this.nodeId);
            this.channel.SetEnabled(true);
            this.channel.SetOwner(this);
            this.channel.SetLogger(this.logger);
            this.channel.SetServerId(this.serverId);
            this.channel.SetPort(port);
            this.channel.SetMaxMessageLength(GlobalUtil.MaxLengthOfMessage);
            this.channel.SetSerializer(serializer);
            this.channel.SetMessageListener(dispatcher);
            this.channel.SetNameFilter(this.nameFilter);
            // When the date has passed, the dispatcher set just above is replaced by an
            // EmptyServerListener.
            if (expired)
            {
                this.channel.SetMessageListener(new EmptyServerListener());
            }

            this.channel.SetThreshold(this.sessionState.GetThreshold());
            // A priority of 0 or less gives -1. Otherwise seconds become milliseconds: a priority
            // of 30 gives 30000.
            this.channel.SetHeartbeatTimeout(this.sessionState.GetPriority() <= 0 ? -1 : this.sessionState.GetPriority() * 1000);
            this.channel.SetBufferSize(this.sessionState.GetBufferSize());
            this.channel.SetIsReady(this.sessionState.GetIsReady());
            this.channel.SetIsLocked(this.sessionState.GetIsLocked());
            this.channel.SetVersion(this.sessionState.GetVersion());
            this.channel.Initialize();

            // Only created when security logging was enabled before Initialize; it is built on the
            // session manager.
            if (this.securityLogEnabled)
            {
                this.userActivityLogger = new UserActivityLogger(this.userSessionManager);
            }

            // The relay client listens on the next port up: channel port 8000 gives relay port
            // 8001.
            if (this.compressionEnabled)
            {
                this.relayHandler = this.CreateRelayHandler(port + 1);
            }

            this.forwardingHandler.SetHandlers(eventsHandler, authenticator, this.userInfo);

            // Describes this node to the remote server by its node id, its IP and the channel
            // port. The IP comes from the channel's local IP or, when that is null, from waiting
            // for an IPv4 address.
            ServerConfiguration config = new ServerConfiguration();
            config.ServerID = this.nodeId;
            config.IP = this.channel.GetLocalIP() ?? IdentifierProvider.WaitForIPv4Address();
            config.Port = port;
            this.serverConnection.SetLogger(this.logger);
            this.serverConnection.SetMessageRouter(channelHandler);
            this.serverConnection.SetServerConfig(config);
            this.serverConnection.SetReconnectIntervalSeconds(-1);
            this.serverConnection.SetUserManager(this.userSessionManager);
            this.serverConnection.SetInformationHandler(this.informationHandler);
            this.serverConnection.SetQueryProvider(this);
            this.serverConnection.SetTextSink(this.nameFilter);
            // Connecting happens after everything else is wired. The forwarder is set on
            // channelHandler only afterwards, and initialized is set last, so a throw anywhere
            // above leaves the object uninitialized.
            this.serverConnection.ConnectAndLogOn(this.remoteServerIP, this.remoteServerPort, this);
            channelHandler.SetForwarder(this.serverConnection);
            this.initialized = true;
        }

        /// <summary>
        /// Given to the server processor as a callback that sends a string to an endpoint as a
        /// datagram over the channel.
        /// </summary>
        private void SendToEndPoint(string dataStr, IPEndPoint remoteEP)
        {
            this.channel.SendDatagram(remoteEP, dataStr);
        }

        /// <summary>
        /// Cancels both the manager's transfers and the session's tasks whose peer is the user who
        /// went offline.
        /// </summary>
        private void OnSomeOneDisconnected(UserData user, ConnectionContext context)
        {
            if (this.fileTransferManager != null)
            {
                this.fileTransferManager.CancelTransfersDestOffline(user.UserID);
                this.fileTransferSession.CancelTasksForPeerOffline(user.UserID);
            }
        }

        /// <summary>
        /// Builds and initializes a RelayClient on the given port; Initialize calls it only when
        /// compressionEnabled is true.
        /// </summary>
        private IRelayHandler CreateRelayHandler(int port)
        {
            RelayClient client = new RelayClient();
            client.Initialize(port);
            return client;
        }

        /// <summary>
        /// 关闭，重置状态。如果需要使用，则需要再次调用Initialize方法。
        /// </summary>
        public void Close()
        {
            // Each built part is null-checked because Close can run before Initialize has created
            // them.
            if (this.channel != null)
            {
                this.channel.Dispose();
            }

            if (this.relayHandler != null)
            {
                this.relayHandler.Dispose();
            }

            if (this.beaconSender != null)
            {
                this.beaconSender.Dispose();
            }

            if (this.fileTransferManager != null)
            {
                this.fileTransferManager.Dispose();
            }

            if (this.userSessionManager != null)
            {
                this.userSessionManager.Dispose();
            }

            this.serverConnection.Shutdown();
            // Cleared so the guarded setters accept new values and Initialize can be called again.
            this.initialized = false;
        }

        /// <summary>
        /// Any channel message type other than NotLoggedOn is allowed. A client that is not logged
        /// on may send only logon, heartbeat, query-before-login or type 100 messages. Anything
        /// else is logged with its endpoint, type, user id and client type, and false is returned.
        /// </summary>
        public bool ShouldLogMessage(IPEndPoint remoteEP, ChannelMessageType channelMessageType, Message message)
        {
            if (channelMessageType != ChannelMessageType.NotLoggedOn)
            {
                return true;
            }

            bool allowed = message.Header.MessageType == this.logonMessageType
                || message.Header.MessageType == this.heartBeatMessageType
                || message.Header.MessageType == this.queryBeforeLoginMessageType
                || message.Header.MessageType == 100;
            if (!allowed)
            {
                string text = string.Format(ResourceStringDecoder.DecodeResourceString(23662), remoteEP, message.Header.MessageType, message.Header.UserID, (int)message.Header.GetClientType());
                this.logger.LogWithTime(text);
            }

            return allowed;
        }

        /// <summary>
        /// Without subscribers the message is dropped. When sessionState is not active, subscribers
        /// are called directly.
        /// </summary>
        private void OnMessageReceived(string sourceUserID, int informationType, byte[] info, string tag)
        {
            if (this.MessageReceived == null)
            {
                return;
            }

            if (!this.sessionState.GetIsActive())
            {
                this.MessageReceived(sourceUserID, informationType, info, tag);
                return;
            }

            // Begin opens a tracked call of kind Receive, and the finally block always ends it.
            // failed is true only when a subscriber threw, and the exception is rethrown so the
            // relay still sees it.
            int callId = this.forwardingHandler.CallTracker().Begin(informationType, CallKind.Receive);
            bool failed = false;
            try
            {
                try
                {
                    this.MessageReceived(sourceUserID, informationType, info, tag);
                }
                catch
                {
                    failed = true;
                    throw;
                }
            }
            finally
            {
                this.forwardingHandler.CallTracker().End(callId, failed);
            }
        }

        /// <summary>
        /// Uses a default package size of 1200.
        /// </summary>
        public void SendMessage(string targetUserID, int informationType, byte[] info, string tag)
        {
            this.SendMessage(targetUserID, informationType, info, tag, 1200);
        }

        public void SendMessage(string targetUserID, int informationType, byte[] info, string tag, int packageSize)
        {
            // Before Initialize, or after Close, messages are dropped without error.
            if (!this.initialized)
            {
                return;
            }

            ((MessageRelay2)this.messageProcessor).Send(targetUserID, informationType, info, tag, packageSize);
        }

        /// <summary>
        /// Sends the text through the outbound server connection, not the hosted channel.
        /// </summary>
        public void SendText(string text)
        {
            this.serverConnection.SendTextMessage(text);
        }

        /// <summary>
        /// Returns the name filter's reserved names as the user list.
        /// </summary>
        public List<string> GetUserList()
        {
            return this.nameFilter.GetReservedNames();
        }

        /// <summary>
        /// Sends the information to the target through serverConnection.
        /// </summary>
        public void SendData(string targetID, int informationType, byte[] info)
        {
            this.serverConnection.SendInformation(targetID, informationType, info);
        }

        /// <summary>
        /// Resolves the name by requesting text for the user id from the remote server through
        /// serverConnection.
        /// </summary>
        public string ResolveUserName(string userID)
        {
            return this.serverConnection.RequestText(userID);
        }

        /// <summary>
        /// Group membership comes from the dynamic group handler.
        /// </summary>
        public List<string> GetGroupMembers(string groupID)
        {
            return this.dynamicGroupHandler.GetGroupMembers(groupID);
        }

        /// <summary>
        /// Both casts rely on Initialize having assigned messageProcessor and messageHandler. The
        /// relay gets the relay service, and the processor gets mediaRelay as its online status
        /// provider.
        /// </summary>
        public void DispatchMessage(RelayServiceBase relayService, IMediaRelay mediaRelay)
        {
            ((MessageRelay2)this.messageProcessor).SetRelayService(relayService);
            ((ServerMessageProcessor)this.messageHandler).OnlineStatusProvider(mediaRelay);
        }
    }
}
