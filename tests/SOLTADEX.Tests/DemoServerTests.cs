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
using Messaging;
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
using UserSessions;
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

		// The loopback engine (as ChatClient.Initialize wires it) behind the framework's names, with the demo's
		// handlers.
		private class Demo : LoopbackEngine
		{
			public DefaultContactsManager ContactsManager;
			public IContactsController ContactsController;
			public IUserManager UserManager;
			public BlockingCollection<string> Events = new BlockingCollection<string>();

			public Demo(IBasicHandler basicHandler, ICustomizeHandler customizeHandler, ServerMode mode)
				: this(basicHandler, customizeHandler, mode, new DefaultContactsManager())
			{
			}

			private Demo(IBasicHandler basicHandler, ICustomizeHandler customizeHandler, ServerMode mode, DefaultContactsManager contactsManager)
				: base(new CustomizeHandlerHost(customizeHandler), users => new BasicHandlerAuthenticator(basicHandler), mode, contactsManager.Registry)
			{
				// The demo's subscriptions, through the framework's names, as its Main makes them.
				this.UserManager = new UserManagerOfEngine(this.Users);
				this.UserManager.SomeOneConnected += ProgramHandler<ESBasic.CbGeneric<UserData>>("UserManager_SomeOneConnected");
				this.UserManager.SomeOneDisconnected += ProgramHandler<ESBasic.CbGeneric<UserData, DisconnectReason>>("UserManager_SomeOneDisconnected");
				this.Customizer.MessageReceived += ProgramHandler<ESBasic.CbGeneric<string, int, byte[], string>>("RapidServerEngine_MessageReceived");
				this.UserManager.SomeOneConnected += u => this.Events.Add("connected " + u.UserID);
				this.UserManager.SomeOneDisconnected += (u, r) => this.Events.Add("disconnected " + u.UserID + " " + r.ToString());
				this.Customizer.MessageReceived += (source, type, info, tag) => this.Events.Add("received " + source + " " + type + " " + BitConverter.ToString(info) + " " + tag);
				this.ContactsManager = contactsManager;
				this.ContactsManager.UserManager = this.UserManager;
				this.ContactsController = new ContactsControllerOfEngine(this.MediaEngine);
			}

			public string NextEvent()
			{
				string e;
				Assert.True(this.Events.TryTake(out e, 5000), "no event within 5 s");
				return e;
			}
		}

		private class Client : LoopbackClient
		{
			public Client(Demo demo, string userID) : base(demo, userID)
			{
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
				Assert.Equal(demo.Contacts.ContactsConnectedNotify, online.Header.MessageType);
				Assert.Equal("bob", demo.Codec.ParseBody<UserContract>(online).UserID);
				bob.Dispose();
				Message offline = alice.Receive();
				Assert.Equal(demo.Contacts.ContactsOfflineNotify, offline.Header.MessageType);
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
