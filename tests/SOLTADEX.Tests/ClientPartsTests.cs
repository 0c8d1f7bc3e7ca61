using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using App.Authentication;
using App.DynamicGroups;
using App.P2P;
using ChannelAdapters;
using ContactMessaging;
using ContactsClients;
using DynamicGroupHandlers;
using EventFilters;
using MessageDispatch;
using Messages;
using P2PSessionNetworking;
using ReceiveSessions;
using ResponseQueues;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using UserSessions;
using Xunit;

namespace SOLTADEX.Tests
{
	// Parts of the client engine, wired as DefaultChannel wires them, over the client channel (ClientSocket,
	// ResponseKey, ChannelProxy) against the server on loopback.
	public class ClientPartsTests : IDisposable
	{
		// Stands in for the client's dispatcher (pending): replies go to the response queue, the rest to the handler.
		private class Dispatcher : IMessageDispatcher
		{
			public ResponseKey Responses;
			public IMessageHandler Handler;
			public int[] Replies;

			public Message DispatchMessage(Message message)
			{
				if (Array.IndexOf(this.Replies, message.Header.MessageType) >= 0)
				{
					this.Responses.PushResponse(message);
					return null;
				}
				return this.Handler != null && this.Handler.CanProcess(message.Header.MessageType) ? this.Handler.ProcessMessage(message) : null;
			}
		}

		private LoopbackEngine engine;
		private ReceiveSession socket = new ReceiveSession();
		private ResponseKey responses = new ResponseKey(10, 5);
		private Dispatcher dispatcher = new Dispatcher();
		private ChannelProxy channel;

		public ClientPartsTests()
		{
			// Everyone online is everyone's contact.
			OnlineUsers.OnlineUserService contacts = new OnlineUsers.OnlineUserService();
			this.engine = new LoopbackEngine(null, users => { UserVerifierAdapter a = new UserVerifierAdapter(); a.Initialize(null, users, null); return a; }, ServerMode.ReplaceOld, contacts);
			contacts.SetUserSource(this.engine.Users);
			this.channel = new ChannelProxy(this.responses, new P2PMessageSender(this.socket, new EventFilter(), null));
			this.dispatcher.Responses = this.responses;
		}

		// Connects and logs "ann" on; the handler gets what is not a reply to one of the given types.
		private void Logon(IMessageHandler handler, params int[] replies)
		{
			this.dispatcher.Handler = handler;
			this.dispatcher.Replies = replies;
			this.socket.SetLocalEndPoint(new AgileIPE("127.0.0.1", this.engine.Port));
			this.socket.SetCompressor(this.engine.Codec);
			this.socket.SetDispatcher(this.dispatcher);
			this.socket.Initialize();
			Message logon = this.channel.SendAndAwaitReply(this.engine.Codec.CreateMessage<ReqLogonContract>("ann", this.engine.Basic.Logon, new ReqLogonContract("x", "ann", LoopbackClient.ClientType)), this.engine.Basic.Logon);
			Assert.Equal(LogonResult.Succeed, this.engine.Codec.ParseBody<ResLogonContract>(logon).LogonResult);
		}

		public void Dispose()
		{
			this.socket.Dispose();
			this.responses.Dispose();
			this.engine.Dispose();
		}

