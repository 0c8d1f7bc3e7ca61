using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using App.Authentication;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using UserSessions;
using Xunit;

namespace SOLTADEX.Tests
{
	// The client's multimedia manager as the factory creates it and 008's login window drives it, against the
	// server wiring on loopback. The product's token is the process's: these tests run alone.
	[Collection("Client app")]
	public class ManagerTests
	{
		// As 008's Program.Main sets it: the pool's minimum lets the connection's bursts of work start at once.
		static ManagerTests()
		{
			System.Threading.ThreadPool.SetMinThreads(50, 12);
		}

		// The server's client check wants a licensed product key that this client does not hold (nothing on the
		// client sets one): the logon is refused, Initialize throws the server's reason, and the user is not online.
		[Fact]
		public void ARefusedLogonThrowsTheServersReason()
		{
			using (LoopbackEngine server = new LoopbackEngine(null, users =>
			{
				UserVerifierAdapter authenticator = new UserVerifierAdapter();
				authenticator.Initialize(null, users, new ESBasic.Loggers.EmptyAgileLogger());
				return authenticator;
			}, ServerMode.ReplaceOld))
			{
				IMultimediaManager manager = MultimediaManagerFactory.GetSingleton();
				Exception refused = Assert.Throws<Exception>(() => manager.Initialize("ann", "pw", "127.0.0.1", server.Port));
				Assert.Equal(Resources.ResourceStringDecoder.DecodeResourceString(20094), refused.Message);
				Assert.False(server.Users.IsUserOnLine("ann"));
				Assert.False(manager.Working);
			}
		}

		// Behind the client check (the product's token in test code): a member's own manager, logged on with the
		// settings a client gives its manager before the logon.
		internal static IMultimediaManager LogOn(LoopbackEngine server, string userID, Action<IMultimediaManager> settings = null)
		{
			IMultimediaManager manager = MultimediaManagerFactory.GetSingleton(true);
			settings?.Invoke(manager);
			manager.Initialize(userID, "pw", "127.0.0.1", server.Port);
			return manager;
		}

		[Fact]
		public void TwoMembersJoinOneRoomSeeEachOtherAndSeeOneLeave()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (IMultimediaManager ann = LogOn(server, "ann"))
			using (IMultimediaManager bob = LogOn(server, "bob"))
			{
				BlockingCollection<string> seen = new BlockingCollection<string>();
				IChatGroup annRoom = ann.ChatGroupEntrance.Join(ChatType.Video, "R001");
				annRoom.SomeoneJoin += unit => seen.Add("joined " + unit.MemberID);
				annRoom.SomeoneExit += user => seen.Add("left " + user);
				Assert.Empty(annRoom.GetOtherMembers());

				IChatGroup bobRoom = bob.ChatGroupEntrance.Join(ChatType.Video, "R001");
				Assert.Equal(new[] { "ann" }, bobRoom.GetOtherMembers().Select(m => m.MemberID));
				string e;
				Assert.True(seen.TryTake(out e, 5000), "ann did not see bob join"); Assert.Equal("joined bob", e);
				Assert.Equal(new[] { "bob" }, annRoom.GetOtherMembers().Select(m => m.MemberID));

				// bob's window closes: his manager is disposed and his connection goes.
				bob.Dispose();
				Assert.True(seen.TryTake(out e, 5000), "ann did not see bob leave"); Assert.Equal("left bob", e);
				Assert.Empty(annRoom.GetOtherMembers());
			}
		}

		[Fact]
		public void ACustomisedMessageReachesTheOtherMemberWithItsTypeBytesAndTag()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (IMultimediaManager ann = LogOn(server, "ann"))
			using (IMultimediaManager bob = LogOn(server, "bob"))
			{
				BlockingCollection<Tuple<string, int, byte[], string>> received = new BlockingCollection<Tuple<string, int, byte[], string>>();
				ann.CustomizedMessageReceived += (user, type, bytes, tag) => received.Add(Tuple.Create(user, type, bytes, tag));

				bob.SendCustomizedMessage("ann", 7, new byte[] { 1, 2, 3 }, "R001");

				Tuple<string, int, byte[], string> message;
				Assert.True(received.TryTake(out message, 5000), "nothing reached ann");
				Assert.Equal(Tuple.Create("bob", 7, new byte[] { 1, 2, 3 }, "R001"), message);
			}
		}

		[Fact]
		public void StoppingTheServerRaisesConnectionInterrupted()
		{
			using (new ProductToken())
			{
				LoopbackEngine server = LoopbackEngine.Conference();
				int port = server.Port;
				using (IMultimediaManager ann = LogOn(server, "ann"))
				{
					BlockingCollection<IPEndPoint> interrupted = new BlockingCollection<IPEndPoint>();
					ann.ConnectionInterrupted += interrupted.Add;

					server.Dispose();

					IPEndPoint serverEnd;
					Assert.True(interrupted.TryTake(out serverEnd, 5000), "no ConnectionInterrupted");
					Assert.Equal(port, serverEnd.Port);
				}
			}
		}
	}
}
