/*
 * Builds and runs a client messaging stack over one client socket. Initialize creates the socket,
 * a response queue, a channel adapter, six message-type rooms and the components that use them,
 * and hands the message handlers to a cycle actor and dispatcher. It then logs on, and after a
 * successful logon it may set up P2P channels, starts polling and marks the client started. Socket
 * callbacks feed back into the class: an interruption cancels transfers and stops polling, a
 * relogon repeats the logon and restarts polling, and the session's close request runs Close on a
 * background task. The configuration setters reject a changed value once started is true, so they
 * belong before Initialize.
 */
using System;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using App.FileTransfer3;
using ChannelAdapters;
using ChannelMessaging;
using ClientNetworking;
using ConnectionMonitoring;
using ContactMessageHandling;
using Contacts.Client;
using CycleEngineActors;
using DataSending;
using DynamicGroups;
using EventFilters;
using ExtendedParameterModel;
using InformationHandling;
using KeyAllocation;
using Localization;
using MessageDispatch;
using MessageEngine;
using MessageRouting;
using Messaging.Connections;
using P2PChannels2;
using P2PSession.Client;
using P2PSession.Handlers;
using ProcessorCaching;
using ProxyClient;
using IbjnqdCG31Zwv3Oi3O7;
using Jdq4eTiz0fp9C7YO8jp;
using Messaging;
using lDuyR67nsDlbGkdjV0V;
using mHBVm8CoqCXAIZfxooB;
using mHMKGVPI6q96wgYvkRI;
using O5kQN876DOA15mwR9cc;
using RmEDuniDuuSUNhkPfow;
using SE4oKQK1CiNPBKl8H2S;
using Sl5vytlHGnD42lcnElb;
using U6Hs8xlIiOuMfo6htCi;
using x8qeho7kbabY9stARf7;
using YOBWcWq03Nwh0tjGmBX;
using ybZkRWHtQKaxOSjGL7C;

namespace App.Messaging
{
    /// <summary>
    /// Implements IMessagingConnection on top of Transport.ClientBase. Most getters return
    /// components that Initialize or ConnectAndGetToken create, so they return null until one of
    /// those has run.
    /// </summary>
    internal class MessagingClient : Transport.ClientBase, IMessagingConnection
    {
        /// <summary>
        /// Raises the public events through Action with a label string. Initialize gives it the
        /// chosen logger, so events raised before that use whatever logger it already had.
        /// </summary>
        private EventSafeTrigger eventSafeTrigger;
        private ConnectionMonitor connectionMonitor;

        /// <summary>
        /// Copied from the logon response. GetContactList throws while it is false.
        /// </summary>
        private bool p2pEnabled;
        private ClientSocket clientSocket;
        private PollingEngineActor pollingEngineActor;
        private ResponseQueue responseQueue;
        private MessageCycleActor messageCycleActor;
        /// <summary>
        /// The two transfer managers come from different namespaces and are always notified as a
        /// pair: this one through its Cancel methods, transferManager through its Disrupt methods.
        /// </summary>
        private FileTransferCore.FileTransferManager fileTransferManager;
        private FileTransfer.FileTransferManager transferManager;
        /// <summary>
        /// Set true only at the very end of a successful Initialize and set false by Close. The
        /// setters and CurrentUserID use it as their guard.
        /// </summary>
        private bool started;
        /// <summary>
        /// Kept after Initialize so OnRelogon can log on again with the same credentials and
        /// systemToken.
        /// </summary>
        private string password;
        private ClientSettings settings;
        private string logPath;
        private IAgileLogger logger;
        private bool securityLogEnabled;
        private ClientSession clientSession;
        private MessageResponder messageResponder;
        private FileTransferSession fileTransferSession;
        private P2PChannelManager p2pChannelManager;
        private ContactsClient contactsClient;
        private GroupClient2 groupClient;
        /// <summary>
        /// Passed to PollingEngineActor, which receives 0 instead when disableP2P is true.
        /// </summary>
        private int serverPort;
        private int maxMessageLength;
        private Socks5Proxy proxySettings;
        private string systemToken;
        private string currentUserID;
        /// <summary>
        /// Listen end point for P2P channels. If it is still null when the server asks this client
        /// to act as P2P server, Initialize derives it from the server end point.
        /// </summary>
        private AgileIPE localEndPoint;
        /// <summary>
        /// Besides blocking P2P setup, it also sets the response queue size, the cycle actor's
        /// enabled flag and the polling port.
        /// </summary>
        private bool disableP2P;
        /// <summary>
        /// Applied to the socket only at the end of a successful Initialize. The socket keeps
        /// auto-reconnect off while it connects and logs on.
        /// </summary>
        private bool autoReconnect;
        private ExtendedParameters advanced;

        public event CbGeneric ConnectionInterrupted;
        public event CbGeneric ConnectionRebuildStart;
        public event CbGeneric<LogonResponse> RelogonCompleted;
        public event CbGeneric<string, int, byte[], string> MessageReceived;

