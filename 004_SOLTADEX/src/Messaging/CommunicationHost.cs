/*
 * Runs the server side of the messaging engine. Initialize builds a TCP channel (TLS on or off by
 * useSsl) and six message-type rooms. It then builds a user session manager and the handlers for
 * logon, custom messages, P2P, file transfer, contacts and dynamic groups, and joins them into one
 * dispatcher attached to the channel. Settings are set before Initialize; several setters throw
 * once started if the value would change. After start, SendMessage goes through the relay built in
 * Initialize, and inbound custom messages come out through MessageReceived. Close disposes the
 * owned components and clears started, so guarded settings can change again.
 */
namespace Messaging
{
    using SOLTADEX;
    using SOLTADEX.Communication.Basic.Server.UserManagement;
    using SOLTADEX.Communication.Plus.Application.Basic;
    using SOLTADEX.Communication.Plus.Application.Contacts;
    using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
    using SOLTADEX.Communication.Plus.Application.DynamicGroup;
    using SOLTADEX.Communication.Plus.Application.FileTransfering;
    using SOLTADEX.Communication.Plus.Application.P2PSession;
    using System;
    using System.Net;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The host passes itself to the channel with SetMessageSink in Initialize, so the channel
    /// calls back into this object.
    /// </summary>
    internal class CommunicationHost : ISink, IServerEngine, ChannelBase
    {
        /// <summary>
        /// Stays null until Initialize creates it. IsTransportConnected checks for null, but the
        /// other channel accessors below use it directly, so call them only after Initialize.
        /// </summary>
        private Channels2.IChannel channel;
        private IRelayHandler relayHandler;
        private UserActivity.UserActivityLogger activityLogger;
        private RoomKeyManagement.RoomRegistry roomRegistry;
        private FileReceiving.FileTransferManager fileTransferManager;
        private FileSending.FileTransferSession fileTransferSession;
        private ForwardingProxy.ForwardingHandler forwardingHandler;
        /// <summary>
        /// Set true as the last step of Initialize and false in Close. It guards the setters that
        /// throw on change and lets SendMessage drop calls while the host is not running.
        /// </summary>
        private bool started;
        /// <summary>
        /// The message-type codes for logon, heartbeat and query-before-logon are copied from the
        /// basic room in Initialize. ShouldHandleMessage compares each incoming header against
        /// them.
        /// </summary>
        private int logonMessageType;
        private int heartBeatMessageType;
        private int queryBeforeLogonMessageType;
        private ServerSessionContext sessionContext;
        private Sessions.SessionState sessionState;
        private string logPath;
        private ESBasic.Loggers.IAgileLogger logger;
        private bool securityLogEnabled;
        private UserSessions.UserSessionManager userSessionManager;
        private OnlineUsers.OnlineUserTracker onlineUserTracker;
        private IMessageHandler roomHandler;
        private IMessageProcessor messageRouter;
        private Discovery.BeaconSender beaconSender;
        /// <summary>
        /// Initialize passes this value to the user session manager's SurviveSpanInSecs, not to the
        /// channel.
        /// </summary>
        private int bufferSize;
        /// <summary>
        /// Initialize passes this value to the server message processor's AllowLogon.
        /// </summary>
        private bool autoReconnect;
        private int timeoutSeconds;
        /// <summary>
        /// Online user service. It goes to the media context unless sessionState is active, and
        /// while it is null GetPendingRequest returns null.
        /// </summary>
        private ServiceContracts.IOnlineUserService activeSession;
        private MediaContext mediaContext;
        private DynamicGroupService.DynamicGroupMessageHandler dynamicGroupHandler;
        private string remoteHost;
        /// <summary>
        /// Initialize passes this value to IsMaintenanceMode, and when it is true it also opens a
        /// relay client on port + 1.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Initialize passes this value to the server message processor's IsSecureMode.
        /// </summary>
        private bool keepAliveEnabled;
        /// <summary>
        /// TLS options that are read only inside Initialize. When the field is null, a default
        /// TlsOptions is used instead.
        /// </summary>
        private Tls.TlsOptions protocolSettings;
        private bool useSsl;

