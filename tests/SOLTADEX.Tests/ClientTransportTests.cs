using System;
using System.Collections.Concurrent;
using MessageDispatch;
using SOLTADEX.Communication.Basic;
using Streaming.Transport;
using Xunit;

namespace SOLTADEX.Tests
{
	// The client transport TlsStreamFactory hands out for TCP, against the server engine's transport.
	public class ClientTransportTests
	{
		private class Dispatcher : IMessageDispatcher
		{
			public Func<Message, Message> Reply = m => null;
			public BlockingCollection<Message> Seen = new BlockingCollection<Message>();

			public Message DispatchMessage(Message message)
			{
				this.Seen.Add(message);
				return this.Reply(message);
			}
		}

		[Fact]
		public void AMessageGoesToTheServerAndItsReplyComesBackToTheClientsDispatcher()
		{
			PacketCodec codec = new PacketCodec();
			Dispatcher onServer = new Dispatcher();
			onServer.Reply = m => codec.CreateMessage<string>("_0", m.Header.MessageType + 1, codec.ParseBody<string>(m) + "!", m.Header.UserID, m.Header.MessageID);
			AsyncStreamReader server = new AsyncStreamReader();
			server.SetRemoteAddress("127.0.0.1");
			server.SetCompressor(codec);
			server.SetDispatcher(onServer);
			server.Initialize();
			Dispatcher onClient = new Dispatcher();
			ReceiveSessions.ReceiveSession client = new ReceiveSessions.ReceiveSession();
			BlockingCollection<string> events = new BlockingCollection<string>();
			client.ConnectionInterrupted += () => events.Add("interrupted");
			try
			{
				client.SetLocalEndPoint(new AgileIPE("127.0.0.1", server.Port));
				client.SetCompressor(codec);
				client.SetDispatcher(onClient);
				client.Initialize();
				Assert.True(client.TrySendMessage(codec.CreateMessage<string>("ann", 7, "hello", "_0", 12), true, ActionTypeOnChannelIsBusy.Discard));

				Message got;
				Assert.True(onClient.Seen.TryTake(out got, 5000));
				Assert.Equal(8, got.Header.MessageType);
				Assert.Equal(12, got.Header.MessageID);
				Assert.Equal("ann", got.Header.DestUserID);
				Assert.Equal("hello!", codec.ParseBody<string>(got));

				// The server going away breaks the connection, and the client says so once.
				server.Dispose();
				string e;
				Assert.True(events.TryTake(out e, 5000));
				Assert.Equal("interrupted", e);
				Assert.False(client.Connected);
				Assert.False(client.TrySendMessage(got, false, ActionTypeOnChannelIsBusy.Continue));
			}
			finally
			{
				client.Dispose();
				server.Dispose();
			}
		}
	}
}
