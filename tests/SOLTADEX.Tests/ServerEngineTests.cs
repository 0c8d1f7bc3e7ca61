using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Abstractions;
using App.Authentication;
using App.P2PMessaging;
using Authentication;
using DynamicGroupServer;
using EventFilters;
using InformationHandling;
using ItemProviders;
using Messaging.Handlers;
using Messaging;
using MessageDispatch;
using ProcessorCaching;
using Resources;
using Session.Gateway;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using ContactsApi = SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Server;
using StateModels;
using Streaming.Transport;
using UserRegistry;
using UserSessions;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server engine under 009: logon verification, customised-information routing, users, transport.
	public class ServerEngineTests
	{
		private class Verifier : IUserVerifier
		{
			public bool VerifyUser(string userID, string password) { return password == "pw"; }
		}

		private class Handler : IConnectionHost, IRequestHandler
		{
			public int Type;
			public List<string> Seen = new List<string>();
			public bool CanHandle(int informationType) { return informationType == this.Type; }
			public void HandleInformation(string sourceID, int informationType, byte[] info) { this.Seen.Add(sourceID + ":" + informationType + ":" + info.Length); }
			public byte[] HandleQuery(string sourceID, int informationType, byte[] info) { return new byte[] { (byte)this.Type }; }
		}

		[Fact]
		public void TheVerifierChainAcceptsTheRightPasswordAndRefusesOthers()
		{
			UserVerifierAdapter adapter = new UserVerifierAdapter();
			adapter.Initialize(new Verifier(), null, null);
			string cause;
			Assert.True(adapter.VerifyUser(LoopbackClient.ClientType, "u1", "pw", out cause));
			Assert.Null(cause);
			Assert.False(adapter.VerifyUser(LoopbackClient.ClientType, "u1", "bad", out cause));
			Assert.Equal(ResourceStringDecoder.DecodeResourceString(19960), cause);
			// A client type without the expected prefix is refused before the verifier is asked.
			Assert.False(adapter.VerifyUser("other", "u1", "pw", out cause));
			Assert.Equal(ResourceStringDecoder.DecodeResourceString(19846), cause);
			// No verifier given: the default one lets everyone in.
			adapter.Initialize(null, null, null);
			Assert.True(adapter.VerifyUser(LoopbackClient.ClientType, "u1", "anything", out cause));
		}

		[Fact]
		public void TheCompositeHandsEachTypeToTheFirstHandlerThatClaimsIt()
		{
			Handler a = new Handler { Type = 340 };
			Handler b = new Handler { Type = 321 };
			CompositeConnectionHost host = new CompositeConnectionHost(a, b);
			host.HandleInformation("u1", 340, new byte[3]);
			host.HandleInformation("u1", 999, new byte[1]);
			Assert.Equal(new[] { "u1:340:3" }, a.Seen);
			Assert.Empty(b.Seen);
			Assert.Equal(new byte[] { 65 }, host.HandleQuery("u2", 321, new byte[0]));
			Assert.Null(host.HandleQuery("u2", 999, new byte[0]));
		}
	
		// The loopback engine (as ChatClient.Initialize wires it) with its users' comings and goings recorded.
		private class Engine : LoopbackEngine
		{
			public BlockingCollection<string> Events = new BlockingCollection<string>();

			public Engine(IConnectionHost host, IUserVerifier verifier, ServerMode mode, IUserRegistry contacts = null)
				: base(host, users => Authenticator(verifier, users), mode, contacts)
			{
				this.Users.SomeOneConnected += u => this.Events.Add("connected " + u.UserID);
				this.Users.SomeOneDisconnected += (u, r) => this.Events.Add("disconnected " + u.UserID + " " + r);
			}

			private static IAuthenticator Authenticator(IUserVerifier verifier, IUserManager users)
			{
				UserVerifierAdapter authenticator = new UserVerifierAdapter();
				authenticator.Initialize(verifier, users, null);
				return authenticator;
			}

			public string NextEvent()
			{
				string e;
				Assert.True(this.Events.TryTake(out e, 5000), "no user event within 5 s");
				return e;
			}
		}

		private class Client : LoopbackClient
		{
			public Client(Engine engine, string userID) : base(engine, userID)
			{
			}
		}

		[Fact]
		public void ALogonAnnouncesTheUserAndClosingTheConnectionTakesHimOff()
		{
			using (Engine engine = new Engine(new Handler(), new Verifier(), ServerMode.ReplaceOld))
			{
				Client client = new Client(engine, "alice");
				ResLogonContract result = client.Logon("pw");
				Assert.Equal(LogonResult.Succeed, result.LogonResult);
				Assert.Equal("connected alice", engine.NextEvent());
				Assert.True(engine.Users.IsUserOnLine("alice"));
				// Messages read just before the close are not handled once the session is closed.
				for (int i = 0; i < 5; i++)
				{
					client.Send<byte[]>(engine.Basic.HeartBeat, null);
				}
				client.Dispose();
				Assert.Equal("disconnected alice NetworkInterrupted", engine.NextEvent());
				string again;
				Assert.False(engine.Events.TryTake(out again, 500), again);
				Assert.False(engine.Users.IsUserOnLine("alice"));
			}
		}

		[Fact]
		public void AUsersContactsHearHimComeAndGoAndGetTheContactsAndGroupBroadcastsFromTheRegistry()
		{
			OnlineUsers.OnlineUserService registry = new OnlineUsers.OnlineUserService();
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld, registry))
			using (Client ann = new Client(engine, "ann"))
			{
				registry.SetUserSource(engine.Users);
				engine.MediaEngine.ContactsConnectedNotifyEnabled = engine.MediaEngine.ContactsDisconnectedNotifyEnabled = true;
				ann.Logon("x");
				Client ben = new Client(engine, "ben");
				ben.Logon("x");
				Message notice = ann.Receive();
				Assert.Equal(engine.Contacts.ContactsConnectedNotify, notice.Header.MessageType);
				Assert.Equal("ben", engine.Codec.ParseBody<ContactsApi.UserContract>(notice).UserID);

				ann.Send(engine.Contacts.GetContracts, new ContactsApi.ReqContactsContract(true, null));
				Message reply = ann.Receive();
				Assert.Equal(engine.Contacts.GetContracts, reply.Header.MessageType);
				Assert.Equal(new[] { "ann", "ben" }, engine.Codec.ParseBody<ContactsApi.ResContactsContract>(reply).UserList.OrderBy(u => u));

				ben.Send(engine.Contacts.BroadcastByServer, new BinaryInformationContract(7, new byte[] { 1 }), "#111");
				Message relayed = ann.Receive();
				Assert.Equal(engine.Contacts.BroadcastByServer, relayed.Header.MessageType);
				Assert.Equal("ben", relayed.Header.UserID);
				Assert.Equal("#111", relayed.Header.DestUserID);

				ben.Dispose();
				notice = ann.Receive();
				Assert.Equal(engine.Contacts.ContactsOfflineNotify, notice.Header.MessageType);
				Assert.Equal("ben", engine.Codec.ParseBody<ContactsApi.UserContract>(notice).UserID);
			}
		}

		[Fact]
		public void ARefusedLogonGetsTheRefusalAndNoUserIsAnnounced()
		{
			using (Engine engine = new Engine(new Handler(), new Verifier(), ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "bob"))
			{
				ResLogonContract result = client.Logon("wrong");
				Assert.Equal(LogonResult.Failed, result.LogonResult);
				Assert.Equal(ResourceStringDecoder.DecodeResourceString(19960), result.FailureCause);
				Assert.Equal(0, engine.Users.UserCount);
			}
		}

		private class Recorder : IConnectionHost, IRequestHandler
		{
			public BlockingCollection<string> Seen = new BlockingCollection<string>();
			public bool CanHandle(int informationType) { return informationType == 340; }
			public void HandleInformation(string sourceID, int informationType, byte[] info) { this.Seen.Add(sourceID + " " + informationType + " " + BitConverter.ToString(info)); }
			public byte[] HandleQuery(string sourceID, int informationType, byte[] info) { return new byte[] { info[0], (byte)(info[0] + 1) }; }
		}

		[Fact]
		public void CustomisedInformationReachesTheHandlerThatClaimsItsTypeAndAQueryIsAnswered()
		{
			Recorder recorder = new Recorder();
			using (Engine engine = new Engine(new CompositeConnectionHost(new Handler { Type = 1 }, recorder), null, ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "carol"))
			{
				Assert.Equal(LogonResult.Succeed, client.Logon("any").LogonResult);
				client.Send(engine.Customize.InformationBySend, new BinaryInformationContract(340, new byte[] { 7, 8 }));
				string seen;
				Assert.True(recorder.Seen.TryTake(out seen, 5000));
				Assert.Equal("carol 340 07-08", seen);

				client.Send(engine.Customize.Request, new BinaryInformationContract(340, new byte[] { 41 }));
				Message reply = client.Receive();
				Assert.Equal(engine.Customize.Response, reply.Header.MessageType);
				Assert.Equal("carol", reply.Header.DestUserID);
				Assert.Equal(new byte[] { 41, 42 }, engine.Codec.ParseBody<BinaryInformationContract>(reply).Content);
			}
		}

		[Fact]
		public void InformationToAnOfflineUserComesBackAsTheRelayEnvelope()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "dave"))
			{
				BlockingCollection<Envelope> failed = new BlockingCollection<Envelope>();
				engine.Customizer.AddRelayHandler(e => failed.Add(e));
				client.Logon("x");
				client.Send(engine.Customize.InformationBySend, new BinaryInformationContract(340, new byte[] { 5 }), "erin");
				Envelope envelope;
				Assert.True(failed.TryTake(out envelope, 5000));
				Assert.Equal("dave", envelope.GetLabel());
				Assert.Equal("erin", envelope.DestID);
				Assert.Equal(340, envelope.GetRetryCount());
				Assert.Equal(new byte[] { 5 }, envelope.GetPayload());
			}
		}

		[Fact]
		public void ABlobQueryToAnOfflineUserIsDroppedLikeTheOtherBlobFragments()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "dave"))
			{
				BlockingCollection<Envelope> failed = new BlockingCollection<Envelope>();
				engine.Customizer.AddRelayHandler(e => failed.Add(e));
				client.Logon("x");
				client.Send(engine.Customize.BlobQuery, new BlobFragmentContract(1, 340, 0, new byte[] { 4 }, true), "erin");
				client.Send(engine.Customize.InformationBySend, new BinaryInformationContract(341, new byte[] { 5 }), "erin");
				Envelope envelope;
				Assert.True(failed.TryTake(out envelope, 5000));
				Assert.Equal(341, envelope.GetRetryCount());
				Assert.False(failed.TryTake(out envelope, 200));
			}
		}

		[Fact]
		public void InformationTheServerSendsReachesTheUserFromTheServersOwnID()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "hal"))
			{
				client.Logon("x");
				engine.Customizer.Send("hal", 340, new byte[] { 3 });
				Message sent = client.Receive();
				Assert.Equal(engine.Customize.InformationBySend, sent.Header.MessageType);
				Assert.Equal(ResourceStringDecoder.DecodeResourceString(23612), sent.Header.UserID);
				Assert.Equal(new byte[] { 3 }, engine.Codec.ParseBody<BinaryInformationContract>(sent).Content);
			}
		}

		[Fact]
		public void InformationToAnOnlineUserIsRelayedToHisConnection()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client sender = new Client(engine, "fay"))
			using (Client receiver = new Client(engine, "gus"))
			{
				sender.Logon("x");
				receiver.Logon("x");
				sender.Send(engine.Customize.InformationBySend, new BinaryInformationContract(340, new byte[] { 9 }), "gus");
				Message relayed = receiver.Receive();
				Assert.Equal("fay", relayed.Header.UserID);
				Assert.Equal(new byte[] { 9 }, engine.Codec.ParseBody<BinaryInformationContract>(relayed).Content);
			}
		}

		[Fact]
		public void ALogonOfTheSameUserReplacesTheOldOneInReplaceOldModeAndIsRefusedOtherwise()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client first = new Client(engine, "hal"))
			using (Client second = new Client(engine, "hal"))
			{
				first.Logon("x");
				Assert.Equal("connected hal", engine.NextEvent());
				IPEndPoint old = engine.Users.GetUserAddress("hal");
				second.Logon("x");
				Assert.Equal("disconnected hal BeingPushedOut", engine.NextEvent());
				Assert.Equal("connected hal", engine.NextEvent());
				Assert.NotEqual(old, engine.Users.GetUserAddress("hal"));
			}
			using (Engine engine = new Engine(new Handler(), null, ServerMode.IgnoreNew))
			using (Client first = new Client(engine, "ida"))
			using (Client second = new Client(engine, "ida"))
			{
				first.Logon("x");
				Assert.Equal("connected ida", engine.NextEvent());
				IPEndPoint old = engine.Users.GetUserAddress("ida");
				// The user manager closes the new connection before its logon reply goes out.
				Assert.Throws<System.IO.IOException>(() => second.Logon("x"));
				Assert.Equal(old, engine.Users.GetUserAddress("ida"));
				Assert.Equal(1, engine.Users.UserCount);
			}
		}

		[Fact]
		public void TheTransportRefusesToStartAgainWithoutAVerifiedLicence()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			{
				Exception ex = Assert.Throws<Exception>(() => engine.Server.Initialize());
				Assert.Equal(Localization.ResourceCipher.ReadEmbeddedString(43540), ex.Message);
			}
		}
	
		[Fact]
		public void AGroupBroadcastReachesTheOtherMembersWhoHearOfJoinsAndOfflineGroupmates()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client ann = new Client(engine, "ann"))
			{
				Client ben = new Client(engine, "ben");
				ann.Logon("x");
				ben.Logon("x");
				BlockingCollection<string> heard = new BlockingCollection<string>();
				engine.GroupService.BroadcastReceived += (from, group, type, content, tag) => heard.Add(from + " " + group + " " + type + " " + tag);
				ann.Send(engine.Groups.JoinGroup, new GroupContract { GroupID = "g1" });
				Assert.True(SpinWait.SpinUntil(() => engine.GroupService.GetGroupsOfUser("ann").Count == 1, 5000));
				ben.Send(engine.Groups.JoinGroup, new GroupContract { GroupID = "g1" });
				Message joined = ann.Receive();
				Assert.Equal(engine.Groups.SomeoneJoinGroupNotify, joined.Header.MessageType);
				Assert.Equal("ben", engine.Codec.ParseBody<GroupNotifyContract>(joined).UserID);

				ben.Send(engine.Groups.Broadcast, new BroadcastContract2("g1", 77, new byte[] { 1, 2 }, "t"));
				Message broadcast = ann.Receive();
				Assert.Equal(engine.Groups.Broadcast, broadcast.Header.MessageType);
				Assert.Equal(new byte[] { 1, 2 }, engine.Codec.ParseBody<BroadcastContract2>(broadcast).Content);
				string e;
				Assert.True(heard.TryTake(out e, 5000));
				Assert.Equal("ben g1 77 t", e);

				ben.Dispose();
				Message offline = ann.Receive();
				Assert.Equal(engine.Groups.GroupmateOfflineNotify, offline.Header.MessageType);
				Assert.Equal(new[] { "g1" }, engine.GroupService.GetGroupsOfUser("ann").ToArray());
			}
		}

		[Fact]
		public void AnUnknownGroupIsAnsweredWithNoInformationAndALastMemberLeavingAMarkedGroupSparesTheOthers()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client ann = new Client(engine, "ann"))
			using (Client ben = new Client(engine, "ben"))
			{
				ann.Logon("x");
				ben.Logon("x");
				ann.Send(engine.Groups.GetGroupInfomation, new GroupContract { GroupID = "none" });
				Message info = ann.Receive();
				Assert.Equal(engine.Groups.GetGroupInfomation, info.Header.MessageType);
				Assert.Null(engine.Codec.ParseBody<GroupInformation>(info));

				// ann alone in g2, with ben in g3; both groups marked, so a disconnect takes her out of each.
				ann.Send(engine.Groups.JoinGroup, new GroupContract { GroupID = "g2" });
				Assert.True(SpinWait.SpinUntil(() => engine.GroupService.GetJoinedGroups("ann").Count == 1, 5000));
				ann.Send(engine.Groups.JoinGroup, new GroupContract { GroupID = "g3" });
				Assert.True(SpinWait.SpinUntil(() => engine.GroupService.GetJoinedGroups("ann").Count == 2, 5000));
				ben.Send(engine.Groups.JoinGroup, new GroupContract { GroupID = "g3" });
				Assert.Equal(engine.Groups.SomeoneJoinGroupNotify, ann.Receive().Header.MessageType);
				engine.GroupService.SetGroupMuted("g2", true);
				engine.GroupService.SetGroupMuted("g3", true);
				ann.Dispose();
				Assert.Equal(engine.Groups.GroupmateOfflineNotify, ben.Receive().Header.MessageType);
				Message quit = ben.Receive();
				Assert.Equal(engine.Groups.SomeoneQuitGroupNotify, quit.Header.MessageType);
				Assert.Equal("g3", engine.Codec.ParseBody<GroupNotifyContract>(quit).GroupID);
			}
		}
	
		[Fact]
		public void TheP2PHandlerKeepsAUsersP2PAddressForOthersAndTellsHimHisPublicEndPoint()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client jo = new Client(engine, "jo"))
			using (Client kim = new Client(engine, "kim"))
			{
				jo.Logon("x");
				kim.Logon("x");
				jo.Send(engine.P2P.P2PLogon, new P2PLogonContract { P2PAddress = new P2PAddress("127.0.0.1", "127.0.0.1", 1, 2, 3, 4) });
				Assert.True(SpinWait.SpinUntil(() => engine.Users.GetUserData("jo").P2PAddress != null, 5000));

				kim.Send(engine.P2P.ReqUserData, new ReqUserDataContract { FriendID = "jo" });
				ResUserDataContract data = engine.Codec.ParseBody<ResUserDataContract>(kim.Receive());
				Assert.Equal("jo", data.UserID);
				Assert.Equal(4, data.P2PAddress.PublicUdpPort);

				kim.Send<ContactMessage>(engine.P2P.GetMyPublicIPE, null);
				PublicIPEResponseContract ipe = engine.Codec.ParseBody<PublicIPEResponseContract>(kim.Receive());
				Assert.Equal("127.0.0.1", ipe.IP);
				Assert.Equal(kim.Local.Port, ipe.PublicPort);
			}
		}
	
		[Fact]
		public void BlobFragmentsAreJoinedBeforeTheHandlerSeesThem()
		{
			Recorder recorder = new Recorder();
			using (Engine engine = new Engine(recorder, null, ServerMode.ReplaceOld))
			using (Client client = new Client(engine, "lou"))
			{
				client.Logon("x");
				client.Send(engine.Customize.BlobInformation, new BlobFragmentContract(1, 340, 0, new byte[] { 1, 2 }, false));
				client.Send(engine.Customize.BlobInformation, new BlobFragmentContract(1, 340, 1, new byte[] { 3 }, true));
				string seen;
				Assert.True(recorder.Seen.TryTake(out seen, 5000));
				Assert.Equal("lou 340 01-02-03", seen);
			}
		}

		[Fact]
		public void TheLogonControllerAnswersWhoIsOnline()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client max = new Client(engine, "max"))
			using (Client ned = new Client(engine, "ned"))
			{
				max.Logon("x");
				ned.Logon("x");
				max.Send(engine.Basic.QueryOnline, new QueryOnlineContract { UserID = "ned" });
				Assert.True(engine.Codec.ParseBody<ResOnlineContract>(max.Receive()).Online);
				max.Send(engine.Basic.QueryOnline, new QueryOnlineContract { UserID = "zoe" });
				Assert.False(engine.Codec.ParseBody<ResOnlineContract>(max.Receive()).Online);
				max.Send(engine.Basic.GetAllOnlineUsers, new ContactMessage());
				List<string> users = engine.Codec.ParseBody<ResUsersContract>(max.Receive()).UserList;
				users.Sort();
				Assert.Equal(new[] { "max", "ned" }, users.ToArray());
			}
		}
	
		[Fact]
		public void TheHeartBeatCheckerReportsOnlyUsersSilentLongerThanTheSurviveSpan()
		{
			HeartBeatChecker checker = new HeartBeatChecker { DetectSpanInSecs = 1, SurviveSpanInSecs = 1 };
			BlockingCollection<string> timedOut = new BlockingCollection<string>();
			checker.SomeOneTimeOuted += timedOut.Add;
			checker.Initialize();
			try
			{
				checker.RegisterOrActivate("quiet");
				checker.RegisterOrActivate("busy");
				checker.RegisterOrActivate("gone");
				checker.Unregister("gone");
				DateTime end = DateTime.Now.AddSeconds(2.5);
				while (DateTime.Now < end)
				{
					checker.RegisterOrActivate("busy");
					Thread.Sleep(200);
				}
				string user;
				Assert.True(timedOut.TryTake(out user, 1000));
				Assert.Equal("quiet", user);
				Assert.False(timedOut.TryTake(out user, 100));
			}
			finally
			{
				checker.Stop();
			}
		}
	
		[Fact]
		public void AKickedOutUserIsToldAndTakenOff()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client oz = new Client(engine, "oz"))
			using (Client pat = new Client(engine, "pat"))
			{
				oz.Logon("x");
				pat.Logon("x");
				Assert.Equal("connected oz", engine.NextEvent());
				Assert.Equal("connected pat", engine.NextEvent());
				oz.Send(engine.Basic.KickOut, new KickOutContract { UserBeKickedOut = "pat" });
				Message notify = pat.Receive();
				Assert.Equal(engine.Basic.BeingKickedOutNotify, notify.Header.MessageType);
				Assert.Equal("oz", notify.Header.UserID);
				Assert.Equal("disconnected pat BeingPushedOut", engine.NextEvent());
				Assert.Throws<System.IO.IOException>(() => pat.Receive());
				Assert.True(engine.Users.IsUserOnLine("oz"));
			}
		}
	
		private class OfflineProcessor : IContentProcessor
		{
			public BlockingCollection<string> Seen = new BlockingCollection<string>();
			public void ProcessInformation(string sourceID, string destID, int informationType, byte[] info) { this.Seen.Add(sourceID + ">" + destID + " " + informationType); }
			public byte[] ProcessQuery(string sourceID, string destID, int informationType, byte[] query) { return new byte[] { 99 }; }
		}

		[Fact]
		public void AQueryToAnOfflineUserIsAnsweredByTheContentProcessorAndAQueryBetweenUsersIsRelayedBothWays()
		{
			using (Engine engine = new Engine(new Handler(), null, ServerMode.ReplaceOld))
			using (Client quin = new Client(engine, "quin"))
			using (Client rex = new Client(engine, "rex"))
			{
				OfflineProcessor processor = new OfflineProcessor();
				engine.Customizer.SetContentProcessor(processor);
				quin.Logon("x");
				rex.Logon("x");

				quin.Send(engine.Customize.InformationBySend, new BinaryInformationContract(340, new byte[] { 1 }), "cam1");
				string seen;
				Assert.True(processor.Seen.TryTake(out seen, 5000));
				Assert.Equal("quin>cam1 340", seen);
				quin.Send(engine.Customize.Request, new BinaryInformationContract(340, new byte[] { 1 }), "cam1");
				Message answer = quin.Receive();
				Assert.Equal(engine.Customize.Response, answer.Header.MessageType);
				Assert.Equal(new byte[] { 99 }, engine.Codec.ParseBody<BinaryInformationContract>(answer).Content);

				quin.Send(engine.Customize.Request, new BinaryInformationContract(340, new byte[] { 5 }), "rex");
				Message request = rex.Receive();
				Assert.Equal(engine.Customize.Request, request.Header.MessageType);
				Assert.Equal("quin", request.Header.UserID);
				Message reply = engine.Codec.CreateMessage(engine.Codec.CreateResponseHeader(request.Header), new BinaryInformationContract(new byte[] { 6 }));
				reply.Header.MessageType = engine.Customize.Response;
				byte[] bytes = reply.ToBytes();
				rex.Send(bytes);
				Message relayed = quin.Receive();
				Assert.Equal(engine.Customize.Response, relayed.Header.MessageType);
				Assert.Equal(request.Header.MessageID, relayed.Header.MessageID);
				Assert.Equal(new byte[] { 6 }, engine.Codec.ParseBody<BinaryInformationContract>(relayed).Content);
			}
		}
	}
}
