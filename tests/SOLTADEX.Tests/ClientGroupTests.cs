using System;
using System.Collections.Concurrent;
using App.Authentication;
using App.DynamicGroups;
using App.P2P;
using ChannelAdapters;
using DynamicGroupHandlers;
using EventFilters;
using MessageDispatch;
using ReceiveSessions;
using ResponseQueues;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using UserSessions2;
using Xunit;

namespace SOLTADEX.Tests
{
	// The client engine's dynamic-group part (DynamicGroupClient and its handler, wired as DefaultChannel wires
	// them) over the client channel (ClientSocket, ResponseKey, ChannelProxy), against the server on loopback.
	public class ClientGroupTests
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
				return this.Handler.CanProcess(message.Header.MessageType) ? this.Handler.ProcessMessage(message) : null;
			}
		}

		[Fact]
		public void AClientJoinsAGroupAndHearsAnotherMemberJoinAndBroadcast()
		{
			using (LoopbackEngine engine = new LoopbackEngine(null, users => { UserVerifierAdapter a = new UserVerifierAdapter(); a.Initialize(null, users, null); return a; }, ServerMode.ReplaceOld))
			using (LoopbackClient ben = new LoopbackClient(engine, "ben"))
			using (ReceiveSession socket = new ReceiveSession())
			using (ResponseKey responses = new ResponseKey(10, 5))
			{
				ChannelProxy channel = new ChannelProxy(responses, new P2PMessageSender(socket, new EventFilter(), null));
				DynamicGroupClient groups = new DynamicGroupClient();
				groups.SetChannel(channel);
				groups.SetRequestFactory(engine.Codec);
				groups.SetRoomMessageType(engine.Groups);
				groups.SetConnection(socket);
				groups.Initialize("ann");
				DynamicGroupMessageHandler handler = new DynamicGroupMessageHandler();
				handler.SetMessageTypes(engine.Groups);
				handler.SetDecoder(engine.Codec);
				handler.SetGroupService(groups);
				socket.SetLocalEndPoint(new AgileIPE("127.0.0.1", engine.Port));
				socket.SetCompressor(engine.Codec);
				socket.SetDispatcher(new Dispatcher { Responses = responses, Handler = handler, Replies = new[] { engine.Basic.Logon, engine.Groups.GetGroupInfomation } });
				socket.Initialize();
				Message logon = channel.SendAndAwaitReply(engine.Codec.CreateMessage<ReqLogonContract>("ann", engine.Basic.Logon, new ReqLogonContract("x", "ann", LoopbackClient.ClientType)), engine.Basic.Logon);
				Assert.Equal(LogonResult.Succeed, engine.Codec.ParseBody<ResLogonContract>(logon).LogonResult);
				ben.Logon("x");
				BlockingCollection<string> heard = new BlockingCollection<string>();
				groups.AddMemberJoinedHandler((group, user) => heard.Add(user + " joined " + group));
				groups.BroadcastReceived += (from, group, type, content, tag) => heard.Add(from + " " + group + " " + type + " " + content.Length + " " + tag);

				groups.JoinGroup("g1");
				Assert.Equal(new[] { "ann" }, groups.GetGroupInfo("g1", true).Members);
				ben.Send(engine.Groups.JoinGroup, new GroupContract("g1"));
				ben.Send(engine.Groups.Broadcast, new BroadcastContract2("g1", 77, new byte[] { 1, 2 }, "t"));

				string e;
				Assert.True(heard.TryTake(out e, 5000));
				Assert.Equal("ben joined g1", e);
				Assert.True(heard.TryTake(out e, 5000));
				Assert.Equal("ben g1 77 2 t", e);
				// The cached group took the new member in.
				Assert.Equal(new[] { "ann", "ben" }, groups.GetGroupInfo("g1", true).Members);
			}
		}
	}
}
