using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ESFramework.NetCore.EntranceDemo.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.Contacts.Server;
using ESPlus.Application.CustomizeInfo;
using EventFilters;
using Messaging.Handlers;
using Messaging6;
using MessageDispatch;
using ProcessorCaching;
using PropertySerialization;
using Session.Gateway;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using StateModels;
using Streaming.Transport;
using UserSessions2;
using UserData = SOLTADEX.Communication.Basic.Server.UserManagement.UserData;
using DisconnectReason = SOLTADEX.Communication.Basic.Server.UserManagement.DisconnectReason;
using Xunit;

namespace SOLTADEX.Tests
{
	// The demo server (001) on the framework's names, which stubs/ESFramework hands on to 004's engine. Its Main stops
	// at the engine's build-date check (ProgramStartTests), so the engine's parts are wired here as
	// ChatClient.Initialize wires them, on an ephemeral loopback port, with the demo's handlers and the lines its
	// Program writes for them.
	public class DemoServerTests
	{
		private static readonly System.IO.StringWriter Output = new System.IO.StringWriter();

		static DemoServerTests()
		{
			Console.SetOut(System.IO.TextWriter.Synchronized(Output));
		}

		private static T ProgramHandler<T>(string name) where T : class
		{
			return typeof(Program).GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).CreateDelegate(typeof(T)) as T;
		}

		private class Demo : IDisposable
		{
			public PacketCodec Codec = new PacketCodec();
			public BasicMessageTypeRoom Basic = new BasicMessageTypeRoom();
			public CustomizeMessageTypeRoom Customize = new CustomizeMessageTypeRoom();
			public AsyncStreamReader Server = new AsyncStreamReader();
			public UserSessionManager Users = new UserSessionManager();
			public MessageDispatcher Customizer = new MessageDispatcher();
			public ContactsMessageTypeRoom ContactsTypes = new ContactsMessageTypeRoom();
			public DefaultContactsManager ContactsManager = new DefaultContactsManager();
			public IContactsController ContactsController;
			public IUserManager UserManager;
			public BlockingCollection<string> Events = new BlockingCollection<string>();

			public Demo(IBasicHandler basicHandler, ICustomizeHandler customizeHandler, ServerMode mode)
			{
				this.Basic.Initialize();
				this.Customize.Initialize();
				this.ContactsTypes.Initialize();
				this.Users.ServerMode = mode;
				this.Users.P2PServer = this.Server;
				this.Users.Initialize();
				// The demo's subscriptions, through the framework's names, as its Main makes them.
				this.UserManager = new UserManagerOfEngine(this.Users);
				this.UserManager.SomeOneConnected += ProgramHandler<ESBasic.CbGeneric<UserData>>("UserManager_SomeOneConnected");
				this.UserManager.SomeOneDisconnected += ProgramHandler<ESBasic.CbGeneric<UserData, DisconnectReason>>("UserManager_SomeOneDisconnected");
				this.Customizer.MessageReceived += ProgramHandler<ESBasic.CbGeneric<string, int, byte[], string>>("RapidServerEngine_MessageReceived");
				this.UserManager.SomeOneConnected += u => this.Events.Add("connected " + u.UserID);
				this.UserManager.SomeOneDisconnected += (u, r) => this.Events.Add("disconnected " + u.UserID + " " + r.ToString());
				this.Customizer.MessageReceived += (source, type, info, tag) => this.Events.Add("received " + source + " " + type + " " + BitConverter.ToString(info) + " " + tag);
				UserOnlineChecker checker = new UserOnlineChecker();
				checker.SetUserManager(this.Users);
				EventFilter filter = new EventFilter();
				MessageHandlerBase channel = new MessageHandlerBase();
				channel.SetUserManager(this.Users);
				channel.SetEventFilter(filter);
				channel.SetConnectionServer(this.Server);
				UserSessionHandler logon = new UserSessionHandler { MessageTypes = this.Basic, Serializer = this.Codec, UserManager = this.Users, MessageChannel = channel, Authenticator = new BasicHandlerAuthenticator(basicHandler), OnlineChecker = checker };
				logon.UserEndPointReported += (user, endPoint) => this.Server.BindUserToEndPoint(endPoint, user);
				logon.Initialize();
				this.Customizer.SetMessageSerializer(this.Codec);
				this.Customizer.SetRequestHandler(new CustomizeHandlerHost(customizeHandler));
				this.Customizer.SetMessageTypes(this.Customize);
				this.Customizer.SetSender(channel);
				this.Customizer.SetUserConnections(this.Users);
				this.Customizer.SetUserOnlineChecker(checker);
				this.Customizer.Initialize(ChannelState.ServerSide, 2);
				this.ContactsManager.UserManager = this.UserManager;
				MediaEngineHandle contactsController = new MediaEngineHandle();
				contactsController.SetMessageTypes(this.ContactsTypes);
				contactsController.SetSerializer(this.Codec);
				contactsController.SetMessageChannel(channel);
				contactsController.SetUserManager(this.Users);
				contactsController.SetUserRegistry(this.ContactsManager.Registry);
				contactsController.SetOnlineChecker(checker);
				contactsController.Initialize();
				this.ContactsController = new ContactsControllerOfEngine(contactsController);
				ChainedDispatcher dispatcher = new ChainedDispatcher(new ProcessorPipeline(new CachedProcessorResolver(new IMessageHandler[] { logon, this.Customizer, contactsController }), true), filter);
				this.Server.SetRemoteAddress("127.0.0.1");
				this.Server.SetMaxRetries(0);
				this.Server.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
				this.Server.SetCompressor(this.Codec);
				this.Server.SetDispatcher(dispatcher);
				this.Server.Initialize();
			}

