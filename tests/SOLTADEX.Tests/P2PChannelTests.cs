using System.Threading;
using MessageDispatch;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using Xunit;

public class P2PChannelTests
{
	private class CapturingDispatcher : IMessageDispatcher
	{
		public Message Received;
		public ManualResetEventSlim Arrived = new ManualResetEventSlim();

		public Message DispatchMessage(Message message)
		{
			this.Received = message;
			this.Arrived.Set();
			return null;
		}
	}

	/// <summary>
	/// Two clients' direct (UDP) P2P engines on loopback: a channel opens on both sides, a message sent
	/// over it reaches the other client's dispatcher as one from the server would, and closing it tells
	/// the other side.
	/// </summary>
	[Fact]
	public void UdpChannelOpensCarriesAMessageToTheDispatcherAndCloses()
	{
		PacketCodec codec = new PacketCodec();
		ClientSocket socketA = TlsStreamFactory.CreateClientSocket(ConnectionMode.Tcp);
		socketA.SetCompressor(codec);
		ClientSocket socketB = TlsStreamFactory.CreateClientSocket(ConnectionMode.Tcp);
		socketB.SetCompressor(codec);
		CapturingDispatcher dispatcherB = new CapturingDispatcher();
		socketB.SetDispatcher(dispatcherB);
		P2PChannelService.P2PChannelManager a = new P2PChannelService.P2PChannelManager(null, socketA, null, false, null);
		P2PChannelService.P2PChannelManager b = new P2PChannelService.P2PChannelManager(null, socketB, null, false, null);
		try
		{
			a.Start("a", "127.0.0.1", null);
			b.Start("b", "127.0.0.1", null);
			UserAddressInfo addressOfB = new UserAddressInfo { UserID = "b", P2PAddress = new P2PAddress("127.0.0.1", "127.0.0.1", 0, 0, b.GetSocketPort(), b.GetLocalPort()) };

			a.ConnectToUser(addressOfB);

			Assert.True(a.IsP2PChannelExist("b"));
			Assert.True(SpinWait.SpinUntil(() => b.IsP2PChannelExist("a"), 2000));
			Assert.True(a.SendMessage("b", codec.CreateMessage("a", 5), false, ActionTypeOnChannelIsBusy.Continue));
			Assert.True(dispatcherB.Arrived.Wait(2000));
			Assert.Equal("a", dispatcherB.Received.Header.UserID);
			Assert.Equal(5, dispatcherB.Received.Header.MessageType);

			a.DisconnectUser("b");
			Assert.True(SpinWait.SpinUntil(() => !b.IsP2PChannelExist("a"), 2000));
		}
		finally
		{
			a.Dispose();
			b.Dispose();
		}
	}
}

namespace SOLTADEX.Tests
{
	// The managers' P2P channel, between two members logged on to the loopback server.
	[Collection("Client app")]
	public class ManagerP2PChannelTests
	{
		// With P2P allowed (P2PChannelFirst), bob's tile connecting to ann's devices opens a P2P channel between
		// them, which both managers see; a customised message then goes over it and arrives.
		[Fact]
		public void AConnectOpensTheMembersP2PChannelOnBothSidesAndAMessageGoesOverIt()
		{
			using (MediaDeviceTests.Members members = new MediaDeviceTests.Members(manager => manager.ChannelMode = SOLTADEX.Passive.ChannelMode.P2PChannelFirst))
			{
				Assert.False(members.Bob.IsP2PChannelExist("ann"));
				MediaDeviceTests.Tile(members.Bob, members.AnnAtBob, false);

				Assert.True(SpinWait.SpinUntil(() => members.Bob.IsP2PChannelExist("ann") && members.Ann.IsP2PChannelExist("bob"), 10000), "no P2P channel");
				System.Collections.Concurrent.BlockingCollection<string> received = new System.Collections.Concurrent.BlockingCollection<string>();
				members.Ann.CustomizedMessageReceived += (user, type, bytes, tag) => received.Add(user + " " + type + " " + string.Join(",", bytes) + " " + tag);
				members.Bob.SendCustomizedMessage("ann", 7, new byte[] { 1, 2, 3 }, "R001");
				Assert.Equal("bob 7 1,2,3 R001", MediaDeviceTests.Take(received, "nothing reached ann"));
			}
		}
	}
}
