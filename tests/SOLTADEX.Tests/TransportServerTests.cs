using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DelimitedFraming;
using MessageDispatch;
using Messages;
using SOLTADEX.Communication.Basic;
using SslServer;
using Streaming.Transport;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server transports that TlsStreamFactory.CreateSecureStream hands out: the TLS server and the
	// delimited-text framing of the text server.
	public class TransportServerTests
	{
		private class Echo : IMessageDispatcher
		{
			public Message DispatchMessage(Message message) { return message; }
		}

		private class Utf8 : ConnectionKind
		{
			public string DecodeText(byte[] buffer, int offset, int count) { return System.Text.Encoding.UTF8.GetString(buffer, offset, count); }
			public byte[] EncodeText(string text) { return System.Text.Encoding.UTF8.GetBytes(text); }
		}

		private static SslServerSession StartTlsServer(PacketCodec codec, BlockingCollection<Message> received)
		{
			using (RSA rsa = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
				SslServerSession server = new SslServerSession(certificate, SslProtocols.None, false);
				server.SetRemoteAddress("127.0.0.1");
				server.SetMaxRetries(0);
				server.SetCompressor(codec);
				server.SetDispatcher(new Echo());
				server.MessageReceived2 += (kind, message) => received.Add(message);
				server.Initialize();
				return server;
			}
		}

		[Fact]
		public void TheTlsServerReadsAMessageOverTlsAndAnswersOnTheSameConnection()
		{
			PacketCodec codec = new PacketCodec();
			BlockingCollection<Message> received = new BlockingCollection<Message>();
			SslServerSession server = StartTlsServer(codec, received);
			using (server)
			using (TcpClient tcp = new TcpClient())
			{
				tcp.ReceiveTimeout = 5000;
				tcp.Connect(IPAddress.Loopback, server.Port);
				using (SslStream ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
				{
					ssl.AuthenticateAsClient("localhost");
					byte[] bytes = codec.CreateMessage<string>("alice", 77, "hello", "bob").ToBytes();
					ssl.Write(bytes, 0, bytes.Length);
					Message message;
					Assert.True(received.TryTake(out message, 5000));
					Assert.Equal("alice", message.Header.UserID);
					Assert.Equal("hello", codec.ParseBody<string>(message));
					BeaconMessageType header = BeaconMessageType.Parse(NetworkUtil.ReadExactBytes(ssl, BeaconMessageType.FixedSize), 0);
					Assert.Equal(77, header.MessageType);
					Assert.Equal("bob", header.DestUserID);
					Assert.Equal(1, server.GetSessionCount());
				}
			}
		}

		[Fact]
		public void AClientThatSpeaksNoTlsIsClosedWithoutASessionOrAMessage()
		{
			PacketCodec codec = new PacketCodec();
			BlockingCollection<Message> received = new BlockingCollection<Message>();
			SslServerSession server = StartTlsServer(codec, received);
			using (server)
			using (TcpClient tcp = new TcpClient())
			{
				tcp.ReceiveTimeout = 5000;
				tcp.Connect(IPAddress.Loopback, server.Port);
				byte[] bytes = codec.CreateMessage<string>("alice", 77, "hello", "bob").ToBytes();
				tcp.GetStream().Write(bytes, 0, bytes.Length);
				// The server refuses the handshake and closes the connection: the read ends or fails.
				int read;
				try
				{
					read = tcp.GetStream().Read(new byte[1024], 0, 1024);
				}
				catch (System.IO.IOException)
				{
					read = 0;
				}
				Assert.Equal(0, read);
				Assert.Equal(0, server.GetSessionCount());
				Assert.Empty(received);
			}
		}

		[Fact]
		public void TheTextFramingGivesEachMessageWithItsDelimiterAndKeepsTheRest()
		{
			Utf8 utf8 = new Utf8();
			ConnectionContext context = new ConnectionContext(null, 64, utf8.EncodeText("</m>"), utf8);
			DelimitedReceiver receiver = new DelimitedReceiver(context, new IPEndPoint(IPAddress.Loopback, 1), null, -1);
			byte[] bytes = utf8.EncodeText("<m>a</m><m>bc</m><m>d");
			Buffer.BlockCopy(bytes, 0, receiver.ReceiveBuffer, receiver.ReceivedCount, bytes.Length);
			receiver.AddReceived(bytes.Length);
			Assert.Equal("<m>a</m>", receiver.ReadMessage());
			Assert.Equal("<m>bc</m>", receiver.ReadMessage());
			Assert.Null(receiver.ReadMessage());
			// The unfinished message stays at the front; the room left is the buffer less what it holds.
			Assert.Equal(4, receiver.ReceivedCount);
			Assert.Equal(60, receiver.PendingCount);
			Assert.False(receiver.IsComplete());
		}
	}
}