        internal ClientSettings GetSettings() { return settings; }
        /// <summary>
        /// Also true after a failed logon in Initialize, because started is never set on that path.
        /// </summary>
        public bool IsStopped() { return !started; }
        public AgileIPE GetServerEndPoint()
        {
            // The socket exists only after Initialize or ConnectAndGetToken, so before that this
            // returns null rather than throwing.
            if (clientSocket == null)
            {
                return null;
            }

            return clientSocket.GetRemoteEndPoint();
        }
        public bool Connected
        {
            get
            {
                // Reports false instead of throwing when no socket has been created yet.
                if (clientSocket == null)
                {
                    return false;
                }

                return clientSocket.IsConnected();
            }
        }
        public string GetLogPath() { return logPath; }
        public void SetLogPath(string path) { logPath = path; }
        public void SetLogger(IAgileLogger agileLogger) { logger = agileLogger; }
        public bool SecurityLogEnabled { get { return securityLogEnabled; } set { securityLogEnabled = value; } }
        /// <summary>
        /// The getter names do not match what they return: the session getter returns the
        /// ClientSession, the channel getter the MessageResponder, and the P2P getter the
        /// FileTransferSession.
        /// </summary>
        public H83UUZKHwypv9USuJpD.ClientBase GetSessionManager() { return clientSession; }
        public IDataSender GetChannelManager() { return messageResponder; }
        public IMessageSender GetP2PManager() { return fileTransferSession; }
        public IConnectionManager GetContactList()
        {
            // Throws until a logon has reported P2P as enabled. Even then the result is null if no
            // P2P channel manager was built, for example when TLS is off in Advanced, disableP2P
            // is set or no local end point was available.
            if (!p2pEnabled)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24126));
            }

            return p2pChannelManager;
        }
        public IDataService GetDataService() { return contactsClient; }
        public ObnaSdiZnUWUP1E6oET.ClientBase GetGroupStore() { return groupClient; }
        public int GetServerPort() { return serverPort; }
        public void SetServerPort(int port)
        {
            // Setting the same value again after start is accepted without effect, so
            // configuration can be re-applied. Only a different value throws.
            if (started && port != serverPort)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24156));
            }

            serverPort = port;
        }
        public int GetMaxMessageLength() { return maxMessageLength; }
        /// <summary>
        /// The value is read only when the ResponseQueue is constructed, which is why it cannot
        /// change while started.
        /// </summary>
        public void SetMaxMessageLength(int length)
        {
            if (started && length != maxMessageLength)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(23104));
            }

            maxMessageLength = length;
        }
        public Socks5Proxy GetProxySettings() { return proxySettings; }
        public void SetProxySettings(Socks5Proxy proxy)
        {
            // Same guard as the other setters: the proxy is handed to the socket during Initialize
            // and is not re-read afterwards.
            if (started && proxy != proxySettings)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24286));
            }

            proxySettings = proxy;
        }

        public string SystemToken { get { return systemToken; } set { systemToken = value; } }
        public string CurrentUserID
        {
            get
            {
                // Throws until Initialize has completed a successful logon, and again after Close.
                // It is not set by ConnectAndGetToken.
                if (!started)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(24406));
                }

                return currentUserID;
            }
        }
        public AgileIPE GetLocalEndPoint() { return localEndPoint; }
        public void SetLocalEndPoint(AgileIPE endPoint)
        {
            // Same guard pattern as the other setters. Before start, a null value lets Initialize
            // derive the P2P listen end point from the server end point.
            if (started && endPoint != localEndPoint)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24520));
            }

            localEndPoint = endPoint;
        }

        /// <summary>
        /// Unlike Connected, this does not check for a missing socket, so it must only be called
        /// after Initialize or ConnectAndGetToken.
        /// </summary>
        public bool IsSocketReady() { return clientSocket.IsChannelOpen(); }
        public bool GetDisableP2P() { return disableP2P; }
        /// <summary>
        /// Not guarded by started. The value is read only while the stack is being built, so a
        /// change takes effect on the next Initialize or ConnectAndGetToken.
        /// </summary>
        public void SetDisableP2P(bool disable) { disableP2P = disable; }
        public bool AutoReconnect
        {
            get { return autoReconnect; }
            set
            {
                // A different value after start throws. To change reconnect behaviour, call Close
                // first.
                if (started && value != autoReconnect)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(9652));
                }

                autoReconnect = value;
            }
        }
        /// <summary>
        /// Read-only. Initialize reads it for timeouts, buffer sizes, ports and feature flags.
        /// </summary>
        public ExtendedParameters Advanced
        {
            get { return advanced; }
        }

        /// <summary>
        /// Requires a non-empty UserID that starts with neither of the two reserved prefixes
        /// checked below. It returns the server's logon response. If the logon fails, the socket is
        /// shut down and that response is returned, started stays false, and the other built
        /// components stay as they are.
        /// </summary>
        public LogonResponse Initialize(string UserID, string strPWD, string strHostIP, int HostPort, IConnectionHost connectionHost)
        {
            if (string.IsNullOrEmpty(UserID))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(9976));
            }

            if (UserID.StartsWith(ResourceCipher.ReadEmbeddedString(10022)))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(10028));
            }

            if (UserID.StartsWith(ResourceCipher.ReadEmbeddedString(10082)))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(10088));
            }

            // A logger supplied through SetLogger takes precedence. Otherwise logPath chooses
            // between a file logger that starts a new file at 1,048,576 bytes (1024 * 1024) and a
            // logger that writes nothing.
            if (logger == null)
            {
                if (logPath == null)
                {
                    logger = new EmptyAgileLogger();
                }
                else
                {
                    FileAgileLogger fileLogger = new FileAgileLogger(logPath);
                    fileLogger.MaxLength4ChangeFile = 1024 * 1024;
                    logger = fileLogger;
                }
            }

            eventSafeTrigger.AgileLogger = logger;
            password = strPWD;

            // The same filter instance is shared by the ChannelRouter and the ChainedDispatcher
            // built further down.
            EventFilter eventFilter = new EventFilter();
            clientSocket = TlsStreamFactory.CreateClientSocket(default(ConnectionMode));
            // The queue size is 0 only when the compression flag and disableP2P are both true;
            // every other combination gives 10. For example, compressed with P2P allowed gives 10.
            int queueSize = (advanced.GetIsCompressed() && disableP2P) ? 0 : 10;
            responseQueue = new ResponseQueue(queueSize, maxMessageLength);
            responseQueue.SetClientSocket(clientSocket);
            ChannelRouter channelRouter = new ChannelRouter(clientSocket, eventFilter, null);
            // The adapter joins the queue and the router and is the single channel passed to every
            // component below, so all outgoing traffic goes through it.
            ChannelAdapter channelAdapter = new ChannelAdapter(responseQueue, channelRouter);

            // Each room is initialized before any component receives it. All six are later given
            // to KeyAllocator, so a new room must be added to that list as well.
            BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
            basicMessageTypeRoom.Initialize();
            CustomizeMessageTypeRoom customizeMessageTypeRoom = new CustomizeMessageTypeRoom();
            customizeMessageTypeRoom.Initialize();
            FileMessageTypeRoom fileMessageTypeRoom = new FileMessageTypeRoom();
            fileMessageTypeRoom.Initialize();
            P2PSessionMessageTypeRoom p2pSessionMessageTypeRoom = new P2PSessionMessageTypeRoom();
            p2pSessionMessageTypeRoom.Initialize();
            ContactsMessageTypeRoom contactsMessageTypeRoom = new ContactsMessageTypeRoom();
            contactsMessageTypeRoom.Initialize();
            DynamicGroupMessageTypeRoom dynamicGroupMessageTypeRoom = new DynamicGroupMessageTypeRoom();
            dynamicGroupMessageTypeRoom.Initialize();

            clientSession = new ClientSession();
            clientSession.SetBasicMessageTypes(basicMessageTypeRoom);
            clientSession.SetChannel(channelAdapter);
            clientSession.SetSerializer(settings);
            // A close requested by the session runs Close on a thread-pool task, not on the thread
            // that asked for it.
            clientSession.SetCloseHandler(new CbGeneric(CloseInBackground));
            clientSession.SetUserID(UserID);
            // The polling actor runs only after a successful logon, through RunCycleLoop near the
            // end of this method and again in OnRelogon.
            pollingEngineActor = new PollingEngineActor(clientSession, disableP2P ? 0 : serverPort);

            ChannelMessageHandler channelMessageHandler = new ChannelMessageHandler();
            channelMessageHandler.SetClientSession(clientSession);
            channelMessageHandler.SetRoomMessageType(basicMessageTypeRoom);
            channelMessageHandler.SetMessageFactory(settings);
            channelMessageHandler.SetEndPointProvider(clientSocket);
            channelMessageHandler.SetChannelManager(channelAdapter);

            // SendMessage in this class goes through this responder, and its destination is set to
            // the logged-on user.
            messageResponder = new MessageResponder();
            messageResponder.Transport(channelAdapter);
            messageResponder.Builder(settings);
            messageResponder.MessageTypes(customizeMessageTypeRoom);
            messageResponder.SetDestination(UserID);

            // Incoming custom messages are raised through the router's MessageReceived event,
            // forwarded by OnMessageReceived. The host passed to Initialize becomes the router's
            // information handler.
            MessageRouter messageRouter = new MessageRouter();
            messageRouter.Serializer = settings;
            messageRouter.InformationHandler = connectionHost;
            messageRouter.Responder = messageResponder;
            messageRouter.MessageTypes = customizeMessageTypeRoom;
            messageRouter.Sender = channelAdapter;
            messageRouter.MessageReceived += new CbGeneric<string, int, byte[], string>(OnMessageReceived);

            // This session provides user addresses to the P2P message processor now and to the P2P
            // channel manager if one is built later.
            P2PClientSession p2pClientSession = new P2PClientSession(channelAdapter, settings, p2pSessionMessageTypeRoom);
            p2pClientSession.SetLocalUserId(UserID);
            P2PMessageProcessor p2pMessageProcessor = new P2PMessageProcessor();
            p2pMessageProcessor.MessageTypes(p2pSessionMessageTypeRoom);
            p2pMessageProcessor.MessageSerializer(settings);
            p2pMessageProcessor.UserAddressProvider(p2pClientSession);

            // Values from Advanced are applied as they stand: the resume TTL comes from
            // GetMaxConnections, and the paused flag from GetIsEnabled. The transfer priority is
            // fixed at 1,048,576.
            fileTransferManager = new FileTransferCore.FileTransferManager();
            fileTransferManager.SetLogger(logger);
            transferManager = new FileTransfer.FileTransferManager();
            transferManager.SetLogger(logger);
            fileTransferManager.TTL4ResumedFileItem = advanced.GetMaxConnections();
            transferManager.SetConnectionManager(channelAdapter);
            transferManager.SetOptions(settings);
            transferManager.SetTransferPriority(1024 * 1024);
            transferManager.SetPaused(advanced.GetIsEnabled());
            transferManager.Initialize(UserID, fileMessageTypeRoom.FilePackageData);

            // The session owns both transfer managers. GetP2PManager returns it, and OnRelogon
            // uses it to send messages queued while disconnected.
            fileTransferSession = new FileTransferSession();
            fileTransferSession.SetPort(advanced.GetPort());
            fileTransferSession.SetLogger(logger);
            fileTransferSession.SetMessageTypes(fileMessageTypeRoom);
            fileTransferSession.SetSerializer(settings);
            fileTransferSession.SetChannel(channelAdapter);
            fileTransferSession.SetFileTransferManager(fileTransferManager);
            fileTransferSession.SetTransferManager(transferManager);
            fileTransferSession.Initialize(UserID);

            // Handles file-family messages and passes requests back to fileTransferSession.
            MessageProcessor messageProcessor = new MessageProcessor();
            messageProcessor.SetMessageTypes(fileMessageTypeRoom);
            messageProcessor.SetMessageParser(settings);
            messageProcessor.SetTransferManager(transferManager);
            messageProcessor.SetFileTransferManager(fileTransferManager);
            messageProcessor.SetRequestDispatcher(fileTransferSession);

            contactsClient = new ContactsClient();
            contactsClient.SetChannel(channelAdapter);
            contactsClient.SetTransport(settings);
            contactsClient.SetMessageRoom(contactsMessageTypeRoom);
            contactsClient.SetNotifier(clientSocket);
            // When a contact goes offline, OnContactOffline cancels transfers to that user and
            // releases their P2P channel.
            contactsClient.AddStatusHandler(new CbGeneric<string>(OnContactOffline));
            contactsClient.Authenticate(UserID);

            ContactsMessageHandler contactsMessageHandler = new ContactsMessageHandler();
            contactsMessageHandler.SetContactsRoom(contactsMessageTypeRoom);
            contactsMessageHandler.SetContactNotifier(contactsClient);
            contactsMessageHandler.SetMessageDeserializer(settings);

            groupClient = new GroupClient2();
            groupClient.SetMessageSender(channelAdapter);
            groupClient.SetContractSerializer(settings);
            groupClient.SetMessageTypeRoom(dynamicGroupMessageTypeRoom);
            groupClient.SetConnection(clientSocket);
            groupClient.StartSession(UserID);

            GroupMessageHandler groupMessageHandler = new GroupMessageHandler();
            groupMessageHandler.SetMessageTypeRoom(dynamicGroupMessageTypeRoom);
            groupMessageHandler.SetSerializer(settings);
            groupMessageHandler.SetGroupClient(groupClient);

            // These six handlers, together with the response queue, are what the cycle actor
            // processes. A new message family needs a handler here and a room in the KeyAllocator
            // list.
            AB27K3HI5iSx2A42etB.IMessageHandler[] handlers = new AB27K3HI5iSx2A42etB.IMessageHandler[] { channelMessageHandler, messageRouter, p2pMessageProcessor, messageProcessor, contactsMessageHandler, groupMessageHandler };
            messageCycleActor = new MessageCycleActor(handlers, responseQueue);
            // The actor is enabled only when the UseCache flag is set and P2P is not disabled. It
            // is started whether or not it is enabled.
            messageCycleActor.SetEnabled(advanced.GetUseCache() && !disableP2P);
            messageCycleActor.SetChannel(channelAdapter);
            messageCycleActor.SetLogger(logger);
            messageCycleActor.Start2();

            // The range check runs before the socket is configured or connected.
            KeyAllocator keyAllocator = new KeyAllocator(new KeyRange[] { basicMessageTypeRoom, customizeMessageTypeRoom, fileMessageTypeRoom, p2pSessionMessageTypeRoom, contactsMessageTypeRoom, dynamicGroupMessageTypeRoom }, messageCycleActor);
            keyAllocator.ValidateRanges();

            // The dispatcher resolves processors from the cycle actor through a cached resolver
            // and shares the event filter with the router.
            ChainedDispatcher dispatcher = new ChainedDispatcher(new ResolvingChannelEvent(new CachedProcessorResolver(messageCycleActor), false), eventFilter);
            dispatcher.SetLogger(logger);

            clientSocket.SetLogger(logger);
            clientSocket.SetProxySettings(proxySettings);
            // The host IP and port arguments go to SetLocalEndPoint here. The localEndPoint field
            // is a separate value used only for P2P listening.
            clientSocket.SetLocalEndPoint(new AgileIPE(strHostIP, HostPort));
            clientSocket.SetCompressor(settings);
            clientSocket.SetDispatcher(dispatcher);
            clientSocket.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
            // Kept off while connecting and logging on. The configured value is applied only after
            // a successful Initialize, and OnRelogon turns it off again after a failed relogon.
            clientSocket.AutoReconnect = false;
            // Converts seconds from Advanced to milliseconds, and maps zero or negative to -1. For
            // example, 5 gives 5000 and 0 gives -1.
            clientSocket.SetConnectTimeout(advanced.GetTimeout() <= 0 ? -1 : advanced.GetTimeout() * 1000);
            clientSocket.SetReceiveBufferSize(advanced.GetReceiveBufferSize());
            clientSocket.SetTimeout(advanced.GetSocketTimeout());
            clientSocket.SetMaxMessageSize(advanced.GetPriority());
            // These callbacks, OnConnectionInterrupted, OnRelogon and OnConnectionRebuildStart,
            // are how the socket drives this class after setup.
            clientSocket.ConnectionInterrupted += new CbGeneric(OnConnectionInterrupted);
            clientSocket.SetRelogonHandler(new CbGeneric(OnRelogon));
            clientSocket.ConnectionRebuildStart += new CbGeneric(OnConnectionRebuildStart);
            clientSocket.Initialize();

            // The first logon uses the systemToken property and the password saved above.
            // OnRelogon repeats this exact call.
            LogonFullResponse logonResponse = clientSession.Logon(systemToken, password);
            if (logonResponse.LogonResult != LogonResult.Succeed)
            {
                clientSocket.Shutdown();
                return logonResponse;
            }

            // The socket is activated only after a successful logon, and OnRelogon activates it
            // again after each successful relogon.
            clientSocket.Activate();
            p2pEnabled = logonResponse.P2PEnabled;
            messageCycleActor.SetBusy(logonResponse.GroupRelationEnabled);

            // The P2P channel manager is built only when the server enabled P2P, the TLS flag in
            // Advanced is set and disableP2P is false.
            if (p2pEnabled && advanced.GetUseTls() && !disableP2P)
            {
                if (logonResponse.UseAsP2PServer && localEndPoint == null)
                {
                    // Uses the server's IP with the next port up. For example, a server on port
                    // 4530 gives a local listen port of 4531.
                    localEndPoint = new AgileIPE(clientSocket.GetRemoteEndPoint().IPAddress, clientSocket.GetRemoteEndPoint().Port + 1);
                }

                if (localEndPoint != null)
                {
                    // Once built, the manager is registered with the router, the P2P processor and
                    // the transfer manager's path resolver, so P2P routes become available to all
                    // three.
                    p2pChannelManager = new P2PChannelManager();
                    p2pChannelManager.SetListenEndPoint(localEndPoint);
                    p2pChannelManager.SetLogger(null);
                    p2pChannelManager.SetClientSocket(clientSocket);
                    p2pChannelManager.SetUserAddressService(p2pClientSession);
                    p2pChannelManager.SetRoomType(p2pSessionMessageTypeRoom);
                    p2pChannelManager.P2PChannelClosed += new CbGeneric<Requests.MessageSender>(OnP2PChannelClosed);
                    p2pChannelManager.Initialize(UserID, securityLogEnabled);
                    channelRouter.SetP2PChannel(p2pChannelManager);
                    p2pMessageProcessor.Initialize(p2pChannelManager);
                    transferManager.SetPathResolver(new ConnectionOpener(p2pChannelManager));
                }
            }

            // The connection monitor is created and subscribed only when security logging is on.
            if (securityLogEnabled)
            {
                connectionMonitor = new ConnectionMonitor(clientSocket, clientSession, logger);
                connectionMonitor.SubscribeEvents();
            }

            // Polling and the session start before started becomes true, and auto-reconnect is
            // applied last. As a result, CurrentUserID and the setter guards switch over only once
            // the client is fully running.
            pollingEngineActor.RunCycleLoop();
            clientSession.Start();
            currentUserID = UserID;
            started = true;
            clientSocket.AutoReconnect = autoReconnect;
            return logonResponse;
        }

        private void OnMessageReceived(string sourceUserID, int informationType, byte[] info, string tag)
        {
            // The null check lets the router fire with no subscriber attached.
            if (MessageReceived != null)
            {
                MessageReceived(sourceUserID, informationType, info, tag);
            }
        }

        /// <summary>
        /// Returns at once. Close then runs on a thread-pool task.
        /// </summary>
        private void CloseInBackground() { Task.Run(new Action(Close)); }

        private void OnConnectionRebuildStart()
        {
            // Forwards the socket's rebuild-start notice to the public event through the trigger,
            // using a fixed label string.
            eventSafeTrigger.Action(ResourceCipher.ReadEmbeddedString(24644), ConnectionRebuildStart);
        }

        private void OnP2PChannelClosed(Requests.MessageSender sender)
        {
            // Only a closed channel whose sender is still pending cancels work, and only for that
            // sender's destination user, in both managers.
            if (sender.GetIsPending())
            {
                fileTransferManager.CancelChannelClosed(sender.DestUserID);
                transferManager.DisruptReliableChannelClosed(sender.DestUserID);
            }
        }

        /// <summary>
        /// Reuses the stored token and password. On success it reactivates the socket, restarts
        /// polling and the session, and sends the file messages queued while disconnected. On a
        /// refused logon it turns auto-reconnect off, so the socket stops retrying.
        /// RelogonCompleted is raised in every case.
        /// </summary>
        private void OnRelogon()
        {
            try
            {
                LogonResponse logonResponse = clientSession.Logon(systemToken, password);
                if (logonResponse.LogonResult == LogonResult.Succeed)
                {
                    clientSocket.Activate();
                    pollingEngineActor.RunCycleLoop();
                    clientSession.Start();
                    fileTransferSession.SendQueuedMessages();
                }
                else
                {
                    clientSocket.AutoReconnect = false;
                }

                eventSafeTrigger.Action<LogonResponse>(ResourceCipher.ReadEmbeddedString(24692), RelogonCompleted, logonResponse);
            }
            catch (Exception ex)
            {
                // An exception becomes a Failed response that carries the exception message and
                // three false flags, so subscribers always receive a response object.
                LogonFullResponse response = new LogonFullResponse(LogonResult.Failed, ex.Message, false, false, false);
                eventSafeTrigger.Action<LogonResponse>(ResourceCipher.ReadEmbeddedString(24692), RelogonCompleted, response);
            }
        }

        /// <summary>
        /// Cancels every transfer as if this user went offline, stops polling, then raises
        /// ConnectionInterrupted. Exceptions are swallowed, so this callback never throws back into
        /// the socket.
        /// </summary>
        private void OnConnectionInterrupted()
        {
            try
            {
                fileTransferManager.CancelAllSelfOffline();
                transferManager.DisruptAllSelfOffline();
                pollingEngineActor.StopCycle();
                eventSafeTrigger.Action(ResourceCipher.ReadEmbeddedString(7310), ConnectionInterrupted);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same body as OnContactOffline: it cancels both managers' transfers to the user and
        /// releases that user's P2P channel if a manager exists.
        /// </summary>
        private void OnUserOffline(string userID)
        {
            fileTransferManager.CancelDestOffline(userID);
            transferManager.DisruptDestOffline(userID);
            if (p2pChannelManager != null)
            {
                p2pChannelManager.ReleaseChannel(userID);
            }
        }

        /// <summary>
        /// Same body as OnContactOffline.
        /// </summary>
        private void OnDestinationOffline(string userID)
        {
            fileTransferManager.CancelDestOffline(userID);
            transferManager.DisruptDestOffline(userID);
            if (p2pChannelManager != null)
            {
                p2pChannelManager.ReleaseChannel(userID);
            }
        }

        /// <summary>
        /// Registered with the contacts client in both build paths. The P2P check is needed because
        /// the channel manager exists only after P2P setup in Initialize.
        /// </summary>
        private void OnContactOffline(string userID)
        {
            fileTransferManager.CancelDestOffline(userID);
            transferManager.DisruptDestOffline(userID);
            if (p2pChannelManager != null)
            {
                p2pChannelManager.ReleaseChannel(userID);
            }
        }

        public void Close()
        {
            // Does nothing if no stack was ever built. The field is not cleared afterwards, so a
            // second call runs the disposals again.
            if (clientSocket == null)
            {
                return;
            }

            // Polling stops first, then the queue, cycle actor and file components are disposed.
            // Auto-reconnect is turned off before the socket is disposed, and the P2P manager, if
            // any, is disposed last.
            pollingEngineActor.StopCycle();
            responseQueue.Dispose();
            messageCycleActor.Dispose();
            fileTransferSession.Dispose();
            fileTransferManager.Dispose();

            clientSocket.AutoReconnect = false;
            clientSocket.Dispose();
            if (p2pChannelManager != null)
            {
                p2pChannelManager.Dispose();
            }

            started = false;
        }

        /// <summary>
        /// Needs a socket, so it must only be called after Initialize or ConnectAndGetToken.
        /// </summary>
        public void SetHeartbeatEnabled(bool enabled) { clientSocket.SetHeartbeatEnabled(enabled); }

        /// <summary>
        /// The default sub-package length is GlobalUtil.MaxLengthOfMessage minus 200. For example,
        /// a maximum of 1,000,000 gives 999,800.
        /// </summary>
        public void SendMessage(string DestUserID, int DestType, byte[] Message, string Label)
        {
            SendMessage(DestUserID, DestType, Message, Label, SOLTADEX.GlobalUtil.MaxLengthOfMessage - 200);
        }

        /// <summary>
        /// Synchronous: exceptions from the responder reach the caller.
        /// </summary>
        public void SendMessage(string DestUserID, int DestType, byte[] Message, string Label, int MaxLengthOfSubPackage)
        {
            messageResponder.SendTagged(DestUserID, DestType, Message, Label, MaxLengthOfSubPackage);
        }

        public void SendMessage(string DestUserID, int DestType, byte[] Message, string Label, int MaxLengthOfSubPackage, ResultHandler resultHandler, object resultContext)
        {
            // Returns at once. The send and the result callback run on a thread-pool task.
            Task.Run(() => SendMessageWithResult(DestUserID, DestType, Message, Label, MaxLengthOfSubPackage, resultHandler, resultContext));
        }

        /// <summary>
        /// The handler receives true after the send returns and false if any exception is thrown.
        /// If the handler itself throws on the true call, the catch calls it a second time with
        /// false.
        /// </summary>
        private void SendMessageWithResult(string DestUserID, int DestType, byte[] Message, string Label, int MaxLengthOfSubPackage, ResultHandler resultHandler, object resultContext)
        {
            try
            {
                SendMessage(DestUserID, DestType, Message, Label, MaxLengthOfSubPackage);
                if (resultHandler != null)
                {
                    resultHandler(true, resultContext);
                }
            }
            catch (Exception)
            {
                if (resultHandler != null)
                {
                    resultHandler(false, resultContext);
                }
            }
        }

        /// <summary>
        /// Throws if the client is started. It builds the same stack as Initialize but with an
        /// empty user ID and no information handler, does not log on, and only requests a token. It
        /// does not set started, CurrentUserID or localEndPoint.
        /// </summary>
        public string ConnectAndGetToken(string hostIP, int hostPort, int requestType, string destSessionID)
        {
            if (started)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(24728));
            }

            // This empty ID is given to the session, responder, P2P session, transfer components,
            // contacts client and group client in place of a real user.
            string userID = "";

            EventFilter eventFilter = new EventFilter();
            clientSocket = TlsStreamFactory.CreateClientSocket(default(ConnectionMode));
            int queueSize = (advanced.GetIsCompressed() && disableP2P) ? 0 : 10;
            responseQueue = new ResponseQueue(queueSize, maxMessageLength);
            responseQueue.SetClientSocket(clientSocket);
            ChannelRouter channelRouter = new ChannelRouter(clientSocket, eventFilter, null);
            ChannelAdapter channelAdapter = new ChannelAdapter(responseQueue, channelRouter);

            BasicMessageTypeRoom basicMessageTypeRoom = new BasicMessageTypeRoom();
            basicMessageTypeRoom.Initialize();
            CustomizeMessageTypeRoom customizeMessageTypeRoom = new CustomizeMessageTypeRoom();
            customizeMessageTypeRoom.Initialize();
            FileMessageTypeRoom fileMessageTypeRoom = new FileMessageTypeRoom();
            fileMessageTypeRoom.Initialize();
            P2PSessionMessageTypeRoom p2pSessionMessageTypeRoom = new P2PSessionMessageTypeRoom();
            p2pSessionMessageTypeRoom.Initialize();
            ContactsMessageTypeRoom contactsMessageTypeRoom = new ContactsMessageTypeRoom();
            contactsMessageTypeRoom.Initialize();
            DynamicGroupMessageTypeRoom dynamicGroupMessageTypeRoom = new DynamicGroupMessageTypeRoom();
            dynamicGroupMessageTypeRoom.Initialize();

            clientSession = new ClientSession();
            clientSession.SetBasicMessageTypes(basicMessageTypeRoom);
            clientSession.SetChannel(channelAdapter);
            clientSession.SetSerializer(settings);
            clientSession.SetCloseHandler(new CbGeneric(CloseInBackground));
            clientSession.SetUserID(userID);
            pollingEngineActor = new PollingEngineActor(clientSession, disableP2P ? 0 : serverPort);

            ChannelMessageHandler channelMessageHandler = new ChannelMessageHandler();
            channelMessageHandler.SetClientSession(clientSession);
            channelMessageHandler.SetRoomMessageType(basicMessageTypeRoom);
            channelMessageHandler.SetMessageFactory(settings);
            channelMessageHandler.SetEndPointProvider(clientSocket);
            channelMessageHandler.SetChannelManager(channelAdapter);

            messageResponder = new MessageResponder();
            messageResponder.Transport(channelAdapter);
            messageResponder.Builder(settings);
            messageResponder.MessageTypes(customizeMessageTypeRoom);
            messageResponder.SetDestination(userID);

            MessageRouter messageRouter = new MessageRouter();
            messageRouter.Serializer = settings;
            messageRouter.Responder = messageResponder;
            messageRouter.MessageTypes = customizeMessageTypeRoom;
            messageRouter.Sender = channelAdapter;
            messageRouter.MessageReceived += new CbGeneric<string, int, byte[], string>(OnMessageReceived);

            P2PClientSession p2pClientSession = new P2PClientSession(channelAdapter, settings, p2pSessionMessageTypeRoom);
            p2pClientSession.SetLocalUserId(userID);
            P2PMessageProcessor p2pMessageProcessor = new P2PMessageProcessor();
            p2pMessageProcessor.MessageTypes(p2pSessionMessageTypeRoom);
            p2pMessageProcessor.MessageSerializer(settings);
            p2pMessageProcessor.UserAddressProvider(p2pClientSession);

            fileTransferManager = new FileTransferCore.FileTransferManager();
            fileTransferManager.SetLogger(logger);
            transferManager = new FileTransfer.FileTransferManager();
            transferManager.SetLogger(logger);
            fileTransferManager.TTL4ResumedFileItem = advanced.GetMaxConnections();
            transferManager.SetConnectionManager(channelAdapter);
            transferManager.SetOptions(settings);
            transferManager.SetTransferPriority(1024 * 1024);
            transferManager.SetPaused(advanced.GetIsEnabled());
            transferManager.Initialize(userID, fileMessageTypeRoom.FilePackageData);

            fileTransferSession = new FileTransferSession();
            fileTransferSession.SetPort(advanced.GetPort());
            fileTransferSession.SetLogger(logger);
            fileTransferSession.SetMessageTypes(fileMessageTypeRoom);
            fileTransferSession.SetSerializer(settings);
            fileTransferSession.SetChannel(channelAdapter);
            fileTransferSession.SetFileTransferManager(fileTransferManager);
            fileTransferSession.SetTransferManager(transferManager);
            fileTransferSession.Initialize(userID);

            MessageProcessor messageProcessor = new MessageProcessor();
            messageProcessor.SetMessageTypes(fileMessageTypeRoom);
            messageProcessor.SetMessageParser(settings);
            messageProcessor.SetTransferManager(transferManager);
            messageProcessor.SetFileTransferManager(fileTransferManager);
            messageProcessor.SetRequestDispatcher(fileTransferSession);

            contactsClient = new ContactsClient();
            contactsClient.SetChannel(channelAdapter);
            contactsClient.SetTransport(settings);
            contactsClient.SetMessageRoom(contactsMessageTypeRoom);
            contactsClient.SetNotifier(clientSocket);
            contactsClient.AddStatusHandler(new CbGeneric<string>(OnContactOffline));
            contactsClient.Authenticate(userID);

            ContactsMessageHandler contactsMessageHandler = new ContactsMessageHandler();
            contactsMessageHandler.SetContactsRoom(contactsMessageTypeRoom);
            contactsMessageHandler.SetContactNotifier(contactsClient);
            contactsMessageHandler.SetMessageDeserializer(settings);

            groupClient = new GroupClient2();
            groupClient.SetMessageSender(channelAdapter);
            groupClient.SetContractSerializer(settings);
            groupClient.SetMessageTypeRoom(dynamicGroupMessageTypeRoom);
            groupClient.SetConnection(clientSocket);
            groupClient.StartSession(userID);

            GroupMessageHandler groupMessageHandler = new GroupMessageHandler();
            groupMessageHandler.SetMessageTypeRoom(dynamicGroupMessageTypeRoom);
            groupMessageHandler.SetSerializer(settings);
            groupMessageHandler.SetGroupClient(groupClient);

            AB27K3HI5iSx2A42etB.IMessageHandler[] handlers = new AB27K3HI5iSx2A42etB.IMessageHandler[] { channelMessageHandler, messageRouter, p2pMessageProcessor, messageProcessor, contactsMessageHandler, groupMessageHandler };
            messageCycleActor = new MessageCycleActor(handlers, responseQueue);
            messageCycleActor.SetEnabled(advanced.GetUseCache() && !disableP2P);
            messageCycleActor.SetChannel(channelAdapter);
            messageCycleActor.SetLogger(logger);
            messageCycleActor.Start2();

            KeyAllocator keyAllocator = new KeyAllocator(new KeyRange[] { basicMessageTypeRoom, customizeMessageTypeRoom, fileMessageTypeRoom, p2pSessionMessageTypeRoom, contactsMessageTypeRoom, dynamicGroupMessageTypeRoom }, messageCycleActor);
            keyAllocator.ValidateRanges();

            ChainedDispatcher dispatcher = new ChainedDispatcher(new ResolvingChannelEvent(new CachedProcessorResolver(messageCycleActor), false), eventFilter);
            dispatcher.SetLogger(logger);

            clientSocket.SetLogger(logger);
            clientSocket.SetProxySettings(proxySettings);
            clientSocket.SetLocalEndPoint(new AgileIPE(hostIP, hostPort));
            clientSocket.SetCompressor(settings);
            clientSocket.SetDispatcher(dispatcher);
            clientSocket.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
            clientSocket.AutoReconnect = false;
            clientSocket.SetConnectTimeout(advanced.GetTimeout() <= 0 ? -1 : advanced.GetTimeout() * 1000);
            clientSocket.SetReceiveBufferSize(advanced.GetReceiveBufferSize());
            clientSocket.SetTimeout(advanced.GetSocketTimeout());
            clientSocket.SetMaxMessageSize(advanced.GetPriority());
            clientSocket.ConnectionInterrupted += new CbGeneric(OnConnectionInterrupted);
            clientSocket.SetRelogonHandler(new CbGeneric(OnRelogon));
            clientSocket.ConnectionRebuildStart += new CbGeneric(OnConnectionRebuildStart);
            clientSocket.Initialize();

            // The finally block shuts the socket down and disposes the cycle actor and the queue
            // whether or not RequestToken throws. The fields still refer to these components
            // afterwards.
            try
            {
                return clientSession.RequestToken(requestType, destSessionID);
            }
            finally
            {
                clientSocket.Shutdown();
                messageCycleActor.Dispose();
                responseQueue.Dispose();
            }
        }
    }
}
