using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using App.P2PMessaging;
using Authentication;
using BroadcastGroups;
using CoursewareTransfer.Client;
using DynamicGroupServer;
using EventFilters;
using InformationHandling;
using Messaging.Handlers;
using Messaging;
using MessageDispatch;
using ProcessorCaching;
using Session.Gateway;
using Soltadex.Server.Chat;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using ContactsApi = SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Contracts;
using StateModels;
using Streaming.Transport;
using UserRegistry;
using UserSessions;
using Xunit;

namespace SOLTADEX.Tests
{
	// The engine's parts wired as ChatClient.Initialize wires them (Initialize itself stops at the build-date
	// check before it listens), on an ephemeral loopback port; the server's handlers see it as their ChatHost.
	internal class LoopbackEngine : ChatHost, IDisposable
	{
		public PacketCodec Codec = new PacketCodec();
		public BasicMessageTypeRoom Basic = new BasicMessageTypeRoom();
		public CustomizeMessageTypeRoom Customize = new CustomizeMessageTypeRoom();
		public DynamicGroupMessageTypeRoom Groups = new DynamicGroupMessageTypeRoom();
		public P2PSessionMessageTypeRoom P2P = new P2PSessionMessageTypeRoom();
		public ContactsApi.ContactsMessageTypeRoom Contacts = new ContactsApi.ContactsMessageTypeRoom();
		public AsyncStreamReader Server = new AsyncStreamReader();
		public UserSessionManager Users = new UserSessionManager();
		public MessageDispatcher Customizer = new MessageDispatcher();
		public DynamicGroupService GroupService = new DynamicGroupService();
		public ContactsApi.MediaEngineHandle MediaEngine = new ContactsApi.MediaEngineHandle();
		public App.Discovery.DiscoveryBroadcaster Files;
		private IUserRegistry contacts;

		public LoopbackEngine(IConnectionHost host, Func<IUserManager, IAuthenticator> authenticator, ServerMode mode, IUserRegistry contacts = null)
		{
			this.contacts = contacts;
			this.Basic.Initialize();
			this.Contacts.Initialize();
			this.Customize.Initialize();
			this.Groups.Initialize();
			this.P2P.Initialize();
			this.Users.ServerMode = mode;
			this.Users.P2PServer = this.Server;
			this.Users.Initialize();
			UserOnlineChecker checker = new UserOnlineChecker();
			checker.SetUserManager(this.Users);
			EventFilter filter = new EventFilter();
			MessageHandlerBase channel = new MessageHandlerBase();
			channel.SetUserManager(this.Users);
			channel.SetEventFilter(filter);
			channel.SetConnectionServer(this.Server);
			UserSessionHandler logon = new UserSessionHandler { MessageTypes = this.Basic, Serializer = this.Codec, UserManager = this.Users, MessageChannel = channel, Authenticator = authenticator(this.Users), OnlineChecker = checker };
			logon.UserEndPointReported += (user, endPoint) => this.Server.BindUserToEndPoint(endPoint, user);
			logon.Initialize();
			this.Customizer.SetMessageSerializer(this.Codec);
			this.Customizer.SetRequestHandler(host);
			this.Customizer.SetMessageTypes(this.Customize);
			this.Customizer.SetSender(channel);
			this.Customizer.SetUserConnections(this.Users);
			this.Customizer.SetUserOnlineChecker(checker);
			this.Customizer.Initialize(ChannelState.ServerSide, 2);
			this.GroupService.MessageTypeRoom = this.Groups;
			this.GroupService.Serializer = this.Codec;
			this.GroupService.UserManager = this.Users;
			this.GroupService.ConnectionManager = checker;
			this.GroupService.ChannelHandler = channel;
			this.GroupService.Initialize();
			P2PMessageHandler p2p = new P2PMessageHandler();
			p2p.SetMessageTypes(this.P2P);
			p2p.SetSerializer(this.Codec);
			p2p.SetMessageChannel(channel);
			p2p.SetUserManager(this.Users);
			p2p.SetOnlineChecker(checker);
			p2p.SetLogger(new ESBasic.Loggers.EmptyAgileLogger());
			this.MediaEngine.SetMessageTypes(this.Contacts);
			this.MediaEngine.SetSerializer(this.Codec);
			this.MediaEngine.SetMessageChannel(channel);
			this.MediaEngine.SetUserManager(this.Users);
			this.MediaEngine.SetUserRegistry(contacts);
			this.MediaEngine.SetOnlineChecker(checker);
			this.MediaEngine.Initialize();
			// The server's file transfer (the courseware files' way), as ChatClient.Initialize builds it.
			SOLTADEX.Communication.Plus.Application.FileTransfering.FileMessageTypeRoom fileTypes = new SOLTADEX.Communication.Plus.Application.FileTransfering.FileMessageTypeRoom();
			fileTypes.Initialize();
			FileTransferCore.FileTransferManager core = new FileTransferCore.FileTransferManager();
			core.TTL4ResumedFileItem = 600;
			FileTransfer.FileTransferManager sending = new FileTransfer.FileTransferManager();
			sending.SetSender(channel);
			sending.SetOptions(this.Codec);
			sending.SetTransferPriority(1048576);
			sending.SetPathResolver(new global::ChunkFactory(2048));
			sending.Initialize(Localization.ResourceCipher.ReadEmbeddedString(23612), fileTypes.FilePackageData);
			this.Files = new App.Discovery.DiscoveryBroadcaster(0);
			this.Files.SetTransferManager(sending);
			this.Files.SetFileMessageTypes(fileTypes);
			this.Files.SetCoreTransferManager(core);
			this.Files.SetSerializer(this.Codec);
			this.Files.SetMessageChannel(channel);
			this.Files.SetRootPath(Localization.ResourceCipher.ReadEmbeddedString(23612));
			ClientNetwork.MessageRouter router = new ClientNetwork.MessageRouter();
			router.SetMessageTypes(fileTypes);
			router.Channel = channel;
			router.SetMessageParser(this.Codec);
			router.SetTransferManager(sending);
			router.SetCoreTransferManager(core);
			router.SetRequestDispatcher(this.Files);
			ChainedDispatcher dispatcher = new ChainedDispatcher(new ProcessorPipeline(new CachedProcessorResolver(new IMessageHandler[] { logon, this.Customizer, router, p2p, this.MediaEngine, this.GroupService }), true), filter);
			this.Server.SetRemoteAddress("127.0.0.1");
			this.Server.SetMaxRetries(0);
			this.Server.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
			this.Server.SetCompressor(this.Codec);
			this.Server.SetDispatcher(dispatcher);
			this.Server.Initialize();
		}

