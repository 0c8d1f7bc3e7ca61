using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using MessageDispatch;
using SOLTADEX.Communication.Basic;

/// <summary>
/// Base of the client transports: connects to the server, writes each message the codec built, hands
/// each received message to the dispatcher and sends its reply back, and after the connection breaks
/// rebuilds it while AutoReconnect is on. A subclass reads the frames from networkStream.
/// </summary>
internal abstract class ClientSocket : IDisposable
{
	private const int RebuildDelay = 1000;

	protected NetworkStream networkStream;
	protected IPEndPoint RemoteEndPoint { get; private set; }
	protected IAgileLogger logger = new EmptyAgileLogger();

	private TcpClient tcpClient;
	private AgileIPE serverEndPoint;
	private MessageCodec codec;
	private IMessageDispatcher dispatcher;
	private int maxLengthOfMessage = SOLTADEX.GlobalUtil.MaxLengthOfMessage;
	private int maxMessageSize = -1;
	private volatile bool disposed;
	private volatile bool activated;
	private volatile bool sendingDisabled;
	private ProxyConnector.Socks5Connector proxy;
	private Networking.TcpDialer dialer;
	private int receiveBufferSize = -1;
	private int connectTimeout = -1;
	private int writeTimeout = -1;

	public bool AutoReconnect { get; set; }

	public event CbGeneric ConnectionInterrupted;
	public event CbGeneric ConnectionRebuildStart;
	public event CbGeneric ConnectionRebuildSucceed;
	public event CbGeneric<IPEndPoint, InvalidMessage> InvalidMessageReceived;

	public abstract ConnectionMode GetTransportInfo();

	/// <summary>
	/// Starts reading the new connection.
	/// </summary>
	protected abstract void OnConnected();

	public void SetLogger(IAgileLogger logger)
	{
		if (logger != null)
		{
			this.logger = logger;
		}
	}

	/// <summary>
	/// The server's address, which Initialize connects to.
	/// </summary>
	public void SetLocalEndPoint(AgileIPE endPoint)
	{
		this.serverEndPoint = endPoint;
	}

	public AgileIPE GetRemoteEndPoint()
	{
		return this.serverEndPoint;
	}

	/// <summary>
	/// The address this client connects from; null while not connected.
	/// </summary>
	public AgileIPE GetEndPoint()
	{
		TcpClient client = this.tcpClient;
		IPEndPoint local = client == null || !this.Connected ? null : (IPEndPoint)client.Client.LocalEndPoint;
		// The socket is dual-mode: an IPv4 connection's address is given as IPv4, as peers' UDP sockets take it.
		return local == null ? null : new AgileIPE((local.Address.IsIPv4MappedToIPv6 ? local.Address.MapToIPv4() : local.Address).ToString(), local.Port);
	}

	/// <summary>
	/// The local port of the connection to the server (0 while not connected); the P2P channels listen
	/// and register under it.
	/// </summary>
	public int Port
	{
		get
		{
			AgileIPE local = this.GetEndPoint();
			return local == null ? 0 : local.Port;
		}
	}

	/// <summary>
	/// The local IP of the connection to the server, which the P2P manager registers as the user's
	/// private address; null while not connected.
	/// </summary>
	public string GetServerIP()
	{
		AgileIPE local = this.GetEndPoint();
		return local == null ? null : local.IPAddress;
	}

	/// <summary>
	/// After a rebuilt connection: true once the session is logged on again, so the P2P manager can
	/// refresh its address with the server.
	/// </summary>
	public bool ReconnectToBackupUdpServer()
	{
		return this.IsConnectionAlive();
	}

	public void SetCompressor(MessageCodec codec)
	{
		this.codec = codec;
	}

	public MessageCodec GetCompressor()
	{
		return this.codec;
	}

	public void SetDispatcher(IMessageDispatcher dispatcher)
	{
		this.dispatcher = dispatcher;
	}

	public IMessageDispatcher GetDispatcher()
	{
		return this.dispatcher;
	}

	public IAgileLogger GetLogger()
	{
		return this.logger;
	}