			public string NextEvent()
			{
				string e;
				Assert.True(this.Events.TryTake(out e, 5000), "no event within 5 s");
				return e;
			}

			public void Dispose()
			{
				this.Server.Dispose();
				this.Users.Dispose();
			}
		}

		private class Client : IDisposable
		{
			private Demo demo;
			private TcpClient tcp = new TcpClient();
			public string UserID;

			public Client(Demo demo, string userID)
			{
				this.demo = demo;
				this.UserID = userID;
				this.tcp.ReceiveTimeout = 5000;
				this.tcp.Connect(IPAddress.Loopback, demo.Server.Port);
			}

			public void Send<T>(int type, T body)
			{
				byte[] bytes = this.demo.Codec.CreateMessage<T>(this.UserID, type, body, null).ToBytes();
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
				this.Send(this.demo.Basic.Logon, new ReqLogonContract(password, this.UserID, ServerEngineTests.ClientType));
				return this.demo.Codec.ParseBody<ResLogonContract>(this.Receive());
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

		private class Refuser : IBasicHandler
		{
			public bool VerifyUser(string systemToken, string userID, string password, out string failureCause)
			{
				failureCause = "refused " + userID;
				return false;
			}
		}

		[Fact]
		public void AUserTheDemosBasicHandlerVerifiesLogsOnAndHisComingAndGoingAreReported()
		{
			using (Demo demo = new Demo(new BasicHandler(), new CustomizeHandler(), ServerMode.ReplaceOld))
			{
				Client client = new Client(demo, "alice");
				Assert.Equal(LogonResult.Succeed, client.Logon("any").LogonResult);
				Assert.Equal("connected alice", demo.NextEvent());
				Assert.Contains("alice已连接！", Output.ToString());
				client.Dispose();
				Assert.Equal("disconnected alice NetworkInterrupted", demo.NextEvent());
				Assert.Contains("alice断开连接！原因：NetworkInterrupted", Output.ToString());
			}
		}

		[Fact]
		public void TheBasicHandlersRefusalReachesTheClientWithItsCause()
		{
			using (Demo demo = new Demo(new Refuser(), new CustomizeHandler(), ServerMode.ReplaceOld))
			using (Client client = new Client(demo, "bob"))
			{
				ResLogonContract result = client.Logon("any");
				Assert.Equal(LogonResult.Failed, result.LogonResult);
				Assert.Equal("refused bob", result.FailureCause);
				Assert.Equal(0, demo.Users.UserCount);
			}
		}

		[Fact]
		public void RelogonModeForceNewLetsASecondLogonPushTheFirstOut()
		{
			using (Demo demo = new Demo(new BasicHandler(), new CustomizeHandler(), ServerMode.IgnoreNew))
			using (Client first = new Client(demo, "hal"))
			using (Client second = new Client(demo, "hal"))
			{
				demo.UserManager.RelogonMode = RelogonMode.ForceNew;
				first.Logon("x");
				Assert.Equal("connected hal", demo.NextEvent());
				Assert.Equal(LogonResult.Succeed, second.Logon("x").LogonResult);
				Assert.Equal("disconnected hal BeingPushedOut", demo.NextEvent());
				Assert.Equal("connected hal", demo.NextEvent());
			}
		}

		[Fact]
		public void ABlobSentByTheRapidEngineIsReceivedWithItsTypeAndTag()
		{
			using (Demo demo = new Demo(new BasicHandler(), new CustomizeHandler(), ServerMode.ReplaceOld))
			using (Client client = new Client(demo, "carol"))
			{
				client.Logon("x");
				Assert.Equal("connected carol", demo.NextEvent());
				byte[] blob = Serializer.GetInstance().Serialize<BlobAndTagContract>(new BlobAndTagContract(new byte[] { 1, 2, 3 }, "t"));
				client.Send(demo.Customize.BlobByRapidEngine, new BlobFragmentContract(1, 77, 0, blob, true));
				Assert.Equal("received carol 77 01-02-03 t", demo.NextEvent());
				Assert.Contains("收到MessageReceived消息号：77", Output.ToString());
			}
		}

		[Fact]
		public void ContactsHearAUserComeAndGoWhileTheSwitchesAreOn()
		{
			using (Demo demo = new Demo(new BasicHandler(), new CustomizeHandler(), ServerMode.ReplaceOld))
			using (Client alice = new Client(demo, "alice"))
			{
				demo.ContactsController.ContactsConnectedNotifyEnabled = true;
				demo.ContactsController.ContactsDisconnectedNotifyEnabled = true;
				alice.Logon("x");
				Client bob = new Client(demo, "bob");
				bob.Logon("x");
				Message online = alice.Receive();
				Assert.Equal(demo.ContactsTypes.ContactsConnectedNotify, online.Header.MessageType);
				Assert.Equal("bob", demo.Codec.ParseBody<UserContract>(online).UserID);
				bob.Dispose();
				Message offline = alice.Receive();
				Assert.Equal(demo.ContactsTypes.ContactsOfflineNotify, offline.Header.MessageType);
				Assert.Equal("bob", demo.Codec.ParseBody<UserContract>(offline).UserID);
				// Switched off, nothing more reaches alice when carol comes.
				demo.ContactsController.ContactsConnectedNotifyEnabled = false;
				using (Client carol = new Client(demo, "carol"))
				{
					carol.Logon("x");
					Assert.Equal(new[] { "alice", "carol" }, demo.ContactsManager.Registry.FindUsers("alice").OrderBy(u => u));
					Assert.False(alice.HasData(300));
				}
			}
		}
	}
}
