using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using App.Discovery;
using App.ServerConnection;
using App.Stubs;
using Auth;
using Authentication;
using BroadcastGroups;
using Calls;
using ChannelContracts;
using ChannelModel;
using ChannelSecurity;
using Channels;
using Chat;
using Chunks;
using ConnectionManagement;
using Connections;
using Content;
using DiscoveryServices;
using Disconnects;
using DynamicGroupServer;
using ErrorTexts;
using EventFilters;
using Filters;
using Handlers;
using Hosting;
using HostNetworking;
using InformationHandling;
using KeyAllocation;
using Keys;
using Listening;
using Localization;
using Media;
using MessageDispatch;
using MessageEngine;
using MessageHandling;
using Messaging;
using Network.Users;
using Notifications;
using PeerToPeer;
using PortListening;
using Presence;
using ProcessorCaching;
using Relay;
using RemoteSessions;
using RoomQueries;
using Rooms;
using PropertySerialization;
using Servers;
using Session.Gateway;
using Sessions;
using Tls;
using Transport;
using UserAuditing;
using UserDirectory;
using UserRegistry;
using UserSessions;
using ybZkRWHtQKaxOSjGL7C;

namespace Messaging.Client
{
    internal class CommunicationClient : IRemoteSession, ChatHost, IMessagingConnection, MessageFilter, IRoomQuery
    {
        public event CbGeneric<string, int, byte[], string> MessageReceived;

        private ServerSession serverSession;

        private IClientNotifier clientNotifier;

        private IConnectionServer connectionServer;

        private IPortListener portListener;

        private UserManagerFacade userManagerFacade;

        private UserAuditLogger auditLogger;

        private string serverId;

        /// <summary>
        /// 登陆协议类型
        /// </summary>
        private int msgType_Logon;

        /// <summary>
        /// 心跳消息类型
        /// </summary>
        private int msgType_HeartBeat;

        /// <summary>
        /// 检查未登录前的请求消息类型
        /// </summary>
        private int msgType_QueryBeforeLogin;

        private KeyAllocator keyAllocator;

        private FileTransferCore.FileTransferManager transferCore;

        private FileTransfer.FileTransferManager fileTransferManager;

        private RelayHandler relayHandler;

        private bool started;

        private string serverIp;

        private int serverPort;

        private CbGeneric sessionListeners;

        private CbGeneric timeoutListeners;

        private ChannelEntry channelEntry;

        private string logFilePath;

        /// <summary>
        /// 日志管理器
        /// </summary>
        private IAgileLogger logger;

        private bool securityLogEnabled;
        /// <summary>
        /// 是否启用安全日志
        /// </summary>
        public bool SecurityLogEnabled
        {
            get { return securityLogEnabled; }
            set { securityLogEnabled = value; }
        }

        private UserSessionManager userSessionManager;

        private ISessionService sessionService;

        private IServerChannel serverChannel;

        private DiscoveryBroadcaster discoveryBroadcaster;

        private int connectTimeout;

        private bool isSecure;

        private int maxRetryCount;

        private IUserRegistry currentRoom;

        private MediaEngineHandle mediaEngine;

        private DynamicGroupService dynamicGroupService;

        private string logonPassword;

        private bool isLoggedOn;

        private bool useProxy;

        private SecureChannelOptions proxyOptions;

        private IInformationHandler informationHandler;

        /// <summary>
        /// A failed logon is ignored here; timeout listeners fire only on a successful logon.
        /// </summary>
        private void OnLogonResponse(LogonResponse response)
        {
            if (response.LogonResult != LogonResult.Succeed)
            {
                return;
            }
            if (timeoutListeners != null)
            {
                timeoutListeners();
            }
        }

        private void OnSessionChanged()
        {
            if (sessionListeners != null)
            {
                sessionListeners();
            }
        }

