using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MessageDispatch;
using ReceiveSessions;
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

		private PacketCodec codec = new PacketCodec();
		private Dispatcher onClient = new Dispatcher();
		private BlockingCollection<string> events = new BlockingCollection<string>();

		// A server that answers each message with its text and "!", as the next message type.
		private AsyncStreamReader StartServer(int port)
		{
			Dispatcher onServer = new Dispatcher();
			onServer.Reply = m => this.codec.CreateMessage<string>("_0", m.Header.MessageType + 1, this.codec.ParseBody<string>(m) + "!", m.Header.UserID, m.Header.MessageID);
			AsyncStreamReader server = new AsyncStreamReader();
			server.SetRemoteAddress("127.0.0.1");
			server.SetMaxRetries(port);
			server.SetCompressor(this.codec);
			server.SetDispatcher(onServer);
			server.Initialize();
			return server;
		}

		private ReceiveSession Connect(int port, bool autoReconnect)
		{
			// What TlsStreamFactory.CreateClientSocket gives for ConnectionMode.Tcp.
			ReceiveSession client = new ReceiveSession();
			client.ConnectionInterrupted += () => this.events.Add("interrupted");
			client.ConnectionRebuildStart += () => this.events.Add("rebuilding");
			client.ConnectionRebuildSucceed += () => this.events.Add("rebuilt");
			client.SetLocalEndPoint(new AgileIPE("127.0.0.1", port));
			client.SetCompressor(this.codec);
			client.SetDispatcher(this.onClient);
			client.AutoReconnect = autoReconnect;
			client.Initialize();
			return client;
		}

		private void Exchange(ClientSocket client, string text, int id)
		{
			Assert.True(client.TrySendMessage(this.codec.CreateMessage<string>("ann", 7, text, "_0", id), true, ActionTypeOnChannelIsBusy.Discard));
			Message got;
			Assert.True(this.onClient.Seen.TryTake(out got, 5000));
			Assert.Equal(8, got.Header.MessageType);
			Assert.Equal(id, got.Header.MessageID);
			Assert.Equal("ann", got.Header.DestUserID);
			Assert.Equal(text + "!", this.codec.ParseBody<string>(got));
		}

		private void Expect(string expected)
		{
			string e;
			Assert.True(this.events.TryTake(out e, 5000), "no event within 5 s");
			Assert.Equal(expected, e);
		}

		[Fact]
		public void AMessageGoesToTheServerAndItsReplyComesBackToTheClientsDispatcher()
		{
			AsyncStreamReader server = this.StartServer(0);
			ReceiveSession client = this.Connect(server.Port, false);
			try
			{
				this.Exchange(client, "hello", 12);

				// The server going away breaks the connection, and the client says so once.
				server.Dispose();
				this.Expect("interrupted");
				Assert.False(client.Connected);
				Assert.False(client.TrySendMessage(this.codec.CreateMessage<string>("ann", 7, "late"), false, ActionTypeOnChannelIsBusy.Continue));
				Assert.False(this.events.TryTake(out _, 300));
			}
			finally
			{
				client.Dispose();
				server.Dispose();
			}
		}

		[Fact]
		public void WithAutoReconnectABrokenConnectionIsRebuiltOnceTheServerIsBack()
		{
			AsyncStreamReader server = this.StartServer(0);
			int port = server.Port;
			ReceiveSession client = this.Connect(port, true);
			try
			{
				// Once a message went both ways the server holds the connection, and its Dispose closes it.
				this.Exchange(client, "hello", 12);
				server.Dispose();
				this.Expect("interrupted");
				this.Expect("rebuilding");
				server = this.StartServer(port);
				this.Expect("rebuilt");
				Assert.True(client.Connected);
				this.Exchange(client, "again", 13);
			}
			finally
			{
				client.Dispose();
				server.Dispose();
			}
		}

		// A SOCKS5 proxy that lets in only "ann" with "pw" and then relays to the address asked for.
		private static TcpListener StartProxy()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task.Run(() =>
			{
				using (TcpClient c = listener.AcceptTcpClient())
				{
					NetworkStream s = c.GetStream();
					byte[] b = new byte[512];
					int n = s.Read(b, 0, b.Length);
					bool password = Array.IndexOf(b, (byte)2, 2, n - 2) >= 0;
					s.Write(new byte[] { 5, password ? (byte)2 : (byte)0xFF }, 0, 2);
					if (!password)
					{
						return;
					}
					s.Read(b, 0, b.Length);
					bool ok = System.Text.Encoding.UTF8.GetString(b, 2, b[1]) == "ann" && System.Text.Encoding.UTF8.GetString(b, 3 + b[1], b[2 + b[1]]) == "pw";
					s.Write(new byte[] { 1, ok ? (byte)0 : (byte)1 }, 0, 2);
					s.Read(b, 0, 10);
					using (TcpClient target = new TcpClient())
					{
						target.Connect(new IPAddress(new byte[] { b[4], b[5], b[6], b[7] }), b[8] << 8 | b[9]);
						s.Write(new byte[] { 5, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
						Task.WaitAny(s.CopyToAsync(target.GetStream()), target.GetStream().CopyToAsync(s));
					}
				}
			});
			return listener;
		}

		[Fact]
		public void AClientWithAUserNameLogsOnToItsSocksProxyAndTalksThroughIt()
		{
			AsyncStreamReader server = this.StartServer(0);
			TcpListener proxy = StartProxy();
			ReceiveSession client = new ReceiveSession();
			try
			{
				client.SetLocalEndPoint(new AgileIPE("127.0.0.1", server.Port));
				client.SetConnectionState(new ProxyConnector.Socks5Connector { Host = "127.0.0.1", Port = ((IPEndPoint)proxy.LocalEndpoint).Port, Username = "ann", Password = "pw" });
				client.SetCompressor(this.codec);
				client.SetDispatcher(this.onClient);
				client.Initialize();
				this.Exchange(client, "hello", 12);
			}
			finally
			{
				client.Dispose();
				proxy.Stop();
				server.Dispose();
			}
		}
	}
}