        /// <summary>
        /// Raised by OnMessageReceived when the relay reports a message. The four arguments are
        /// passed on unchanged.
        /// </summary>
        public event ESBasic.CbGeneric<string, int, byte[], string> MessageReceived;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsTransportConnected()
        {
            // Returns false before Initialize has created the channel. Otherwise the channel is
            // cast to ServerBase and asked whether it is listening.
            return (this.channel == null) ? false : ((ServerBase) this.channel).IsListening();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ServerSessionContext GetSessionContext()
        {
            return this.sessionContext;
        }

        public IAdvancedOptions Advanced
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Exposes sessionState directly, so values changed through it before Initialize
                // decide the channel, relay and file-transfer settings.
                return this.sessionState;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLogPath()
        {
            return this.logPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogPath(string a)
        {
            // Used only when no logger has been set by the time Initialize runs. In that case
            // Initialize creates a file logger at this path.
            this.logPath = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetAdvancedTimeout()
        {
            // The value is stored as the session state priority. Initialize turns it into the
            // channel receive timeout in milliseconds: 30 becomes 30000, and 0 or less becomes -1.
            return this.sessionState.GetPriority();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAdvancedTimeout(int a)
        {
            // No started guard, so a change after Initialize does not reach the channel's receive
            // timeout, which was already set.
            this.sessionState.SetPriority(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogger(ESBasic.Loggers.IAgileLogger a)
        {
            // A logger set here is used in preference to logPath and to the empty logger.
            this.logger = a;
        }

        /// <summary>
        /// 对安全日志是否开启, 取得或者设置一个值.
        /// </summary>
        public bool SecurityLogEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // When true at Initialize time, a UserActivityLogger is created over the user
                // session manager.
                return this.securityLogEnabled;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.securityLogEnabled = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IUserManager GetUserManager()
        {
            // Null until Initialize has created the user session manager.
            return this.userSessionManager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServerClients.IOnlineUserRegistry GetServerInfo()
        {
            return this.onlineUserTracker;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IMessageHandler GetRoomHandler()
        {
            return this.roomHandler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IMessageProcessor GetMessageRouter()
        {
            return this.messageRouter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDiscoveryListener GetPacketCodec()
        {
            // Returns the beacon sender, which Initialize builds with the listening port and links
            // to the file-transfer components.
            return this.beaconSender;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConverterBase GetRoomGroup()
        {
            // Returns the registry of the six message-type rooms built in Initialize.
            return this.roomRegistry;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetBufferSize()
        {
            return this.bufferSize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBufferSize(int a)
        {
            bool flag = this.started;
            // Same-value writes are allowed after start. If started and bufferSize is 60, passing
            // 60 passes through, while 61 throws with a message decoded from the resource table.
            if (flag && (a != this.bufferSize))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(22836));
            }
            this.bufferSize = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetAutoReconnect()
        {
            return this.autoReconnect;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAutoReconnect(bool a)
        {
            bool flag = this.started;
            // Uses the same started guard as SetBufferSize, because AllowLogon has already
            // received this value.
            if (flag && (a != this.autoReconnect))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(22972));
            }
            this.autoReconnect = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetTimeoutSeconds()
        {
            return this.timeoutSeconds;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTimeoutSeconds(int a)
        {
            bool flag = this.started;
            // The relay received this value in Initialize, so a change after start is refused.
            if (flag && (a != this.timeoutSeconds))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(23104));
            }
            this.timeoutSeconds = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServiceContracts.IOnlineUserService GetActiveSession()
        {
            return this.activeSession;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActiveSession(ServiceContracts.IOnlineUserService a)
        {
            bool flag = this.started;
            // The comparison is by reference, so after start only the same service instance is
            // accepted.
            if (flag && (a != this.activeSession))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(23246));
            }
            this.activeSession = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IMediaContext GetPendingRequest()
        {
            // The media context is exposed only when an online user service has been set.
            // Otherwise the result is null.
            return ((this.activeSession == null) ? null : this.mediaContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Broadcasting.IBroadcaster GetEventDispatcher()
        {
            return this.dynamicGroupHandler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetRemoteHost()
        {
            return this.remoteHost;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRemoteHost(string a)
        {
            bool flag = this.started;
            if (flag && (a != this.remoteHost))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(23368));
            }
            this.remoteHost = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsConnected()
        {
            return this.isConnected;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsConnected(bool a)
        {
            bool flag = this.started;
            if (flag && (a != this.isConnected))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(23492));
            }
            this.isConnected = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetKeepAliveEnabled()
        {
            return this.keepAliveEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetKeepAliveEnabled(bool a)
        {
            bool flag = this.started;
            // Compares through the getter, which returns the same field.
            if (flag && (a != this.GetKeepAliveEnabled()))
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(24854));
            }
            this.keepAliveEnabled = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Tls.TlsOptions GetProtocolSettings()
        {
            return this.protocolSettings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetProtocolSettings(Tls.TlsOptions a)
        {
            // No started guard. The options are read only in Initialize, so a change afterwards
            // does not affect a channel that already exists.
            this.protocolSettings = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetUseSsl()
        {
            return this.useSsl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUseSsl(bool a)
        {
            // No started guard. The flag is read only when Initialize creates the channel.
            this.useSsl = a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetConnectionState()
        {
            // Delegates to the channel, so Initialize must have run first.
            return this.channel.GetConnectionState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetConnectionCount()
        {
            return this.channel.GetConnectionCount();
        }

        public int Port
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.channel.get_Port();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetServerHost()
        {
            return this.channel.GetServerHost();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(int a, IConnectionHost b)
        {
            // Passes a null authenticator, so Initialize falls back to a new UserAuthenticator.
            this.Initialize(a, b, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(int a, IConnectionHost b, IAuthenticator c)
        {
            // Logger choice order: an explicitly set logger first, then a file logger at logPath,
            // then an EmptyAgileLogger when neither is set.
            if (this.logger == null)
            {
                if (this.logPath == null)
                {
                    this.logger = new ESBasic.Loggers.EmptyAgileLogger();
                }
                else
                {
                    ESBasic.Loggers.FileAgileLogger fileAgileLogger = new ESBasic.Loggers.FileAgileLogger(this.logPath);
                    // The file logger changes files once its length reaches 0x100000 (1,048,576).
                    fileAgileLogger.MaxLength4ChangeFile = 0x100000L;
                    this.logger = fileAgileLogger;
                }
            }
            // One filter instance is shared by the channel handler, as its session router, and by
            // the dispatcher, so both see the same routing state.
            EventFiltering.EventFilter filter = new EventFiltering.EventFilter();
            Tls.TlsOptions e = this.protocolSettings;
            if (e == null)
            {
                e = new Tls.TlsOptions();
            }
            // The certificate, protocols and client-certificate requirement all come from the
            // options chosen above, and useSsl decides whether TLS is applied.
            this.channel = App.Channels.ChannelFactory.CreateSslAuthenticator(ConnectionMode.Tcp, this.useSsl, e.Certificate(), e.Protocols(), e.RequireClientCertificate());
            BasicMessageTypeRoom room = new BasicMessageTypeRoom();
            room.Initialize();
            // These codes are cached so that ShouldHandleMessage can work without keeping the
            // room.
            this.logonMessageType = room.Logon;
            this.heartBeatMessageType = room.HeartBeat;
            this.queryBeforeLogonMessageType = room.QueryBeforeLogin;
            // Each room is initialized before it is collected into the registry below.
            CustomizeMessageTypeRoom room2 = new CustomizeMessageTypeRoom();
            room2.Initialize();
            FileMessageTypeRoom room3 = new FileMessageTypeRoom();
            room3.Initialize();
            P2PSessionMessageTypeRoom room4 = new P2PSessionMessageTypeRoom();
            room4.Initialize();
            ContactsMessageTypeRoom room5 = new ContactsMessageTypeRoom();
            room5.Initialize();
            DynamicGroupMessageTypeRoom room6 = new DynamicGroupMessageTypeRoom();
            room6.Initialize();
            // The registry receives the six rooms in a fixed order with a null second argument.
            // RebuildKeys runs right after construction, before anything reads keys.
            this.roomRegistry = new RoomKeyManagement.RoomRegistry(new KeyAllocation.KeyRange[] { room, room2, room3, room4, room5, room6 }, null);
            this.roomRegistry.RebuildKeys();
            this.userSessionManager = new UserSessions.UserSessionManager();
            // All user-manager properties are set before its Initialize call.
            this.userSessionManager.SetServerMode(ServerMode.Server);
            this.userSessionManager.SurviveSpanInSecs = this.bufferSize;
            this.userSessionManager.Logger = this.logger;
            this.userSessionManager.P2PServer = this.channel;
            this.userSessionManager.Initialize();
            // The tracker gets the user manager before any handler that uses the tracker is built.
            this.onlineUserTracker.SetUserManager(this.userSessionManager);
            // This one handler is the shared sender for every sub-handler built below.
            Messaging5.ChannelHandlerBase handler = new Messaging5.ChannelHandlerBase();
            handler.SetAddressResolver(this.userSessionManager);
            handler.SetSessionRouter(filter);
            handler.SetChannel(this.channel);
            handler.SetLogger(this.logger);
            if (c == null)
            {
                c = new App.Security.UserAuthenticator();
            }
            Messaging.Server.ServerMessageProcessor priv = new Messaging.Server.ServerMessageProcessor();
            // When the processor reports a disconnect, OnUserDisconnected closes that endpoint's
            // channel connection.
            priv.UserDisconnected3(new ESBasic.CbGeneric<string, IPEndPoint>(this.OnUserDisconnected));
            priv.MessageTypes(room);
            priv.MessageCodec(this.sessionContext);
            priv.UserManager(this.userSessionManager);
            priv.AllowLogon(this.autoReconnect);
            priv.Channel(handler);
            // While sessionState is active, forwardingHandler replaces the authenticator. The same
            // swap happens for the relay information handler, the media online user service and
            // the call tracker.
            priv.Authenticator(this.sessionState.GetIsActive() ? this.forwardingHandler : c);
            priv.OnlineUserRegistry(this.onlineUserTracker);
            priv.IsMaintenanceMode(this.isConnected);
            priv.IsSecureMode(this.keepAliveEnabled);
            // Runs only after all setters, so the processor starts with the full configuration.
            priv.Initialize();
            this.roomHandler = priv;
            if (b == null)
            {
                // When no connection host is given, an EmptyMeetingEvents stands in for it.
                b = new EmptyMeetingEvents();
            }
            Communication.Relay.MessageRelay2 relay = new Communication.Relay.MessageRelay2();
            relay.Serializer(this.sessionContext);
            relay.Logger(this.logger);
            relay.InformationHandler(this.sessionState.GetIsActive() ? this.forwardingHandler : b);
            relay.SetCustomizeMessageTypes(room2);
            relay.MessageSender(handler);
            relay.SetUserManager(this.userSessionManager);
            relay.SetTimeoutSeconds(this.timeoutSeconds);
            // The throttle level is 10 while sessionState is paused and 0 otherwise.
            relay.SetThrottleLevel(this.sessionState.GetIsPaused() ? 10 : 0);
            relay.UserRegistry(this.onlineUserTracker);
            relay.MessageReceived += new ESBasic.CbGeneric<string, int, byte[], string>(this.OnMessageReceived);
            relay.Initialize(this.sessionState.GetPeer(), this.sessionState.GetSequenceNumber());
            // Runs after relay.Initialize and takes the relay's pending callback, plus the call
            // tracker only when sessionState is active.
            this.sessionState.Initialize(this.channel, this.sessionState.GetIsActive() ? this.forwardingHandler.CallTracker() : null, relay.PendingCallback());
            this.messageRouter = relay;
            App.P2PMessaging.P2PMessageHandler p2p = new App.P2PMessaging.P2PMessageHandler();
            p2p.SetMessageTypes(room4);
            p2p.SetMessageCodec(this.sessionContext);
            p2p.SetMessageSender(handler);
            p2p.SetAddressRegistry(this.userSessionManager);
            p2p.SetUserDirectory(this.onlineUserTracker);
            p2p.SetLogger(this.logger);
            this.fileTransferManager = new FileReceiving.FileTransferManager();
            this.fileTransferManager.SetLogger(this.logger);
            this.fileTransferSession = new FileSending.FileTransferSession();
            this.fileTransferSession.SetLogger(this.logger);
            this.fileTransferManager.TTL4ResumedFileItem = this.sessionState.GetTimeout();
            this.fileTransferSession.SetConnection(handler);
            this.fileTransferSession.SetConfiguration(this.sessionContext);
            // 0x100000 is 1,048,576 retries.
            this.fileTransferSession.SetRetryCount(0x100000);
            // Files are split into fixed chunks of 0x800 (2048).
            this.fileTransferSession.SetChunkPolicy(new FixedChunkPolicy(0x800));
            this.fileTransferSession.SetResumeEnabled(this.sessionState.GetIsEnabled());
            // The same decoded tag is given to the beacon sender below, which keeps both sides of
            // the file transfer under one tag.
            this.fileTransferSession.Initialize(Resources.ResourceStringDecoder.DecodeResourceString(23612), room3.FilePackageData);
            // The beacon sender is created with the listening port passed to Initialize.
            this.beaconSender = new Discovery.BeaconSender(a);
            this.beaconSender.SetRetryCount(this.sessionState.GetRetryCount());
            this.beaconSender.SetLogger(this.logger);
            this.beaconSender.SetFileTransferSession(this.fileTransferSession);
            this.beaconSender.SetMessageTypes(room3);
            this.beaconSender.SetFileTransferManager(this.fileTransferManager);
            this.beaconSender.SetContractHelper(this.sessionContext);
            this.beaconSender.Handler(handler);
            this.beaconSender.SetTag(Resources.ResourceStringDecoder.DecodeResourceString(23612));
            // Links the sender, the receive and send sides of file transfer, and the beacon sender
            // as file event notifier.
            Net.Handling.BusyChannelHandler plus = new Net.Handling.BusyChannelHandler();
            plus.SetMessageTypes(room3);
            plus.SetSender(handler);
            plus.SetContractSerializer(this.sessionContext);
            plus.SetSessionManager(this.fileTransferSession);
            plus.SetFileTransceiver(this.fileTransferManager);
            plus.SetFileEventNotifier(this.beaconSender);
            // A user going offline cancels that user's pending file transfers in
            // OnSomeOneDisconnected.
            this.userSessionManager.SomeOneDisconnected += new ESBasic.CbGeneric<UserData, ConnectionContext>(this.OnSomeOneDisconnected);
            this.mediaContext.SetContactsMessageTypes(room5);
            this.mediaContext.SetContractHelper(this.sessionContext);
            this.mediaContext.SetChannelHandler(handler);
            this.mediaContext.SetUserManager(this.userSessionManager);
            this.mediaContext.SetOnlineUserService(this.sessionState.GetIsActive() ? this.forwardingHandler : this.activeSession);
            this.mediaContext.SetOnlineUserRegistry(this.onlineUserTracker);
            this.mediaContext.Initialize();
            this.dynamicGroupHandler.SetMessageTypes(room6);
            this.dynamicGroupHandler.SetContractHelper(this.sessionContext);
            this.dynamicGroupHandler.SetChannelSender(handler);
            this.dynamicGroupHandler.SetUserStatusNotifier(this.userSessionManager);
            this.dynamicGroupHandler.SetConnectionHub(this.onlineUserTracker);
            // No member registry is set for dynamic groups.
            this.dynamicGroupHandler.SetMemberRegistry(null);
            this.dynamicGroupHandler.SubscribeConnectionEvents();
            // The six handlers are given to a CachedRuleResolver in this order. A versioned
            // handler wraps the resolver, and the dispatcher uses it together with the shared
            // filter.
            Processing.IServerHandler[] functions = new Processing.IServerHandler[] { priv, relay, plus, p2p, this.mediaContext, this.dynamicGroupHandler };
            MessageDispatch.MessageDispatcher dispatcher = new MessageDispatch.MessageDispatcher(new MessageProtocol.VersionedMessageHandler(new CachedRuleResolver(functions), true), filter);
            dispatcher.SetLogger(this.logger);
            // The processor's user limit comes from the version date reported by the dispatcher's
            // message processor.
            priv.SetUserLimit(dispatcher.GetMessageProcessor().GetVersionDate());
            // Compares local time with a date decoded from the resource table. Once that date has
            // passed, the dispatcher set below is replaced by an ExpiredMessageHandler.
            bool expired = DateTime.Now > DateTime.Parse(Resources.ResourceStringDecoder.DecodeResourceString(23620));
            this.channel.SetMessageSink(this);
            this.channel.SetLogger(this.logger);
            this.channel.SetRemoteHost(this.remoteHost);
            this.channel.SetPort(a);
            this.channel.SetMaxMessageLength(GlobalUtil.MaxLengthOfMessage);
            this.channel.SetContext(this.sessionContext);
            this.channel.SetMessageHandler(dispatcher);
            if (expired)
            {
                this.channel.SetMessageHandler(new ExpiredMessageHandler());
            }
            this.channel.SetThreshold(this.sessionState.GetThreshold());
            this.channel.SetInterval(this.sessionState.GetInterval());
            // Priority is in seconds. A value of 5 gives 5000 ms, and 0 or less gives -1.
            this.channel.SetReceiveTimeout((this.sessionState.GetPriority() <= 0) ? -1 : (this.sessionState.GetPriority() * 0x3e8));
            this.channel.SetBufferSize(this.sessionState.GetBufferSize());
            this.channel.SetIsReady(this.sessionState.GetIsReady());
            this.channel.SetIsLocked(this.sessionState.GetIsLocked());
            this.channel.SetVersion(this.sessionState.GetVersion());
            // The channel is initialized only after every setter, including the message sink and
            // handler.
            this.channel.Initialize();
            if (this.securityLogEnabled)
            {
                this.activityLogger = new UserActivity.UserActivityLogger(this.userSessionManager);
            }
            if (this.isConnected)
            {
                // The relay client listens one port above the main one; with a = 4530 it uses
                // 4531.
                this.relayHandler = this.CreateRelayHandler(a + 1);
            }
            // The forwarding handler receives the connection host, authenticator and online
            // service after their defaults have been filled in.
            this.forwardingHandler.SetHandlers(b, c, this.activeSession);
            // Set last, so a failure partway through leaves started false and the guarded settings
            // can still change.
            this.started = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessageReceived(string a, int b, byte[] c, string d)
        {
            // Does nothing when no subscriber is attached.
            if (this.MessageReceived == null)
            {
                return;
            }
            if (this.sessionState.GetIsActive())
            {
                // While sessionState is active, each delivery is tracked as an inbound call keyed
                // by the message type.
                int num = this.forwardingHandler.CallTracker().BeginCall(b, CallKind.Inbound);
                bool b2 = false;
                try
                {
                    this.MessageReceived?.Invoke(a, b, c, d);
                }
                catch
                {
                    // The call is marked failed and the exception is rethrown unchanged, so
                    // subscribers' errors still reach the relay.
                    b2 = true;
                    throw;
                }
                finally
                {
                    // EndCall always runs, with the failure flag telling whether a subscriber
                    // threw.
                    this.forwardingHandler.CallTracker().EndCall(num, b2);
                }
            }
            else
            {
                this.MessageReceived?.Invoke(a, b, c, d);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUserDisconnected(string a, IPEndPoint b)
        {
            // Closes the channel connection for that endpoint and user ID.
            this.channel.CloseConnection(b, a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSomeOneDisconnected(UserData a, ConnectionContext b)
        {
            // Acts only once the file components exist. Transfers are cancelled on both the
            // receiving and the sending side for the user that went offline.
            if (this.fileTransferManager != null)
            {
                this.fileTransferManager.CancelTransfersDestOffline(a.UserID);
                this.fileTransferSession.CancelTasksForPeerOffline(a.UserID);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IRelayHandler CreateRelayHandler(int a)
        {
            Relay.RelayClient relay = new Relay.RelayClient();
            // The client is initialized on the given port, which Initialize passes as its own port
            // + 1.
            relay.Initialize(a);
            return relay;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Each component is disposed only if it was created, so Close before Initialize just
            // clears started.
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
            this.started = false;
        }

        /// <summary>
        /// 判断消息是否需要处理.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ShouldHandleMessage(IPEndPoint a, SessionState.ChannelMessageType b, SOLTADEX.Communication.Basic.Message c)
        {
            // Channel messages of any non-default kind always pass.
            if (b != SessionState.ChannelMessageType.Default)
            {
                return true;
            }
            // Default-kind messages pass only for logon, heartbeat, query-before-logon or type
            // 100. Anything else is logged with the endpoint, type, user ID and operate flag, then
            // rejected.
            bool handled = (((c.Header.MessageType == this.logonMessageType) || (c.Header.MessageType == this.heartBeatMessageType)) || (c.Header.MessageType == this.queryBeforeLogonMessageType)) || (c.Header.MessageType == 100);
            if (!handled)
            {
                string message = string.Format(Resources.ResourceStringDecoder.DecodeResourceString(23662), new object[] { a, c.Header.MessageType, c.Header.UserID, (int) c.Header.GetOperateFlag() });
                this.logger.LogWithTime(message);
            }
            return handled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMessage(string strToUserID, int mainType, byte[] data, string binaryValue)
        {
            // Uses a default compression threshold of 0x4b0 (1200). Data shorter than that is sent
            // uncompressed.
            this.SendMessage(strToUserID, mainType, data, binaryValue, 0x4b0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMessage(string strToUserID, int mainType, byte[] data, string binaryValue, int notCompressIfLessThan)
        {
            // Calls made before Initialize or after Close are dropped without an error.
            if (this.started)
            {
                ((Communication.Relay.MessageRelay2) this.messageRouter).SendMessage(strToUserID, mainType, data, binaryValue, notCompressIfLessThan);
            }
        }

        /// <summary>
        /// Casts the relay and the processor built in Initialize to their concrete types, so call
        /// it only after Initialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DispatchToHandlers(RelayServiceBase a, IMediaRelay b)
        {
            ((Communication.Relay.MessageRelay2) this.messageRouter).SetRelayService(a);
            ((Messaging.Server.ServerMessageProcessor) this.roomHandler).OnlineStatusProvider(b);
        }
    }
}
