using System;
using System.Net;
using System.Threading.Tasks;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using App.DynamicGroups;
using App.Messaging;
using App.P2P;
using ChannelAdapters;
using ConnectionWatch;
using ContactMessaging;
using CycleEngineActors;
using DynamicGroupHandlers;
using EventFilters;
using App.Discovery;
using FileTransferEvents;
using FileTransferHandling;
using MessageDispatch;
using MessageEngine;
using KeyAllocation;
using ProcessorCaching;
using ResponseQueues;
using InformationHandling;
using Messaging;
using P2PMessageHandling;
using P2PSessionClient;
using P2PSessionNetworking;
using PresenceClient;
using ProxyConnector;
using Resources;
using RoomMessaging;
using StatusVerbosity;
using Transports;
using ContactsClients;
using ChannelClients;

namespace Soltadex.Client
{
    /// <summary>
    /// 完整的OMCS客户端.
    /// </summary>
    internal class DefaultChannel : FileTransferService, IOMCSClient
    {
        private EventSafeTrigger m_eventsafetriggerEx = new EventSafeTrigger();
        private ConnectionMonitor _connectionMonitor;
        private bool _p2pEnabled;
        private ClientSocket _basic;
        private CycleEngineActor _heartBeatEngine;
        private ResponseKey _responseKey;
        private MessageCycleActor _MsgDispatcher;
        private FileTransferCore.FileTransferManager _ResumeFileHandler;
        private FileTransfer.FileTransferManager _FileTransfHandler;
        private bool _inited = false;
        private string _password;
        private PacketCodec _contractCodec = new PacketCodec();
        private string _logFilePath;
        private IAgileLogger _agileLogger;
        private bool _securityLogEnabled;
        private ChatServiceClient _LogonStateControl;
        private BlobMessenger _Chatter_Group;
        private DiscoveryBroadcaster _fileController;
        private P2PConnectionManager _p2pManager;
        private ContactsClient _contactsClient;
        private DynamicGroupClient _groupClient;
        private int _protocolVersion;
        private int _heartbeatInterval;
        private Socks5Connector _socks5Connector;
        private string _userID;
        private AgileIPE _proxySP;
        private bool _useP2PServer;
        private bool _autoReconnect;
        private ExtendedStatus _advanced = new ExtendedStatus();
        public event CbGeneric ConnectionInterrupted;
        /// <summary>
        /// 断开之后，开始重建连接事件.
        /// </summary>
        public event CbGeneric ConnectionRebuildStart;
        /// <summary>
        /// 登陆结果事件.
        /// </summary>
        public event CbGeneric<LogonResponse> RelogonCompleted;
        /// <summary>
        /// Message received event.
        /// <para>sender, msgType, msgData, fileName</para>
        /// </summary>
        public event CbGeneric<string, int, byte[], string> MessageReceived;

        internal PacketCodec LogSink()
        {
            return _contractCodec;
        }

        public bool IsOpen()
        {
            return !_inited;
        }

        /// <summary>
        /// 服务器的IP和端口.
        /// </summary>
        /// <returns>Server Address</returns>
        public AgileIPE GetConnectionEndPoint()
        {
            if (_basic == null)
            {
                return null;
            }
            else
            {
                return _basic.GetRemoteEndPoint();
            }
        }
        /// <summary>
        /// 是否已经登陆.
        /// </summary>
        public bool Connected
        {
            // False before any connection exists, without touching _basic.
            get { return _basic != null ? _basic.Connected : false; }
        }

        public string GetSystemToken()
        {
            return _logFilePath;
        }

        public void SetLogDirectory(string logDirectory)
        {
            _logFilePath = logDirectory;
        }

        public void SetLogger(IAgileLogger logger)
        {
            _agileLogger = logger;
        }

        public bool SecurityLogEnabled
        {
            get { return _securityLogEnabled; }
            set { _securityLogEnabled = value; }
        }

        public ChannelStatistics GetLogonManager()
        {
            return _LogonStateControl;
        }

        public MessageChannel GetMessageChannel()
        {
            return _Chatter_Group;
        }

        public IFileTransferService GetUserManager()
        {
            return _fileController.FileReceivingEvents;
        }

        public DiscoveryBroadcaster GetFileController()
        {
            return _fileController;
        }