        /// <summary>
        /// Lock-free add: the combined delegate is published only if no other thread swapped the
        /// field in between, otherwise the loop retries against the newer value so no concurrent
        /// registration is lost.
        /// </summary>
        public void AddSessionListener(CbGeneric listener)
        {
            CbGeneric current = sessionListeners;
            CbGeneric expected;
            do
            {
                expected = current;
                CbGeneric combined = (CbGeneric)Delegate.Combine(expected, listener);
                current = Interlocked.CompareExchange(ref sessionListeners, combined, expected);
            } while (!object.ReferenceEquals(current, expected));
        }

        /// <summary>
        /// Same compare-and-swap retry as the add path; removing a listener that was never added
        /// leaves the field unchanged and the loop ends after one pass.
        /// </summary>
        public void RemoveSessionListener(CbGeneric listener)
        {
            CbGeneric current = sessionListeners;
            CbGeneric expected;
            do
            {
                expected = current;
                CbGeneric remaining = (CbGeneric)Delegate.Remove(expected, listener);
                current = Interlocked.CompareExchange(ref sessionListeners, remaining, expected);
            } while (!object.ReferenceEquals(current, expected));
        }

        /// <summary>
        /// Lock-free add for timeout listeners, using the same compare-and-swap retry as the
        /// session listener list.
        /// </summary>
        public void AddTimeoutListener(CbGeneric listener)
        {
            CbGeneric current = timeoutListeners;
            CbGeneric expected;
            do
            {
                expected = current;
                CbGeneric combined = (CbGeneric)Delegate.Combine(expected, listener);
                current = Interlocked.CompareExchange(ref timeoutListeners, combined, expected);
            } while (!object.ReferenceEquals(current, expected));
        }

        /// <summary>
        /// Lock-free removal for timeout listeners; a listener that was never added leaves the
        /// field as it was.
        /// </summary>
        public void RemoveTimeoutListener(CbGeneric listener)
        {
            CbGeneric current = timeoutListeners;
            CbGeneric expected;
            do
            {
                expected = current;
                CbGeneric remaining = (CbGeneric)Delegate.Remove(expected, listener);
                current = Interlocked.CompareExchange(ref timeoutListeners, remaining, expected);
            } while (!object.ReferenceEquals(current, expected));
        }

        public bool IsSessionActive()
        {
            return serverSession.GetCommunicationClient().Connected;
        }

        public IChannel Advanced
        {
            get { return channelEntry; }
        }

        public string GetUserName()
        {
            return logFilePath;
        }

        public void SetUserName(string value)
        {
            logFilePath = value;
        }

        public void SetLogger(IAgileLogger value)
        {
            logger = value;
        }

        public IUserManager GetTransferContext()
        {
            return userSessionManager;
        }

        public IConnectionManager GetResponseSender()
        {
            return userManagerFacade;
        }

        public ISessionService GetRoomHandler()
        {
            return sessionService;
        }

        public IServerChannel GetServerChannel()
        {
            return serverChannel;
        }

        public IDiscoveryService GetFileQueue()
        {
            return discoveryBroadcaster;
        }

        public IErrorTextProvider GetRoomCollection()
        {
            return keyAllocator;
        }

        public int GetConnectTimeout()
        {
            return connectTimeout;
        }