	/// <summary>
	/// The largest message, header and body together.
	/// </summary>
	public void SetRetryCount(int maxLengthOfMessage)
	{
		this.maxLengthOfMessage = maxLengthOfMessage;
	}

	protected int GetRetryCount()
	{
		return this.maxLengthOfMessage;
	}

	public void SetMaxMessageSize(int value)
	{
		this.maxMessageSize = value;
	}

	protected int GetMaxMessageSize()
	{
		return this.maxMessageSize;
	}

	/// <summary>
	/// Whether the connection is up.
	/// </summary>
	public bool Connected
	{
		get { return this.networkStream != null; }
	}

	/// <summary>
	/// True once disposed, as the channel contract's IsConnected reads (the readers log errors only until
	/// then); Connected tells whether the connection is up.
	/// </summary>
	public bool IsConnected()
	{
		return this.disposed;
	}

	/// <summary>
	/// Connects to the server; a failed connection throws.
	/// </summary>
	public void Initialize()
	{
		this.Connect();
	}

	private void Connect()
	{
		if (this.proxy != null)
		{
			Networking.TcpDialer proxyDialer;
			NetworkStream proxied = this.proxy.ConnectThroughProxy(this.serverEndPoint.IPAddress, this.serverEndPoint.Port, this.receiveBufferSize, this.connectTimeout > 0 ? this.connectTimeout : 15000, out proxyDialer);
			this.dialer = proxyDialer;
			this.RemoteEndPoint = this.serverEndPoint.IPEndPoint;
			this.OnStreamOpened(proxied);
			return;
		}
		TcpClient client = new TcpClient();
		try
		{
			// The client's P2P host (P2PServerHost) listens on the port this connection goes out from. Bound before
			// it connects, the port is one that only sockets taking ReuseAddress share: a port picked at connect may be
			// shared with other connections (to other addresses), which keep the P2P host from listening on it.
			client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			client.Client.Bind(new IPEndPoint(client.Client.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
			if (this.receiveBufferSize > 0)
			{
				client.ReceiveBufferSize = this.receiveBufferSize;
			}
			if (this.connectTimeout > 0)
			{
				if (!client.ConnectAsync(this.serverEndPoint.IPAddress, this.serverEndPoint.Port).Wait(this.connectTimeout))
				{
					throw new SocketException((int)SocketError.TimedOut);
				}
			}
			else
			{
				client.Connect(this.serverEndPoint.IPEndPoint);
			}
		}
		catch
		{
			client.Dispose();
			throw;
		}
		client.NoDelay = true;
		this.tcpClient = client;
		this.RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
		this.OnStreamOpened(client.GetStream());
	}

	private void OnStreamOpened(NetworkStream stream)
	{
		stream.WriteTimeout = this.writeTimeout > 0 ? this.writeTimeout : Timeout.Infinite;
		this.networkStream = stream;
		this.OnConnected();
	}

	/// <summary>
	/// Connects through this SOCKS5 proxy when set; null connects directly.
	/// </summary>
	public void SetConnectionState(ProxyConnector.Socks5Connector proxy)
	{
		this.proxy = proxy;
	}

	/// <summary>
	/// The socket's receive buffer, in bytes; zero or less leaves the system's.
	/// </summary>
	public void SetReceiveBufferSize(int size)
	{
		this.receiveBufferSize = size;
	}

	/// <summary>
	/// How long a connect waits, in ms; zero or less waits as long as the system does.
	/// </summary>
	public void SetConnectTimeout(int milliseconds)
	{
		this.connectTimeout = milliseconds;
	}

	/// <summary>
	/// How long one write may take, in ms; zero or less has no limit.
	/// </summary>
	public void SetInterval(int milliseconds)
	{
		this.writeTimeout = milliseconds;
	}

	/// <summary>
	/// The user logged on over this connection: it is alive from now until it closes.
	/// </summary>
	public void ActivateSession()
	{
		this.activated = true;
	}

	public bool IsConnectionAlive()
	{
		return this.activated && this.Connected;
	}

	/// <summary>
	/// While disabled, messages are not sent (TrySendMessage answers false).
	/// </summary>
	public void DisableAsyncTask(bool disabled)
	{
		this.sendingDisabled = disabled;
	}

	public void AddConnectionRebuilt(CbGeneric handler)
	{
		this.ConnectionRebuildSucceed += handler;
	}

	/// <summary>
	/// Closes the connection here: no interruption is reported and it is not rebuilt.
	/// </summary>
	public void Disconnect()
	{
		this.CloseStream(this.networkStream, false);
	}

	/// <summary>
	/// Writes the message; false when the connection is down, or busy with another write and the action is
	/// Discard.
	/// </summary>
	public bool TrySendMessage(Message message, bool checkBusy, ActionTypeOnChannelIsBusy action)
	{
		NetworkStream stream = this.networkStream;
		if (stream == null || this.sendingDisabled)
		{
			return false;
		}
		byte[] bytes = message.ToBytes();
		bool locked = false;
		try
		{
			if (checkBusy && action == ActionTypeOnChannelIsBusy.Discard)
			{
				Monitor.TryEnter(stream, ref locked);
				if (!locked)
				{
					return false;
				}
			}
			else
			{
				Monitor.Enter(stream, ref locked);
			}
			stream.Write(bytes, 0, bytes.Length);
			return true;
		}
		catch (Exception ex)
		{
			if (ex is IOException || ex is ObjectDisposedException)
			{
				this.CloseStream(stream, true);
				return false;
			}
			throw;
		}
		finally
		{
			if (locked)
			{
				Monitor.Exit(stream);
			}
		}
	}

	/// <summary>
	/// A received message goes to the dispatcher, and its reply back to the server.
	/// </summary>
	protected internal void DispatchMessage(Message message)
	{
		try
		{
			Message reply = this.dispatcher == null ? null : this.dispatcher.DispatchMessage(message);
			if (reply != null)
			{
				this.TrySendMessage(reply, false, ActionTypeOnChannelIsBusy.Continue);
			}
		}
		catch (Exception ex)
		{
			this.logger.Log(ex, "ClientSocket.DispatchMessage", ErrorLevel.High);
		}
	}

	/// <summary>
	/// A frame that cannot be read leaves the stream out of step, so the connection is closed as broken.
	/// </summary>
	protected void RaiseInvalidMessage(IPEndPoint endPoint, InvalidMessage reason)
	{
		this.logger.LogWithTime(string.Format("Invalid message from {0}: {1}.", endPoint, reason));
		CbGeneric<IPEndPoint, InvalidMessage> handler = this.InvalidMessageReceived;
		if (handler != null)
		{
			handler(endPoint, reason);
		}
		this.CloseStream(this.networkStream, true);
	}

	/// <summary>
	/// Closes the connection once, however many paths see it go; when it broke rather than was closed here,
	/// ConnectionInterrupted is raised and, with AutoReconnect on, the connection is rebuilt.
	/// </summary>
	protected void CloseStream(NetworkStream stream, bool interrupted)
	{
		if (stream == null || Interlocked.CompareExchange(ref this.networkStream, null, stream) != stream)
		{
			return;
		}
		this.activated = false;
		if (this.dialer != null)
		{
			this.dialer.Dispose();
			this.dialer = null;
		}
		if (this.tcpClient != null)
		{
			this.tcpClient.Close();
		}
		if (!interrupted || this.disposed)
		{
			return;
		}
		CbGeneric handler = this.ConnectionInterrupted;
		if (handler != null)
		{
			handler();
		}
		if (this.AutoReconnect)
		{
			new Thread(this.Rebuild) { IsBackground = true }.Start();
		}
	}

	private void Rebuild()
	{
		CbGeneric start = this.ConnectionRebuildStart;
		if (start != null)
		{
			start();
		}
		while (this.AutoReconnect && !this.disposed)
		{
			Thread.Sleep(RebuildDelay);
			try
			{
				this.Connect();
			}
			catch (SocketException)
			{
				continue;
			}
			if (this.disposed)
			{
				this.CloseStream(this.networkStream, false);
				return;
			}
			CbGeneric succeed = this.ConnectionRebuildSucceed;
			if (succeed != null)
			{
				succeed();
			}
			return;
		}
	}

	public void Dispose()
	{
		this.disposed = true;
		this.CloseStream(this.networkStream, false);
	}
}