		// MultimediaServer2 as its constructor builds it over the engine (its contacts registry, then the lines
		// after the engine's Initialize, which stops the real constructor at the build-date check); 009's
		// CustomizeInfoHandler joined to it as Program joins it.
		internal static App.MultimediaServer.MultimediaServer2 ServerBehindTheCheck(LoopbackEngine engine, ChatSessionHandler chat, CoursewareTransferHandler courseware = null, PaintRelay.PaintSessionHandler paint = null)
		{
			App.MultimediaServer.MultimediaServer2 server = (App.MultimediaServer.MultimediaServer2)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(App.MultimediaServer.MultimediaServer2));
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			foreach (var field in new Dictionary<string, object> { { "chatHost", engine }, { "chatSessionHandler", chat }, { "infoTypes", types } })
			{
				typeof(App.MultimediaServer.MultimediaServer2).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, field.Value);
			}
			Func<Type, string, Delegate> on = (type, name) => typeof(App.MultimediaServer.MultimediaServer2).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(type, server);
			engine.Users.SomeOneConnected += (ESBasic.CbGeneric<UserData>)on(typeof(ESBasic.CbGeneric<UserData>), "OnUserConnected");
			engine.Users.SomeOneDisconnected += (ESBasic.CbGeneric<UserData, DisconnectReason>)on(typeof(ESBasic.CbGeneric<UserData, DisconnectReason>), "OnUserDisconnected");
			App.Relations.RelationIndex relations = new App.Relations.RelationIndex();
			engine.SetActiveCredential(new Chat.Delivery.ChatAdapter(engine.GetRoomManager(), relations));
			chat.Initialize(engine, types, new SOLTADEXConfiguration(), relations, engine.GetRoomManager(), null);
			if (courseware != null)
			{
				courseware.BindSession(engine);
				SOLTADEX.Paint.WBBroadcastTypes broadcastTypes = new SOLTADEX.Paint.WBBroadcastTypes();
				PaintCache.WorkManager works = new PaintCache.WorkManager(System.Drawing.Size.Empty, types, engine.GroupService, broadcastTypes, courseware);
				paint.Init(types.GetWhiteboardWork, broadcastTypes, works, engine.GroupService, engine.Customizer);
				foreach (var field in new Dictionary<string, object> { { "coursewareTransferHandler", courseware }, { "workManager", works }, { "broadcastTypes", broadcastTypes } })
				{
					typeof(App.MultimediaServer.MultimediaServer2).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, field.Value);
				}
			}
			chat.CustomMessageReceived += (ESBasic.CbGeneric<string, int, byte[], string>)on(typeof(ESBasic.CbGeneric<string, int, byte[], string>), "OnCustomizedMessageReceived");
			chat.ChatGroupJoined += (ESBasic.CbGeneric<ChatType, string, string>)on(typeof(ESBasic.CbGeneric<ChatType, string, string>), "OnSomeoneJoinChatGroup");
			engine.Customizer.AddRelayHandler((ESBasic.CbGeneric<Messaging.Envelope>)on(typeof(ESBasic.CbGeneric<Messaging.Envelope>), "OnPostFailed"));
			return server;
		}

		// 009's server on loopback as its Program joins it, behind the build-date check: MultimediaServer2 over
		// the engine (verifying with the default verifier, its courseware folder a fresh one) and 009's
		// CustomizeInfoHandler on it.
		internal static LoopbackEngine Conference()
		{
			ChatSessionHandler chat = new ChatSessionHandler();
			CoursewareTransferHandler courseware = new CoursewareTransferHandler { TransferTypes = new SOLTADEX.CoursewareTransfer.CoursewareTransferTypes(), LocalDirectory = Path.Combine(Path.GetTempPath(), "cw-" + Guid.NewGuid().ToString("N")) };
			PaintRelay.PaintSessionHandler paint = new PaintRelay.PaintSessionHandler();
			LoopbackEngine engine = new LoopbackEngine(new CompositeConnectionHost(chat, courseware, paint), users =>
			{
				App.Authentication.UserVerifierAdapter authenticator = new App.Authentication.UserVerifierAdapter();
				authenticator.Initialize(null, users, new ESBasic.Loggers.EmptyAgileLogger());
				return authenticator;
			}, ServerMode.ReplaceOld);
			new GALREDEX.ServerLinux.CustomizeInfoHandler().Initialize(ServerBehindTheCheck(engine, chat, courseware, paint));
			engine.coursewares = courseware.LocalDirectory;
			return engine;
		}

		// As ChatClient's: the contacts registry its contacts controller asks.
		public void SetActiveCredential(IUserRegistry value)
		{
			this.contacts = value;
			this.MediaEngine.SetUserRegistry(value);
		}

		public int Port { get { return this.Server.Port; } }
		public void Close() { this.Dispose(); }
		public IInformationService GetProtocolHandler() { return this.Customizer; }
		public IUserManager GetConnectionInfo() { return this.Users; }
		public IBroadcastHub GetRoomManager() { return this.GroupService; }
		// As ChatClient: the contacts controller is shown only when a contacts registry was given.
		public IMediaEngine GetAuthenticator() { return this.contacts == null ? null : this.MediaEngine; }
		public App.Discovery.IDiscoveryService GetDataSender() { return this.Files; }
		public void SendSessionPacket(IContentProcessor contentProcessor, IUserOnlineService userOnlineService) { }

		private string coursewares;

		public void Dispose()
		{
			this.Server.Dispose();
			this.Users.Dispose();
			if (this.coursewares != null && Directory.Exists(this.coursewares))
			{
				Directory.Delete(this.coursewares, true);
			}
		}
	}

	// A client speaking the engine's protocol through the project's own codec, over loopback.
	internal class LoopbackClient : IDisposable
	{
		internal static string ClientType { get { return Resources.ResourceStringDecoder.DecodeResourceString(6310); } }

		private LoopbackEngine engine;
		private TcpClient tcp = new TcpClient();
		public string UserID;

		public LoopbackClient(LoopbackEngine engine, string userID)
		{
			this.engine = engine;
			this.UserID = userID;
			this.tcp.ReceiveTimeout = 5000;
			this.tcp.Connect(IPAddress.Loopback, engine.Server.Port);
		}

		public IPEndPoint Local { get { return (IPEndPoint)this.tcp.Client.LocalEndPoint; } }

		public int ReceiveTimeout { set { this.tcp.ReceiveTimeout = value; } }

		public void Send<T>(int type, T body, string dest = null)
		{
			this.Send(this.engine.Codec.CreateMessage<T>(this.UserID, type, body, dest).ToBytes());
		}

		public void Send(byte[] bytes)
		{
			this.tcp.GetStream().Write(bytes, 0, bytes.Length);
		}

		public Message Receive()
		{
			byte[] head = NetworkUtil.ReadExactBytes(this.tcp.GetStream(), BeaconMessageType.FixedSize);
			BeaconMessageType header = BeaconMessageType.Parse(head, 0);
			byte[] body = header.GetBodyLength() > 0 ? NetworkUtil.ReadExactBytes(this.tcp.GetStream(), header.GetBodyLength()) : null;
			return new MessageBuffer(header, body, 0, null);
		}

		public ResLogonContract Logon(string password)
		{
			this.Send(this.engine.Basic.Logon, new ReqLogonContract(password, this.UserID, ClientType));
			Message reply = this.Receive();
			Assert.Equal(this.engine.Basic.Logon, reply.Header.MessageType);
			return this.engine.Codec.ParseBody<ResLogonContract>(reply);
		}

		public bool HasData(int milliseconds)
		{
			return this.tcp.Client.Poll(milliseconds * 1000, SelectMode.SelectRead);
		}

		public void Dispose()
		{
			this.tcp.Close();
		}
	}

	// Behind the server's client check: the client holds no product key, so test code alone hands it the
	// product's token (#6310), as LoopbackClient sends it, and takes it back at the end. The key is the
	// process's, so the tests that use it run in the "Client app" collection, alone.
	internal class ProductToken : IDisposable
	{
		public ProductToken()
		{
			Licensing2.LicenseChecker.GetInstance().SetAuthorizedUser(null, LoopbackClient.ClientType);
		}

		public void Dispose()
		{
			Licensing2.LicenseChecker.GetInstance().SetAuthorizedUser(null, null);
		}
	}
}