        /// <summary>
        /// Throws unless the server enabled P2P at logon. It can still return null when the other
        /// P2P conditions in Initialize were not met.
        /// </summary>
        public P2PChannelManager GetP2PSession()
        {
            if (!_p2pEnabled)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(24126));
            }
            return _p2pManager;
        }

        public ChannelClientBase GetContactsManager()
        {
            return _contactsClient;
        }

        public DynamicGroupServiceBase GetGroupManager()
        {
            return _groupClient;
        }

        public int GetProtocolVersion()
        {
            return _protocolVersion;
        }

        /// <summary>
        /// Before initialization any value is accepted. Afterwards only the current value is, so
        /// setting the same value again is allowed.
        /// </summary>
        public void SetProtocolVersion(int value)
        {
            if (_inited && value != _protocolVersion)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(24156));
            }
            _protocolVersion = value;
        }

        public int GetHeartbeatInterval()
        {
            return _heartbeatInterval;
        }

        public void SetHeartbeatInterval(int value)
        {
            if (_inited && value != _heartbeatInterval)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(23104));
            }
            _heartbeatInterval = value;
        }

        public Socks5Connector GetConnectionState()
        {
            return _socks5Connector;
        }

        /// <summary>
        /// Compared by reference: after initialization even an equal but different connector
        /// instance throws.
        /// </summary>
        public void SetConnectionState(Socks5Connector value)
        {
            if (_inited && !object.ReferenceEquals(value, _socks5Connector))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(24286));
            }
            _socks5Connector = value;
        }

        /// <summary>
        /// 本系统第一次开始登陆时，设置的SystemToken.
        /// </summary>
        public string SystemToken
        {
            get;
            set;
        }
        /// <summary>
        /// 当前用户ID.
        /// </summary>
        public string CurrentUserID
        {
            // Throws until Initialize has completed a successful logon, and again after Close.
            get
            {
                if (!_inited)
                {
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(24406));
                }
                return _userID;
            }
        }

        public AgileIPE GetServerAddress()
        {
            return _proxySP;
        }

        /// <summary>
        /// After initialization only a value equal under != to the current address is accepted.
        /// </summary>
        public void SetServerAddress(AgileIPE value)
        {
            if (_inited && value != _proxySP)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(24520));
            }
            _proxySP = value;
        }

        public bool IsConnectionAlive()
        {
            return _basic.IsConnectionAlive();
        }

        public bool GetUseP2PServer()
        {
            return _useP2PServer;
        }

        public void SetUseP2PServer(bool value)
        {
            _useP2PServer = value;
        }

        /// <summary>
        /// 断网时，是否自动重新连接.
        /// </summary>
        public bool AutoReconnect
        {
            get { return _autoReconnect; }
            // Same rule as the other setters: fixed once initialized, except for re-setting the
            // same value.
            set
            {
                if (_inited && value != _autoReconnect)
                {
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(9652));
                }
                _autoReconnect = value;
            }
        }
        /// <summary>
        /// 高级设置项.
        /// </summary>
        public ExtendedStatus Advanced
        {
            get { return _advanced; }
        }

        /// <summary>
        /// 初始化并登陆.
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="password">密码</param>
        /// <param name="svrAddr">登陆服务器IP</param>
        /// <param name="port">服务器端口</param>
        /// <param name="informationHandler">信息处理器</param>
        /// <returns></returns>
        public LogonResponse Initialize(string userID, string password, string svrAddr, int port, IConnectionHost informationHandler)
        {
            // Null or empty IDs are rejected, as are IDs starting with either of two reserved
            // prefixes.
            if (string.IsNullOrEmpty(userID))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(9976));
            }

            if (userID.StartsWith(ResourceStringDecoder.DecodeResourceString(10022)))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(10028));
            }

            if (userID.StartsWith(ResourceStringDecoder.DecodeResourceString(10082)))
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(10088));
            }

            // A logger set with SetLogger always wins. If none is set, a log directory gives a
            // file logger, and no directory gives a logger that discards everything.
            if (_agileLogger == null)
            {
                if (_logFilePath == null)
                {
                    _agileLogger = new EmptyAgileLogger();
                }
                else
                {
                    FileAgileLogger fileLogger = new FileAgileLogger(_logFilePath);
                    fileLogger.MaxLength4ChangeFile = 1048576L;
                    _agileLogger = fileLogger;
                }
            }

            m_eventsafetriggerEx.AgileLogger = _agileLogger;
            _password = password;

            EventFilter eventFilter = new EventFilter();
            _basic = TlsStreamFactory.CreateClientSocket(ConnectionMode.Default);
            // Retry count is 0 only when the paused flag and the P2P-server flag are both set;
            // otherwise it is 10.
            int retryCount = (_advanced.GetIsPaused() && _useP2PServer) ? 0 : 10;
            _responseKey = new ResponseKey(retryCount, _heartbeatInterval);
            _responseKey.SetConnection(_basic);
            P2PMessageSender p2pSender = new P2PMessageSender(_basic, eventFilter, null);
            ChannelProxy channel = new ChannelProxy(_responseKey, p2pSender);

            BasicMessageTypeRoom basicTR = new BasicMessageTypeRoom();
            basicTR.Initialize();

            CustomizeMessageTypeRoom customizeTR = new CustomizeMessageTypeRoom();
            customizeTR.Initialize();

            FileMessageTypeRoom fileTR = new FileMessageTypeRoom();
            fileTR.Initialize();

            P2PSessionMessageTypeRoom p2pSessionTR = new P2PSessionMessageTypeRoom();
            p2pSessionTR.Initialize();

            ContactsMessageTypeRoom contactsTR = new ContactsMessageTypeRoom();
            contactsTR.Initialize();

            DynamicGroupMessageTypeRoom dynamicGroupTR = new DynamicGroupMessageTypeRoom();
            dynamicGroupTR.Initialize();

            _LogonStateControl = new ChatServiceClient();
            _LogonStateControl.SetMessageTypes(basicTR);
            _LogonStateControl.SetChannel(channel);
            _LogonStateControl.SetRequestSender(_contractCodec);
            // The logon client's connected callback closes this whole client in the background.
            _LogonStateControl.AddConnected(new CbGeneric(this.CloseInBackground));
            _LogonStateControl.Initialize(userID);

            // The engine gets 0 in P2P-server mode and the protocol version otherwise.
            _heartBeatEngine = new CycleEngineActor(_LogonStateControl, _useP2PServer ? 0 : _protocolVersion);

            RoomMessageProcessor roomProcessor = new RoomMessageProcessor();
            roomProcessor.SetPushOutHandler(_LogonStateControl);
            roomProcessor.SetMessageTypes(basicTR);
            roomProcessor.SetChannelRouter(_contractCodec);
            roomProcessor.SetLocalEndpoint(_basic);
            roomProcessor.SetBusyChannelSender(channel);

            _Chatter_Group = new BlobMessenger();
            _Chatter_Group.Channel = channel;
            _Chatter_Group.MessageCodec = _contractCodec;
            _Chatter_Group.MessageTypeRoom = customizeTR;
            _Chatter_Group.Initialize(userID);

            MessageHandler messageHandler = new MessageHandler();
            messageHandler.Serializer = _contractCodec;
            messageHandler.InformationHandler = informationHandler;
            messageHandler.Acknowledger = _Chatter_Group;
            messageHandler.MessageTypes = customizeTR;
            messageHandler.Channel = channel;
            // Received messages are forwarded to this class's MessageReceived event.
            messageHandler.MessageReceived += new CbGeneric<string, int, byte[], string>(this.OnMessageReceived);

            P2PSessionClient2 sessionClient = new P2PSessionClient2(channel, _contractCodec, p2pSessionTR);
            sessionClient.SetSessionId(userID);

            P2PMessageProcessor p2pProcessor = new P2PMessageProcessor();
            p2pProcessor.SetMessageTypes(p2pSessionTR);
            p2pProcessor.SetSerializer(_contractCodec);
            p2pProcessor.SetAddressProvider(sessionClient);

            _ResumeFileHandler = new FileTransferCore.FileTransferManager();
            _ResumeFileHandler.SetLogger(_agileLogger);

            _FileTransfHandler = new FileTransfer.FileTransferManager();
            _FileTransfHandler.SetLogger(_agileLogger);
            // The resume TTL comes from the advanced settings and is set before the session
            // component is initialized.
            _ResumeFileHandler.TTL4ResumedFileItem = _advanced.GetTimeout();
            _FileTransfHandler.SetPeerNetwork(channel);
            _FileTransfHandler.SetOptions(_contractCodec);
            _FileTransfHandler.SetTransferPriority(1048576);
            _FileTransfHandler.SetPaused(_advanced.GetIsEnabled());
            _FileTransfHandler.Initialize(userID, fileTR.FilePackageData);

            _fileController = new DiscoveryBroadcaster();
            _fileController.SetPort(_advanced.GetRetryCount());
            _fileController.SetLogger(_agileLogger);
            _fileController.SetFileMessageTypes(fileTR);
            _fileController.SetSerializer(_contractCodec);
            _fileController.Channel(channel);
            _fileController.SetCoreTransferManager(_ResumeFileHandler);
            _fileController.SetTransferManager(_FileTransfHandler);
            _fileController.SetRootPath(userID);

            MessageProcessor fileProcessor = new MessageProcessor();
            fileProcessor.SetMessageTypes(fileTR);
            fileProcessor.SetMessageParser(_contractCodec);
            fileProcessor.SetTransferManager(_FileTransfHandler);
            fileProcessor.SetFileSender(_ResumeFileHandler);
            fileProcessor.SetRequestDispatcher(_fileController);

            _contactsClient = new ContactsClient();
            _contactsClient.SetChannelSession(channel);
            _contactsClient.SetCodec(_contractCodec);
            _contactsClient.SetContactsRoom(contactsTR);
            _contactsClient.SetConnectionEvents(_basic);
            // Contact status changes go to OnContactOffline, which cleans up transfers and P2P
            // channels for that user.
            _contactsClient.AddStatusHandler(new CbGeneric<string>(this.OnContactOffline));
            _contactsClient.Initialize(userID);

            ContactsMessageHandler contactsHandler = new ContactsMessageHandler();
            contactsHandler.SetContactsMessageTypes(contactsTR);
            contactsHandler.SetEventSink(_contactsClient);
            contactsHandler.SetContractExtractor(_contractCodec);

            _groupClient = new DynamicGroupClient();
            _groupClient.SetChannel(channel);
            _groupClient.SetRequestFactory(_contractCodec);
            _groupClient.SetRoomMessageType(dynamicGroupTR);
            _groupClient.SetConnection(_basic);
            _groupClient.Initialize(userID);

            DynamicGroupMessageHandler groupHandler = new DynamicGroupMessageHandler();
            groupHandler.SetMessageTypes(dynamicGroupTR);
            groupHandler.SetDecoder(_contractCodec);
            groupHandler.SetGroupService(_groupClient);

            // Every inbound handler the dispatcher can route to. A handler left out of this array
            // gets no messages.
            IMessageHandler[] handlers = new IMessageHandler[] { roomProcessor, messageHandler, p2pProcessor, fileProcessor, contactsHandler, groupHandler };

            _MsgDispatcher = new MessageCycleActor(handlers, _responseKey);
            // Dispatching is on only when the debug flag is set and P2P-server mode is off.
            _MsgDispatcher.SetEnabled(_advanced.GetIsDebug() && !_useP2PServer);
            _MsgDispatcher.SetChannel(channel);
            _MsgDispatcher.SetLogger(_agileLogger);
            _MsgDispatcher.Start2();

            // Registers all six type rooms with the dispatcher, so each room's message types reach
            // the handlers above.
            KeyAllocator roomRegistry = new KeyAllocator(new KeyRange[] { basicTR, customizeTR, fileTR, p2pSessionTR, contactsTR, dynamicGroupTR }, _MsgDispatcher);
            roomRegistry.ValidateRanges();

            ChainedDispatcher dispatcher = new ChainedDispatcher(new ProcessorPipeline(new CachedProcessorResolver(new IMessageHandler[] { _MsgDispatcher }), false), eventFilter);
            dispatcher.SetLogger(_agileLogger);

            _basic.SetLogger(_agileLogger);
            _basic.SetConnectionState(_socks5Connector);
            _basic.SetLocalEndPoint(new AgileIPE(svrAddr, port));
            _basic.SetCompressor(_contractCodec);
            _basic.SetDispatcher(dispatcher);
            _basic.SetRetryCount(GlobalUtil.MaxLengthOfMessage);
            // Auto-reconnect stays off while the first logon runs; the caller's AutoReconnect
            // choice is applied at the very end, only after logon succeeded and _inited is true. A
            // rebuild during setup would otherwise fire OnConnectionRebuilt and log on a second
            // time.
            _basic.AutoReconnect = false;
            // A priority of zero or less passes -1; otherwise priority is scaled by 1000. For
            // example, 64 gives 64000.
            _basic.SetReceiveBufferSize(_advanced.GetPriority() <= 0 ? -1 : _advanced.GetPriority() * 1000);
            _basic.SetConnectTimeout(_advanced.GetThreshold());
            _basic.SetInterval(_advanced.GetInterval());
            _basic.SetMaxMessageSize(_advanced.GetVersion());
            _basic.ConnectionInterrupted += new CbGeneric(this.OnConnectionInterrupted);
            _basic.AddConnectionRebuilt(new CbGeneric(this.OnConnectionRebuilt));
            _basic.ConnectionRebuildStart += new CbGeneric(this.OnConnectionRebuildStart);
            _basic.Initialize();

            LogonFullResponse response = _LogonStateControl.Logon(this.SystemToken, _password);
            // On a rejected logon the connection is dropped and the response is returned as is.
            // _inited and _userID stay unset, so the setters stay open and CurrentUserID keeps
            // throwing.
            if (response.LogonResult != LogonResult.Succeed)
            {
                _basic.Disconnect();
                return response;
            }

            // The session is activated only after a successful logon; the same call is repeated
            // after every successful re-logon.
            _basic.ActivateSession();
            // Both P2P availability and the dispatcher's paused state come from the logon
            // response, not from local settings.
            _p2pEnabled = response.P2PEnabled;
            _MsgDispatcher.SetBusy(response.GroupRelationEnabled);

            // The P2P manager is only built when the server enabled P2P at logon, the verbose flag
            // is set and the P2P-server mode is off. Otherwise _p2pManager stays null, and every
            // caller null-checks it.
            if (_p2pEnabled && _advanced.GetIsVerbose() && !_useP2PServer)
            {
                if (response.UseAsP2PServer && _proxySP == null)
                {
                    _proxySP = new AgileIPE(_basic.GetRemoteEndPoint().IPAddress, _basic.GetRemoteEndPoint().Port + 1);
                }

                if (_proxySP != null)
                {
                    _p2pManager = new P2PConnectionManager();
                    _p2pManager.SetLocalAddress(_proxySP);
                    _p2pManager.SetLogger(null);
                    _p2pManager.SetNatConnection(_basic);
                    _p2pManager.SetServerClient(sessionClient);
                    _p2pManager.SetMessageRoomType(p2pSessionTR);
                    _p2pManager.P2PChannelClosed += new CbGeneric<DeviceRequest>(this.OnP2PChannelClosed);
                    _p2pManager.Initialize(userID, _securityLogEnabled);
                    // The sender was created with a null manager, so until now all traffic went
                    // through the server. These three calls switch sending, endpoint lookup and
                    // file chunking over to the P2P channels.
                    p2pSender.SetP2PManager(_p2pManager);
                    p2pProcessor.LoadEndPoints(_p2pManager);
                    _FileTransfHandler.SetPathResolver(new P2PChunkPolicy(_p2pManager));
                }
            }

            // The monitor is created only when security logging was enabled before Initialize;
            // changing the flag later has no effect on it.
            if (_securityLogEnabled)
            {
                _connectionMonitor = new ConnectionMonitor(_basic, _LogonStateControl, _agileLogger);
                _connectionMonitor.SubscribeEvents();
            }

            // The engine starts and one heartbeat goes out at once, before _inited marks the
            // client ready.
            _heartBeatEngine.StartEngine();
            _LogonStateControl.SendHeartBeat();
            // Set only after every component is wired and logon succeeded, so CurrentUserID never
            // returns a partial state.
            _userID = userID;
            _inited = true;
            // Applied last, after _inited is set. A failed logon returns before this point, so the
            // connection never reconnects on its own after a rejected logon.
            _basic.AutoReconnect = _autoReconnect;

            return response;
        }

        /// <summary>
        /// Raised only if someone subscribed; the arguments pass through unchanged.
        /// </summary>
        private void OnMessageReceived(string sender, int msgType, byte[] msgData, string fileName)
        {
            if (this.MessageReceived != null)
            {
                this.MessageReceived(sender, msgType, msgData, fileName);
            }
        }

        #region Handles the events of each member
        /// <summary>
        /// Close is queued to the thread pool rather than run inline. The raising callback can then
        /// return before the connection and dispatcher it came through are disposed.
        /// </summary>
        private void CloseInBackground()
        {
            Task.Run(new Action(this.Close));
        }

        /// <summary>
        /// Raised through the event-safe trigger, so a throwing subscriber does not break the
        /// rebuild.
        /// </summary>
        private void OnConnectionRebuildStart()
        {
            m_eventsafetriggerEx.Action(ResourceStringDecoder.DecodeResourceString(24644), this.ConnectionRebuildStart);
        }

        /// <summary>
        /// Transfers are cancelled only when the request asks for it. Otherwise a closed P2P
        /// channel leaves them running.
        /// </summary>
        private void OnP2PChannelClosed(DeviceRequest args)
        {
            if (!args.ShouldCancelTransfers())
            {
                return;
            }

            this._ResumeFileHandler.CancelChannelClosed(args.DestUserID);
            this._FileTransfHandler.CancelTasksForChannelClosed(args.DestUserID);
        }

        /// <summary>
        /// Runs after a rebuilt connection. It logs on again with the stored SystemToken and
        /// password. RelogonCompleted is raised on success, on rejection and on exception alike.
        /// </summary>
        private void OnConnectionRebuilt()
        {
            try
            {
                LogonResponse response = _LogonStateControl.Logon(this.SystemToken, _password);
                if (response.LogonResult == LogonResult.Succeed)
                {
                    _basic.ActivateSession();
                    _heartBeatEngine.StartEngine();
                    _LogonStateControl.SendHeartBeat();
                    // Files left pending during the outage are sent again only after the session
                    // is active and heartbeats run again.
                    _fileController.SendPendingFiles();
                }
                else
                {
                    // A rejected re-logon turns auto-reconnect off, so the connection stops
                    // rebuilding with credentials the server refuses.
                    _basic.AutoReconnect = false;
                }

                m_eventsafetriggerEx.Action<LogonResponse>(ResourceStringDecoder.DecodeResourceString(24692), this.RelogonCompleted, response);
            }
            catch (Exception ex)
            {
                // An exception during re-logon is reported as a Failed response carrying the
                // exception message, so subscribers always get a result.
                LogonFullResponse fullresponse = new LogonFullResponse(LogonResult.Failed, ex.Message, false, false, false);
                m_eventsafetriggerEx.Action<LogonResponse>(ResourceStringDecoder.DecodeResourceString(24692), this.RelogonCompleted, fullresponse);
            }
        }

        /// <summary>
        /// Cancels every transfer and stops the heartbeat before telling subscribers. Any exception
        /// is swallowed, so this handler never throws back into the connection.
        /// </summary>
        private void OnConnectionInterrupted()
        {
            try
            {
                this._ResumeFileHandler.CancelAllSelfOffline();
                this._FileTransfHandler.CancelAllTasks();
                this._heartBeatEngine.StopEngine();

                m_eventsafetriggerEx.Action(ResourceStringDecoder.DecodeResourceString(7310), this.ConnectionInterrupted);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A contact going offline cancels transfers to that user on both file components. It also
        /// closes the peer's P2P channel if a manager was created.
        /// </summary>
        private void OnContactOffline(string userID)
        {
            this._ResumeFileHandler.CancelDestOffline(userID);
            this._FileTransfHandler.DisruptDestOffline(userID);

            if (this._p2pManager != null)
            {
                this._p2pManager.CloseP2PChannel(userID);
            }
        }
        #endregion

        #region Others
        /// <summary>
        /// Does nothing if neither Initialize nor StartSessionToken ever built a connection.
        /// </summary>
        public void Close()
        {
            if (this._basic == null)
            {
                return;
            }

            _heartBeatEngine.StopEngine();
            _responseKey.Dispose();
            _MsgDispatcher.Dispose();
            _fileController.Dispose();
            _ResumeFileHandler.Dispose();
            // Auto-reconnect is switched off before disposal, so disposing does not start a
            // rebuild.
            _basic.AutoReconnect = false;
            _basic.Dispose();

            if (this._p2pManager != null)
            {
                this._p2pManager.Dispose();
            }

            // Clearing _inited lets the setters accept new values again and makes CurrentUserID
            // throw.
            _inited = false;
        }
        #endregion

        public void DisableAsyncTask(bool b)
        {
            _basic.DisableAsyncTask(b);
        }

        #region InformServerSendMessage
        /// <summary>
        /// 发送消息函数。
        /// </summary>
        /// <param name="destUserIDOrGroupIDOrID">目标标识</param>
        /// <param name="msgType">消息类型</param>
        /// <param name="msgData">消息内容。</param>
        /// <param name="fileName">文件名</param>
        public void SendMessage(string destUserIDOrGroupIDOrID, int msgType, byte[] msgData, string fileName)
        {
            // The default chunk size leaves 200 bytes below the connection's maximum message
            // length. For example, a maximum of 1,000,000 gives chunks of 999,800.
            this.SendMessage(destUserIDOrGroupIDOrID, msgType, msgData, fileName, GlobalUtil.MaxLengthOfMessage - 200);
        }

        /// <summary>
        /// 发送消息函数。
        /// </summary>
        /// <param name="destUserIDOrGroupIDOrID">目标标识</param>
        /// <param name="msgType">消息类型</param>
        /// <param name="msgData">消息内容。</param>
        /// <param name="fileName">文件名</param>
        /// <param name="maxChunkSize">分包的最大长度</param>
        public void SendMessage(
            string destUserIDOrGroupIDOrID, 
            int msgType, 
            byte[] msgData, 
            string fileName, 
            int maxChunkSize)
        {
            _Chatter_Group.SendBlobAndTag(destUserIDOrGroupIDOrID, msgType, msgData, fileName, maxChunkSize);
        }

        /// <summary>
        /// 异步发送. 
        /// </summary>
        /// <param name="destUserIDOrGroupIDOrID"></param>
        /// <param name="msgType"></param>
        /// <param name="msgData"></param>
        /// <param name="fileName"></param>
        /// <param name="maxChunkSize"></param>
        /// <param name="resultHandler"></param>
        /// <param name="tag"></param>
        public void SendMessage(string destUserIDOrGroupIDOrID, 
            int msgType, 
            byte[] msgData, 
            string fileName, 
            int maxChunkSize, 
            ResultHandler resultHandler, 
            object tag)
        {
           
            // Runs on the thread pool and returns at once. resultHandler gets true with tag after
            // a normal send. Any exception is reported only as false with the same tag. A null
            // handler makes this fire-and-forget.
            Task.Run(() => 
            { 
                try
                {
                    this.SendMessage(destUserIDOrGroupIDOrID, 
                        msgType, 
                        msgData, 
                        fileName, 
                        maxChunkSize);
                    if (resultHandler != null)
                    {
                        resultHandler(true, tag);
                    }
                }
                catch (Exception ex)
                {
                    if (resultHandler != null)
                    {
                        resultHandler(false, tag);
                    }
                }
            });
           
        }
        #endregion

        /// <summary>
        /// Builds the same component stack as Initialize with an empty user ID. It runs one
        /// pre-login query, disconnects and returns the answer. No logon happens and _inited stays
        /// false. It is refused once the client is initialized.
        /// </summary>
        public string StartSessionToken(string svrAddr, int port, int queryType, string queryContent)
        {
            if (_inited)
            {
                // Only allowed before Initialize, because it replaces _basic and the other
                // components.
                throw new Exception(ResourceStringDecoder.DecodeResourceString(24728));
            }

            string sessionUserID = "";

            EventFilter eventFilter = new EventFilter();
            _basic = TlsStreamFactory.CreateClientSocket(ConnectionMode.Default);
            int retryCount = (_advanced.GetIsPaused() && _useP2PServer) ? 0 : 10;
            _responseKey = new ResponseKey(retryCount, _heartbeatInterval);
            _responseKey.SetConnection(_basic);
            P2PMessageSender p2pSender = new P2PMessageSender(_basic, eventFilter, null);
            ChannelProxy channel = new ChannelProxy(_responseKey, p2pSender);

            BasicMessageTypeRoom basicTR = new BasicMessageTypeRoom();
            basicTR.Initialize();

            CustomizeMessageTypeRoom customizeTR = new CustomizeMessageTypeRoom();
            customizeTR.Initialize();

            FileMessageTypeRoom fileTR = new FileMessageTypeRoom();
            fileTR.Initialize();

            P2PSessionMessageTypeRoom p2pSessionTR = new P2PSessionMessageTypeRoom();
            p2pSessionTR.Initialize();

            ContactsMessageTypeRoom contactsTR = new ContactsMessageTypeRoom();
            contactsTR.Initialize();

            DynamicGroupMessageTypeRoom dynamicGroupTR = new DynamicGroupMessageTypeRoom();
            dynamicGroupTR.Initialize();

            _LogonStateControl = new ChatServiceClient();
            _LogonStateControl.SetMessageTypes(basicTR);
            _LogonStateControl.SetChannel(channel);
            _LogonStateControl.SetRequestSender(_contractCodec);
            _LogonStateControl.AddConnected(new CbGeneric(this.CloseInBackground));
            _LogonStateControl.Initialize(sessionUserID);

            _heartBeatEngine = new CycleEngineActor(_LogonStateControl, _useP2PServer ? 0 : _protocolVersion);

            RoomMessageProcessor roomProcessor = new RoomMessageProcessor();
            roomProcessor.SetPushOutHandler(_LogonStateControl);
            roomProcessor.SetMessageTypes(basicTR);
            roomProcessor.SetChannelRouter(_contractCodec);
            roomProcessor.SetLocalEndpoint(_basic);
            roomProcessor.SetBusyChannelSender(channel);

            _Chatter_Group = new BlobMessenger();
            _Chatter_Group.Channel = channel;
            _Chatter_Group.MessageCodec = _contractCodec;
            _Chatter_Group.MessageTypeRoom = customizeTR;
            _Chatter_Group.Initialize(sessionUserID);

            MessageHandler messageHandler = new MessageHandler();
            messageHandler.Serializer = _contractCodec;
            // No information handler is set here, unlike in Initialize.
            messageHandler.Acknowledger = _Chatter_Group;
            messageHandler.MessageTypes = customizeTR;
            messageHandler.Channel = channel;
            messageHandler.MessageReceived += new CbGeneric<string, int, byte[], string>(this.OnMessageReceived);

            P2PSessionClient2 sessionClient = new P2PSessionClient2(channel, _contractCodec, p2pSessionTR);
            sessionClient.SetSessionId(sessionUserID);

            P2PMessageProcessor p2pProcessor = new P2PMessageProcessor();
            p2pProcessor.SetMessageTypes(p2pSessionTR);
            p2pProcessor.SetSerializer(_contractCodec);
            p2pProcessor.SetAddressProvider(sessionClient);

            _ResumeFileHandler = new FileTransferCore.FileTransferManager();
            _ResumeFileHandler.SetLogger(_agileLogger);

            _FileTransfHandler = new FileTransfer.FileTransferManager();
            _FileTransfHandler.SetLogger(_agileLogger);
            _ResumeFileHandler.TTL4ResumedFileItem = _advanced.GetTimeout();
            _FileTransfHandler.SetPeerNetwork(channel);
            _FileTransfHandler.SetOptions(_contractCodec);
            _FileTransfHandler.SetTransferPriority(1048576);
            _FileTransfHandler.SetPaused(_advanced.GetIsEnabled());
            _FileTransfHandler.Initialize(sessionUserID, fileTR.FilePackageData);

            _fileController = new DiscoveryBroadcaster();
            _fileController.SetPort(_advanced.GetRetryCount());
            _fileController.SetLogger(_agileLogger);
            _fileController.SetFileMessageTypes(fileTR);
            _fileController.SetSerializer(_contractCodec);
            _fileController.Channel(channel);
            _fileController.SetCoreTransferManager(_ResumeFileHandler);
            _fileController.SetTransferManager(_FileTransfHandler);
            _fileController.SetRootPath(sessionUserID);

            MessageProcessor fileProcessor = new MessageProcessor();
            fileProcessor.SetMessageTypes(fileTR);
            fileProcessor.SetMessageParser(_contractCodec);
            fileProcessor.SetTransferManager(_FileTransfHandler);
            fileProcessor.SetFileSender(_ResumeFileHandler);
            fileProcessor.SetRequestDispatcher(_fileController);

            _contactsClient = new ContactsClient();
            _contactsClient.SetChannelSession(channel);
            _contactsClient.SetCodec(_contractCodec);
            _contactsClient.SetContactsRoom(contactsTR);
            _contactsClient.SetConnectionEvents(_basic);
            _contactsClient.AddStatusHandler(new CbGeneric<string>(this.OnContactOffline));
            _contactsClient.Initialize(sessionUserID);

            ContactsMessageHandler contactsHandler = new ContactsMessageHandler();
            contactsHandler.SetContactsMessageTypes(contactsTR);
            contactsHandler.SetEventSink(_contactsClient);
            contactsHandler.SetContractExtractor(_contractCodec);

            _groupClient = new DynamicGroupClient();
            _groupClient.SetChannel(channel);
            _groupClient.SetRequestFactory(_contractCodec);
            _groupClient.SetRoomMessageType(dynamicGroupTR);
            _groupClient.SetConnection(_basic);
            _groupClient.Initialize(sessionUserID);

            DynamicGroupMessageHandler groupHandler = new DynamicGroupMessageHandler();
            groupHandler.SetMessageTypes(dynamicGroupTR);
            groupHandler.SetDecoder(_contractCodec);
            groupHandler.SetGroupService(_groupClient);

            IMessageHandler[] handlers = new IMessageHandler[] { roomProcessor, messageHandler, p2pProcessor, fileProcessor, contactsHandler, groupHandler };

            _MsgDispatcher = new MessageCycleActor(handlers, _responseKey);
            _MsgDispatcher.SetEnabled(_advanced.GetIsDebug() && !_useP2PServer);
            _MsgDispatcher.SetChannel(channel);
            _MsgDispatcher.SetLogger(_agileLogger);
            _MsgDispatcher.Start2();

            KeyAllocator roomRegistry = new KeyAllocator(new KeyRange[] { basicTR, customizeTR, fileTR, p2pSessionTR, contactsTR, dynamicGroupTR }, _MsgDispatcher);
            roomRegistry.ValidateRanges();

            ChainedDispatcher dispatcher = new ChainedDispatcher(new ProcessorPipeline(new CachedProcessorResolver(new IMessageHandler[] { _MsgDispatcher }), false), eventFilter);
            dispatcher.SetLogger(_agileLogger);

            _basic.SetLogger(_agileLogger);
            _basic.SetConnectionState(_socks5Connector);
            _basic.SetLocalEndPoint(new AgileIPE(svrAddr, port));
            _basic.SetCompressor(_contractCodec);
            _basic.SetDispatcher(dispatcher);
            _basic.SetRetryCount(GlobalUtil.MaxLengthOfMessage);
            _basic.AutoReconnect = false;
            _basic.SetReceiveBufferSize(_advanced.GetPriority() <= 0 ? -1 : _advanced.GetPriority() * 1000);
            _basic.SetConnectTimeout(_advanced.GetThreshold());
            _basic.SetInterval(_advanced.GetInterval());
            _basic.SetMaxMessageSize(_advanced.GetVersion());
            _basic.ConnectionInterrupted += new CbGeneric(this.OnConnectionInterrupted);
            _basic.AddConnectionRebuilt(new CbGeneric(this.OnConnectionRebuilt));
            _basic.ConnectionRebuildStart += new CbGeneric(this.OnConnectionRebuildStart);
            _basic.Initialize();

            // The connection exists only for this query; it is dropped before returning.
            string result = _LogonStateControl.QueryBeforeLogin(queryType, queryContent);
            _basic.Disconnect();
            return result;
        }
    }
}
