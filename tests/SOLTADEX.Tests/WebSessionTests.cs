using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using Text = System.Text;
using System.Threading;
using App.Transport;
using Connections;
using ESBasic.Loggers;
using Messaging;
using SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer;
using SOLTADEX.Service4Web;
using TcpServerHost;
using Xunit;

namespace SOLTADEX.Tests
{
	// The web plug-in's text-contract session, built as SoltadexWebService.Initialize builds it. Its listener
	// serves no connection without a licence (the licensed connection limit and LicenseMonitor's start check),
	// so the other tests accept the connection themselves and do what the session does behind those checks:
	// register it and start reading it. The last one shows the refusal.
	public class WebSessionTests
	{
		private static TextContractSession NewSession()
		{
			TextContractSession session = new TextContractSession(0, new DefaultTextContractHelper(new string[] { Constant.MSG_SPLITTER.ToString() }));
			session.SetIdleTimeout(10485760);
			return session;
		}

		private static IPEndPoint Accept(TextContractSession session, TcpListener listener)
		{
			TcpClient client = listener.AcceptTcpClient();
			IPEndPoint endPoint = (IPEndPoint)client.Client.RemoteEndPoint;
			TcpServerHost.ClientConnection connection = session.CreateConnection(client.GetStream(), endPoint);
			ConnectionManager manager = (ConnectionManager)typeof(TcpServerBase).GetField("connectionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
			manager.AddSession(connection);
			session.OnConnectionAccepted(connection);
			return endPoint;
		}

		[Fact]
		public void APageTalksToTheSessionOverWebSocket()
		{
			TextContractSession session = NewSession();
			BlockingCollection<string> received = new BlockingCollection<string>();
			session.MessageReceived += (ep, bytes) => received.Add(Text.Encoding.UTF8.GetString(bytes));
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (ClientWebSocket page = new ClientWebSocket())
				using (CancellationTokenSource timeout = new CancellationTokenSource(10000))
				{
					var connecting = page.ConnectAsync(new Uri("ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"), timeout.Token);
					IPEndPoint endPoint = Accept(session, listener);
					connecting.Wait();

					page.SendAsync(new ArraySegment<byte>(Text.Encoding.UTF8.GetBytes("2$hel")), WebSocketMessageType.Text, false, timeout.Token).Wait();
					page.SendAsync(new ArraySegment<byte>(Text.Encoding.UTF8.GetBytes("lo\n7$x\n")), WebSocketMessageType.Text, true, timeout.Token).Wait();
					string first;
					string second;
					Assert.True(received.TryTake(out first, 5000));
					Assert.True(received.TryTake(out second, 5000));
					Assert.Equal("2$hello\n", first);
					Assert.Equal("7$x\n", second);

					new MessageSender(session, new EmptyAgileLogger()).SendToClient(endPoint, 3, "{\"A\":1}");
					byte[] buffer = new byte[256];
					WebSocketReceiveResult result = page.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token).Result;
					Assert.Equal(WebSocketMessageType.Text, result.MessageType);
					Assert.Equal("3$" + "{\"A\":1}" + "\n", Text.Encoding.UTF8.GetString(buffer, 0, result.Count));
				}
			}
			finally
			{
				listener.Stop();
				session.ResetConnections();
			}
		}