		[Fact]
		public void AClientJoinsAGroupAndHearsAnotherMemberBroadcastAndQuit()
		{
			DynamicGroupClient groups = new DynamicGroupClient();
			groups.SetChannel(this.channel);
			groups.SetRequestFactory(this.engine.Codec);
			groups.SetRoomMessageType(this.engine.Groups);
			groups.SetConnection(this.socket);
			groups.Initialize("ann");
			DynamicGroupMessageHandler handler = new DynamicGroupMessageHandler();
			handler.SetMessageTypes(this.engine.Groups);
			handler.SetDecoder(this.engine.Codec);
			handler.SetGroupService(groups);
			this.Logon(handler, this.engine.Basic.Logon, this.engine.Groups.GetGroupInfomation);
			using (LoopbackClient ben = new LoopbackClient(this.engine, "ben"))
			{
				ben.Logon("x");
				BlockingCollection<string> heard = new BlockingCollection<string>();
				groups.AddMemberRemovedHandler((group, user) => heard.Add(user + " left " + group));
				groups.BroadcastReceived += (from, group, type, content, tag) => heard.Add(from + " " + group + " " + type + " " + content.Length + " " + tag);
				ben.Send(this.engine.Groups.JoinGroup, new GroupContract("g1"));
				Assert.True(SpinWait.SpinUntil(() => this.engine.GroupService.GetGroupsOfUser("ben").Count == 1, 5000));

				groups.JoinGroup("g1");
				Assert.Contains("ben", groups.GetGroupInfo("g1", true).Members);
				Assert.True(SpinWait.SpinUntil(() => this.engine.GroupService.GetGroupsOfUser("ann").Count == 1, 5000));
				ben.Send(this.engine.Groups.Broadcast, new BroadcastContract2("g1", 77, new byte[] { 1, 2 }, "t"));
				string e;
				Assert.True(heard.TryTake(out e, 5000));
				Assert.Equal("ben g1 77 2 t", e);
				ben.Send(this.engine.Groups.QuitGroup, new GroupContract("g1"));
				Assert.True(heard.TryTake(out e, 5000));
				Assert.Equal("ben left g1", e);
				// The cached group let the member go.
				Assert.DoesNotContain("ben", groups.GetGroupInfo("g1", true).Members);
			}
		}

		[Fact]
		public void TheContactsClientFindsAContactOnlineAndHearsHimGoOffline()
		{
			ContactsClient contacts = new ContactsClient();
			contacts.SetChannelSession(this.channel);
			contacts.SetCodec(this.engine.Codec);
			contacts.SetContactsRoom(this.engine.Contacts);
			contacts.SetConnectionEvents(this.socket);
			BlockingCollection<string> offline = new BlockingCollection<string>();
			contacts.AddStatusHandler(user => offline.Add(user));
			contacts.Initialize("ann");
			ContactsMessageHandler handler = new ContactsMessageHandler();
			handler.SetContactsMessageTypes(this.engine.Contacts);
			handler.SetEventSink(contacts);
			handler.SetContractExtractor(this.engine.Codec);
			this.engine.MediaEngine.ContactsDisconnectedNotifyEnabled = true;
			this.Logon(handler, this.engine.Basic.Logon, this.engine.Contacts.GetContracts);
			LoopbackClient ben = new LoopbackClient(this.engine, "ben");
			ben.Logon("x");

			Assert.Contains("ben", contacts.GetOnlineContacts());
			ben.Dispose();
			string user;
			Assert.True(offline.TryTake(out user, 5000));
			Assert.Equal("ben", user);
		}

		[Fact]
		public void TheP2PSessionPublishesTheClientsAddressAndLearnsItsPublicEndPoint()
		{
			P2PSessionClient2 session = new P2PSessionClient2(this.channel, this.engine.Codec, this.engine.P2P);
			session.SetSessionId("ann");
			this.Logon(null, this.engine.Basic.Logon, this.engine.P2P.ReqUserData, this.engine.P2P.GetMyPublicIPE);
			IMessageRouter router = session;

			IPEndPoint publicEndPoint = router.GetNatUdpInfo();
			Assert.Equal(IPAddress.Loopback, publicEndPoint.Address);
			Assert.Equal(this.socket.GetEndPoint().Port, publicEndPoint.Port);
			router.UpdateP2PAddress(new P2PAddress("127.0.0.1", "127.0.0.1", 1, 2, 3, 4));
			Assert.True(SpinWait.SpinUntil(() => router.GetUserAddressInfo("ann").P2PAddress != null, 5000));
			Assert.Equal(4, session.RequestUserAddress("ann").P2PAddress.PublicUdpPort);
		}
	}
}