        /// <summary>
        /// Settings read during Initialize are frozen once started is true. Writing the same value
        /// again is allowed, but changing it afterwards throws.
        /// </summary>
        public void SetConnectTimeout(int value)
        {
            if (started && (value != connectTimeout))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(22836));
            }
            connectTimeout = value;
        }

        public bool GetIsSecure()
        {
            return isSecure;
        }

        public void SetIsSecure(bool value)
        {
            if (started && (value != isSecure))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(22972));
            }
            isSecure = value;
        }

        public int GetMaxRetryCount()
        {
            return maxRetryCount;
        }

        public void SetMaxRetryCount(int value)
        {
            if (started && (value != maxRetryCount))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23104));
            }
            maxRetryCount = value;
        }

        public int GetTimeout()
        {
            return channelEntry.GetTimeout();
        }

        public void SetTimeout(int value)
        {
            channelEntry.SetTimeout(value);
        }

        public IUserRegistry GetCurrentRoom()
        {
            return currentRoom;
        }

        public void SetCurrentRoom(IUserRegistry value)
        {
            if (started && (value != currentRoom))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23246));
            }
            currentRoom = value;
        }

        /// <summary>
        /// An active room is reported only when a current room is set; otherwise the result is
        /// null.
        /// </summary>
        public IActiveRoom GetActiveRoom()
        {
            return currentRoom == null
                ? null
                : mediaEngine;
        }

        public IBroadcastHub GetRoomRegistry()
        {
            return dynamicGroupService;
        }

        public string GetLogonPassword()
        {
            return logonPassword;
        }

        public void SetLogonPassword(string value)
        {
            if (started && (value != logonPassword))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23368));
            }
            logonPassword = value;
        }

        public bool GetIsLoggedOn()
        {
            return isLoggedOn;
        }

        public void SetIsLoggedOn(bool value)
        {
            if (started && (value != isLoggedOn))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23492));
            }
            isLoggedOn = value;
        }

        public bool GetUseProxy()
        {
            return useProxy;
        }

        public void SetUseProxy(bool value)
        {
            useProxy = value;
        }

        public SecureChannelOptions GetProxyOptions()
        {
            return proxyOptions;
        }

        public void SetProxyOptions(SecureChannelOptions value)
        {
            proxyOptions = value;
        }

        public int GetLocalPort()
        {
            return connectionServer.GetLocalPort();
        }

        public int GetRemotePort()
        {
            return connectionServer.GetRemotePort();
        }

        public int Port
        {
            get { return connectionServer.Port; }
        }

        public string GetServerIp()
        {
            return connectionServer.GetServerIp();
        }

        public void SetInformationHandler(IInformationHandler value)
        {
            informationHandler = value;
        }

        public void Initialize(int port, IConnectionHost connectionHost)
        {
            Initialize(port, connectionHost, null);
        }

        /// <summary>
        /// Builds the whole client in dependency order. Message type ranges come first, then the
        /// session manager, the handlers, the connection server and the server session. started is
        /// set only at the very end, so if any step throws, the setters stay writable.
        /// </summary>
        public void Initialize(int port, IConnectionHost connectionHost, IAuthenticator authenticator)
        {
            // A caller-supplied logger wins. Otherwise a file logger is used when a path is set,
            // and an empty logger when it is not.
            if (logger == null)
            {
                if (logFilePath == null)
                {
                    logger = new EmptyAgileLogger();
                }
                else
                {
                    FileAgileLogger fileLogger = new FileAgileLogger(logFilePath);
                    // Log files roll over at 1048576 bytes, which is 1 MiB.
                    fileLogger.MaxLength4ChangeFile = 1048576L;
                    logger = fileLogger;
                }
            }

            MessageSerializer serializer = new MessageSerializer();
            EventFilter eventFilter = new EventFilter();
            // With no proxy options set, default options provide the certificate, SSL protocols
            // and revocation check for the secure stream.
            SecureChannelOptions options = proxyOptions ?? new SecureChannelOptions();
            if (connectionServer != null)
            {
                connectionServer.Dispose();
                connectionServer = null;
            }
            if (portListener != null)
            {
                portListener.Dispose();
                portListener = null;
            }
            connectionServer = TlsStreamFactory.CreateSecureStream(ConnectionMode.Default, useProxy, options.GetCertificate(), options.GetSslProtocols(), options.GetCheckRevocation());

            /****************基础消息******************/
            BasicMessageTypeRoom messageTypeRoom_Basic = new BasicMessageTypeRoom();
            messageTypeRoom_Basic.Initialize();
            msgType_Logon = messageTypeRoom_Basic.Logon;
            msgType_HeartBeat = messageTypeRoom_Basic.HeartBeat;
            msgType_QueryBeforeLogin = messageTypeRoom_Basic.QueryBeforeLogin;

            /****************扩展消息（客户化服务）******************/
            CustomizeMessageTypeRoom messageTypeRoom_Customize = new CustomizeMessageTypeRoom();
            messageTypeRoom_Customize.Initialize();

            /*****************文件消息*******************/
            FileMessageTypeRoom messageTypeRoom_File = new FileMessageTypeRoom();
            messageTypeRoom_File.Initialize();

            /*****************P2P会话消息*******************/
            P2PSessionMessageTypeRoom messageTypeRoom_P2p = new P2PSessionMessageTypeRoom();
            messageTypeRoom_P2p.Initialize();

            /*****************联系人消息*******************/
            ContactsMessageTypeRoom messageTypeRoom_Contacts = new ContactsMessageTypeRoom();
            messageTypeRoom_Contacts.Initialize();

            /*****************动态群服务消息*******************/
            DynamicGroupMessageTypeRoom messageTypeRoom_DynamicGroup = new DynamicGroupMessageTypeRoom();
            messageTypeRoom_DynamicGroup.Initialize();

            // All six message-type ranges go to one allocator, and ValidateRanges checks them
            // together. Adding a new message family means adding its range to this array.
            keyAllocator = new KeyAllocator(new KeyRange[] { messageTypeRoom_Basic, messageTypeRoom_Customize, messageTypeRoom_File, messageTypeRoom_P2p, messageTypeRoom_Contacts, messageTypeRoom_DynamicGroup }, (MessageCycleActor)null);
            keyAllocator.ValidateRanges();

            userSessionManager = new UserSessionManager();
            userSessionManager.SetConnectionServer(connectionServer);
            userSessionManager.SetRunMode(SessionModes.ConnectionStatus.Enabled);
            // connectTimeout doubles as the session survive span in seconds.
            userSessionManager.SetSurviveSpanInSecs(connectTimeout);
            userSessionManager.SetLogger(logger);
            userSessionManager.Initialize();
            // Relies on serverSession and userManagerFacade already existing. Neither is created
            // in this method.
            userManagerFacade.SetManagers(serverSession.GetUserManager(), userSessionManager);

            ChannelMessageHandler channelHandler = new ChannelMessageHandler();
            channelHandler.SetUserId(serverId);
            channelHandler.SetSessionManager(userSessionManager);
            channelHandler.SetEventFilter(eventFilter);
            channelHandler.SetConnectionServer(connectionServer);
            channelHandler.SetClientNotifier(clientNotifier);
            channelHandler.SetLogger(logger);

            if (authenticator == null)
            {
                authenticator = new UserAuthenticator();
            }

            UserSessionHandler sessionHandler = new UserSessionHandler();
            sessionHandler.UserEndPointReported += new CbGeneric<string, IPEndPoint>(OnUserEndPointReported);
            sessionHandler.MessageTypes = messageTypeRoom_Basic;
            sessionHandler.Serializer = serializer;
            sessionHandler.UserManager = userSessionManager;
            sessionHandler.IsAuthorized = isSecure;
            sessionHandler.MessageChannel = channelHandler;
            // When the channel entry is running, the relay handler takes the place of the
            // authenticator, the request handler and the user registry. The same switch is
            // repeated below for each of these.
            sessionHandler.Authenticator = channelEntry.GetIsRunning() ? relayHandler : authenticator;
            sessionHandler.OnlineChecker = userManagerFacade;
            sessionHandler.IsReadOnly = isLoggedOn;
            sessionHandler.Initialize();
            sessionService = sessionHandler;

            if (connectionHost == null)
            {
                connectionHost = new DefaultConnectionHost();
            }

            MessageDispatcher messageDispatcher = new MessageDispatcher();
            messageDispatcher.SetSerializer(serializer);
            messageDispatcher.SetLogger(logger);
            messageDispatcher.SetRequestHandler(channelEntry.GetIsRunning() ? relayHandler : connectionHost);
            messageDispatcher.SetMessageTypes(messageTypeRoom_Customize);
            messageDispatcher.SetSender(channelHandler);
            messageDispatcher.SetUserConnections(userSessionManager);
            messageDispatcher.SetNodeId(maxRetryCount);
            messageDispatcher.SetUserOnlineChecker(userManagerFacade);
            messageDispatcher.MessageReceived += new CbGeneric<string, int, byte[], string>(OnMessageReceived);
            // The dispatcher is initialized before channelEntry, because channelEntry.Initialize
            // needs the dispatcher's polling worker.
            messageDispatcher.Initialize(channelEntry.GetState(), channelEntry.GetIndex());
            channelEntry.Initialize(connectionServer, channelEntry.GetIsRunning() ? relayHandler.Registry() : null, messageDispatcher.GetPollingWorker());
            serverChannel = messageDispatcher;

            P2PMessageHandler p2pHandler = new P2PMessageHandler();
            p2pHandler.SetMessageTypes(messageTypeRoom_P2p);
            p2pHandler.SetSerializer(serializer);
            p2pHandler.SetSender(channelHandler);
            p2pHandler.SetUserManager(userSessionManager);
            p2pHandler.SetOnlineChecker(userManagerFacade);
            p2pHandler.SetLogger(logger);

            transferCore = new FileTransferCore.FileTransferManager();
            transferCore.SetLogger(logger);
            fileTransferManager = new FileTransfer.FileTransferManager();
            fileTransferManager.SetLogger(logger);
            // Resumed file items are kept for 300 seconds.
            transferCore.TTL4ResumedFileItem = 300;
            fileTransferManager.SetSender(channelHandler);
            fileTransferManager.SetOptions(serializer);
            fileTransferManager.SetTransferPriority(1048576);
            // Chunks are 2048 bytes; the transfer priority value is 1048576.
            fileTransferManager.SetPathResolver(new ChunkFactory(2048));
            fileTransferManager.Initialize(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom_File.FilePackageData);

            discoveryBroadcaster = new DiscoveryBroadcaster(port);
            discoveryBroadcaster.SetLogger(logger);
            discoveryBroadcaster.SetFileTransferManager(fileTransferManager);
            discoveryBroadcaster.SetMessageTypes(messageTypeRoom_File);
            discoveryBroadcaster.SetTransferCore(transferCore);
            discoveryBroadcaster.SetSerializer(serializer);
            discoveryBroadcaster.SetMessageChannel(channelHandler);
            discoveryBroadcaster.SetDirectory(ResourceCipher.ReadEmbeddedString(23612));

            MessageRouter messageRouter = new MessageRouter();
            messageRouter.SetMessageTypes(messageTypeRoom_File);
            messageRouter.Channel = channelHandler;
            messageRouter.SetMessageParser(serializer);
            messageRouter.SetTransferManager(fileTransferManager);
            messageRouter.SetTransferCore(transferCore);
            messageRouter.SetRequestDispatcher(discoveryBroadcaster);
            // Subscribed so that a user's pending file transfers are cancelled when that user
            // disconnects.
            userSessionManager.SomeOneDisconnected += new CbGeneric<UserData, DisconnectReason>(OnSomeOneDisconnected);

            mediaEngine.SetMessageTypes(messageTypeRoom_Contacts);
            mediaEngine.SetSerializer(serializer);
            mediaEngine.SetSender(channelHandler);
            mediaEngine.SetUserManager(userSessionManager);
            mediaEngine.SetUserRegistry(channelEntry.GetIsRunning() ? relayHandler : currentRoom);
            mediaEngine.SetOnlineChecker(userManagerFacade);
            mediaEngine.Initialize();

            dynamicGroupService.SetMessageTypes(messageTypeRoom_DynamicGroup);
            dynamicGroupService.SetSerializer(serializer);
            dynamicGroupService.SetSender(channelHandler);
            dynamicGroupService.SetUserManager(userSessionManager);
            dynamicGroupService.SetOnlineChecker(userManagerFacade);
            dynamicGroupService.SetServerUserManager(serverSession.GetUserManager());
            dynamicGroupService.Initialize();

            // Handler order sets the dispatch chain order, so the session handler sees each
            // message before the others.
            IMessageHandler[] handlers = new IMessageHandler[] { sessionHandler, messageDispatcher, messageRouter, p2pHandler, mediaEngine, dynamicGroupService };
            ChainedDispatcher chainedDispatcher = new ChainedDispatcher(new HandlerChain(new CachedProcessorResolver(handlers), true), eventFilter);
            chainedDispatcher.SetLogger(logger);
            sessionHandler.SetBuildDate(chainedDispatcher.GetNextHandler().GetBuildDate());
            bool expired = DateTime.Now > DateTime.Parse(ResourceCipher.ReadEmbeddedString(23620));

            connectionServer.SetServerId(serverId);
            connectionServer.SetClientMode(true);
            connectionServer.SetHost(this);
            connectionServer.SetLogger(logger);
            connectionServer.SetPassword(logonPassword);
            connectionServer.SetPort(port);
            connectionServer.SetMaxMessageLength(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
            connectionServer.SetSerializer(serializer);
            connectionServer.SetDispatcher(chainedDispatcher);
            connectionServer.SetClientNotifier(clientNotifier);
            if (expired)
            {
                connectionServer.SetDispatcher(new StubHost());
            }
            connectionServer.SetMode(channelEntry.GetMode());
            // A timeout of zero or less becomes -1, which means no timeout. A positive value is in
            // seconds, so 30 becomes 30000 ms.
            connectionServer.SetTimeoutMilliseconds(channelEntry.GetTimeout() <= 0 ? -1 : channelEntry.GetTimeout() * 1000);
            connectionServer.SetOffset(channelEntry.GetOffset());
            connectionServer.SetIsConnected(channelEntry.GetIsConnected());
            connectionServer.SetIsReady(channelEntry.GetIsReady());
            connectionServer.SetPriority(channelEntry.GetPriority());
            // The connection server is initialized only after every setter has run, because its
            // configuration has to be complete first.
            connectionServer.Initialize();

            if (securityLogEnabled)
            {
                auditLogger = new UserAuditLogger(userSessionManager);
            }

            if (isLoggedOn)
            {
                // The extra port listener always binds to port + 1, for example 8001 when port is
                // 8000.
                portListener = CreatePortListener(port + 1);
            }

            // The relay handler is initialized after the connection server is ready and before the
            // client connects to the server.
            relayHandler.Initialize(connectionHost, authenticator, currentRoom);

            ServerConfiguration serverConfiguration = new ServerConfiguration();
            serverConfiguration.ServerID = serverId;
            // The configured IP falls back to the first local IPv4 address when the connection
            // server reports no bind IP.
            serverConfiguration.IP = connectionServer.GetBindIp() ?? NetworkUtil.GetFirstIPv4Address();
            serverConfiguration.Port = port;
            serverSession.SetLogger(logger);
            serverSession.SetMessageSender(channelHandler);
            serverSession.SetServerConfiguration(serverConfiguration);
            // A reconnect interval of -1 is passed to the server session.
            serverSession.SetReconnectIntervalSeconds(-1);
            serverSession.SetUserDirectory(userSessionManager);
            serverSession.SetInformationHandler(informationHandler);
            serverSession.SetListResolver(this);
            serverSession.SetClientNotifier(clientNotifier);
            serverSession.ConnectToServer(serverIp, serverPort, this);
            // The router is attached to the channel handler only after ConnectToServer has been
            // called.
            channelHandler.SetRouter(serverSession);

            started = true;
        }

        private void OnUserEndPointReported(string remoteServerID, IPEndPoint remoteIP)
        {
            connectionServer.RequestRemoteAddress(remoteIP, remoteServerID);
        }

        /// <summary>
        /// Cancels and disrupts every file transfer aimed at the dropped user. The null check
        /// covers disconnects that arrive before the transfer managers are created.
        /// </summary>
        private void OnSomeOneDisconnected(UserData userData, DisconnectReason discardReason)
        {
            if (transferCore != null)
            {
                transferCore.CancelDestOffline(userData.UserID);
                fileTransferManager.DisruptDestOffline(userData.UserID);
            }
        }

        private IPortListener CreatePortListener(int port)
        {
            PortListener listener = new PortListener();
            listener.Initialize(port);
            return listener;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            if (connectionServer != null)
            {
                connectionServer.Dispose();
            }
            if (portListener != null)
            {
                portListener.Dispose();
            }
            if (discoveryBroadcaster != null)
            {
                discoveryBroadcaster.Dispose();
            }
            if (transferCore != null)
            {
                transferCore.Dispose();
            }
            if (userSessionManager != null)
            {
                userSessionManager.Dispose();
            }
            // Called without a null check, so serverSession must have been assigned.
            serverSession.Shutdown();
            started = false;
        }

        /// <summary>
        /// Screens messages from connections with no recorded status. Any other message kind passes
        /// through without a type check.
        /// </summary>
        public bool ValidateMessage(IPEndPoint remoteIP, ConnectionStatus.MessageKind messageKind, Message basicRequest)
        {
            if (messageKind != ConnectionStatus.MessageKind.None)
            {
                return true;
            }

            // Before logon only logon, heartbeat, the pre-logon query and type 100 are accepted;
            // everything else is rejected and logged with the sender address, type, user ID and
            // session code.
            bool isAllowed = basicRequest.Header.MessageType == msgType_Logon
                || basicRequest.Header.MessageType == msgType_HeartBeat
                || basicRequest.Header.MessageType == msgType_QueryBeforeLogin
                || basicRequest.Header.MessageType == 100;

            if (!isAllowed)
            {
                string log = string.Format(ResourceCipher.ReadEmbeddedString(23662), remoteIP,
                    basicRequest.Header.MessageType, basicRequest.Header.UserID, (int)basicRequest.Header.GetSessionCode());
                logger.LogWithTime(log);
            }

            return isAllowed;
        }

        /// <summary>
        /// Forwards dispatcher messages to subscribers. If nobody is subscribed, the message is
        /// dropped before any call bookkeeping starts.
        /// </summary>
        private void OnMessageReceived(string text, int sourceId, byte[] data, string tag)
        {
            if (MessageReceived == null)
            {
                return;
            }

            if (!channelEntry.GetIsRunning())
            {
                MessageReceived(text, sourceId, data, tag);
                return;
            }

            // While the channel entry is running, each delivery is wrapped as a registry call.
            // EndCall runs in the finally block, so every BeginCall is paired even when a handler
            // throws. The exception is flagged as failed and then rethrown to the caller.
            int callId = relayHandler.Registry().BeginCall(sourceId, CallKind.Message);
            bool failed = false;
            try
            {
                MessageReceived(text, sourceId, data, tag);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                relayHandler.Registry().EndCall(callId, failed);
            }
        }

        /// <summary>
        /// Uses a default block size of 1200.
        /// </summary>
        public void SendMessage(string userId, int messageType, byte[] data, string tag)
        {
            this.SendMessage(userId, messageType, data, tag, 1200);
        }

        /// <summary>
        /// Sends are silently dropped before Initialize has completed.
        /// </summary>
        public void SendMessage(string userId, int messageType, byte[] data, string tag, int blockSize)
        {
            if (started)
            {
                ((MessageDispatcher)serverChannel).SendBlobByRapidEngine(userId, messageType, data, tag, blockSize);
            }
        }

        public void JoinSession(string notice)
        {
            this.serverSession.PublishNotice(notice);
        }

        public List<string> GetSessionMembers()
        {
            return this.clientNotifier.GetOnlineUsers();
        }

        public void SendSessionData(string targetId, int informationType, byte[] data)
        {
            serverSession.SendInformation(targetId, informationType, data);
        }

        public string GetSessionToken(string text)
        {
            return this.serverSession.ExchangeText(text);
        }

        public List<string> GetRoomMembers(string groupId)
        {
            return this.dynamicGroupService.GetGroupMembers(groupId);
        }

        /// <summary>
        /// Assumes serverChannel and sessionService hold the concrete types created in Initialize,
        /// so it must be called after Initialize.
        /// </summary>
        public void UpdateRoomState(IContentProcessor contentProcessor, IUserOnlineService userOnlineService)
        {
            ((MessageDispatcher)serverChannel).SetContentProcessor(contentProcessor);
            ((UserSessionHandler)sessionService).UserOnlineService = userOnlineService;
        }
    }
}