		// The service as the factory creates it. Its Initialize stops at the session's licence check, so the test
		// begins behind it: the session Initialize builds, accepted as above, and the service's next steps (its sender,
		// its client session, its handler on the session's messages). A page's logon goes to the multimedia manager,
		// which the server refuses (the client holds no product key), and the page gets the reason; a page message
		// of type 1000 and up reaches JsMessageReceived.
		[Fact]
		public void APageLogsOnThroughTheServiceAndItsOwnMessagesReachTheCaller()
		{
			using (LoopbackEngine server = new LoopbackEngine(null, users =>
			{
				App.Authentication.UserVerifierAdapter authenticator = new App.Authentication.UserVerifierAdapter();
				authenticator.Initialize(null, users, new EmptyAgileLogger());
				return authenticator;
			}, UserSessions.ServerMode.ReplaceOld))
			{
				MultimediaBridge.SoltadexWebService service = (MultimediaBridge.SoltadexWebService)SOLTADEX.Passive.MultimediaManagerFactory.CreateSoltadexService4Web();
				TextContractSession session = NewSession();
				MessageSender sender = new MessageSender(session, service.Logger);
				foreach (var field in new[] { Tuple.Create("tcpSession", (object)session), Tuple.Create("messageSender", (object)sender), Tuple.Create("clientSession", (object)new RemoteControl.ClientSession(sender, service.Logger, service)) })
				{
					typeof(MultimediaBridge.SoltadexWebService).GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, field.Item2);
				}
				session.MessageReceived += (ESBasic.CbGeneric<IPEndPoint, byte[]>)typeof(MultimediaBridge.SoltadexWebService).GetMethod("OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(typeof(ESBasic.CbGeneric<IPEndPoint, byte[]>), service);
				BlockingCollection<string> js = new BlockingCollection<string>();
				service.JsMessageReceived += (type, message) => js.Add(type + " " + message);
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				try
				{
					using (ClientWebSocket page = new ClientWebSocket())
					using (CancellationTokenSource timeout = new CancellationTokenSource(20000))
					{
						var connecting = page.ConnectAsync(new Uri("ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"), timeout.Token);
						Accept(session, listener);
						connecting.Wait();
						// The logon sets the process's header ID length: 11 is the default, which every other connection uses.
						string logon = Newtonsoft.Json.JsonConvert.SerializeObject(new LogonSOLTADEXContract { UserID = "ann", Password = "pw", ServerIP = "127.0.0.1", ServerPort = server.Port, MaxLengthOfUserID = 11 });
						page.SendAsync(new ArraySegment<byte>(Text.Encoding.UTF8.GetBytes("1$" + logon + "\n")), WebSocketMessageType.Text, true, timeout.Token).Wait();
						byte[] buffer = new byte[4096];
						WebSocketReceiveResult result = page.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token).Result;
						string reply = Text.Encoding.UTF8.GetString(buffer, 0, result.Count);
						Assert.StartsWith("2$", reply);
						BaseResult refused = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseResult>(reply.Substring(2).TrimEnd('\n'));
						Assert.Equal(1, refused.ResultCode);
						Assert.Equal(Resources.ResourceStringDecoder.DecodeResourceString(20094), refused.FailCause);
						Assert.False(server.Users.IsUserOnLine("ann"));

						page.SendAsync(new ArraySegment<byte>(Text.Encoding.UTF8.GetBytes("1000$hello\n")), WebSocketMessageType.Text, true, timeout.Token).Wait();
						string message;
						Assert.True(js.TryTake(out message, 5000));
						Assert.Equal("1000 hello", message);
					}
				}
				finally
				{
					listener.Stop();
					session.ResetConnections();
				}
			}
		}

		[Fact]
		public void AnUnmaskedFrameFromThePageClosesItsConnection()
		{
			TextContractSession session = NewSession();
			ManualResetEventSlim disconnected = new ManualResetEventSlim();
			session.ClientDisconnected += ep => disconnected.Set();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (TcpClient tcp = new TcpClient())
				{
					tcp.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
					tcp.ReceiveTimeout = 5000;
					Accept(session, listener);
					NetworkStream stream = tcp.GetStream();
					// The key and its accept value are RFC 6455's own example.
					byte[] request = Text.Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
					stream.Write(request, 0, request.Length);
					byte[] buffer = new byte[512];
					int count = stream.Read(buffer, 0, buffer.Length);
					string reply = Text.Encoding.ASCII.GetString(buffer, 0, count);
					Assert.StartsWith("HTTP/1.1 101", reply);
					Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", reply);

					byte[] unmasked = new byte[] { 0x81, 0x03, (byte)'1', (byte)'$', (byte)'\n' };
					stream.Write(unmasked, 0, unmasked.Length);
					Assert.True(disconnected.Wait(5000));
					Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
					Assert.Empty(session.GetClients());
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void TextWithNoEndTokenPastTheSizeLimitClosesItsConnection()
		{
			TextContractSession session = NewSession();
			session.SetIdleTimeout(16);
			ManualResetEventSlim disconnected = new ManualResetEventSlim();
			session.ClientDisconnected += ep => disconnected.Set();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (TcpClient telnet = new TcpClient())
				{
					telnet.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
					Accept(session, listener);
					byte[] text = Text.Encoding.ASCII.GetBytes("1$abcdefghijklmnopqrstuvwxyz");
					telnet.GetStream().Write(text, 0, text.Length);
					Assert.True(disconnected.Wait(5000));
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void WithoutALicenceTheStartedSessionServesNoConnection()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			TextContractSession session = new TextContractSession(port, new DefaultTextContractHelper(new string[] { Constant.MSG_SPLITTER.ToString() }));
			session.SetBindAddress("127.0.0.1");
			session.SetAutoReconnect(true);
			session.SetIdleTimeout(10485760);
			int connected = 0;
			session.ClientConnected += ep => Interlocked.Increment(ref connected);
			session.Initialize();
			try
			{
				using (TcpClient telnet = new TcpClient())
				{
					telnet.Connect(IPAddress.Loopback, port);
					telnet.ReceiveTimeout = 5000;
					Assert.Equal(0, telnet.GetStream().Read(new byte[16], 0, 16));
					Assert.Equal(0, connected);
				}
			}
			finally
			{
				session.StopServer();
			}
		}
	}
}
