using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BufferedReceive;
using ConnectionStatus;
using ESBasic;
using ESBasic.Loggers;
using MessageDispatch;
using Sessions;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace Streaming.Transport
{
	/// <summary>
	/// Base of the server transports: listens on the port, keeps one session per connection, hands each
	/// received message through the filter to the dispatcher and sends its reply back, binds a logged-on
	/// user to its connection and reports closed connections. A subclass frames the bytes.
	/// </summary>
	internal abstract class ConnectionServer : IConnectionServer
	{
		protected bool isAcceptingConnections;
		protected CbGeneric<AsyncOperation, Message> messageHandler;
		protected volatile bool isDisposed;
		protected IAgileLogger logger = new EmptyAgileLogger();

		private TcpListener listener;
		private ConcurrentDictionary<IPEndPoint, ClientSession> sessions = new ConcurrentDictionary<IPEndPoint, ClientSession>();
		private MessageFilter messageFilter;
		private IMessageDispatcher dispatcher;
		private string bindIP;
		private int port;
		private int maxLengthOfMessage = SOLTADEX.GlobalUtil.MaxLengthOfMessage;
		private int maxMessageSize = -1;
		private int p2pState;
		private int sendBufferSize;
		private int responseTimeout;
		private int writeTimeout = -1;
		private int maxBusyRetries;
		private bool compressed;
		private bool encrypted;
		private event CbGeneric<IPEndPoint> reset;

		public event CbGeneric<IPEndPoint, string, ClientType> ConnectionBound;
		public event CbGeneric<IPEndPoint, DisconnectReason> SomeOneDisconnected;
		public event CbGeneric<MessageKind, Message> MessageReceived2;
		public event CbGeneric<IPEndPoint, Message> MessageSent;
		public event CbGeneric<IPEndPoint, InvalidMessage> InvalidMessageReceived;

		protected ConnectionServer()
		{
			this.messageHandler = new CbGeneric<AsyncOperation, Message>(this.DispatchMessage);
		}

		public abstract ConnectionMode GetTransportInfo();

		public abstract void SetCompressor(MessageCodec codec);

		public abstract MessageCodec GetCompressor();

		internal abstract AsyncOperation CreateSession(NetworkStream stream, IPEndPoint remoteEndPoint);

		/// <summary>
		/// Starts reading a new session.
		/// </summary>
		internal abstract void CloseSession(AsyncOperation session);

		protected abstract void EndAccept(IAsyncResult result);

		public int Port
		{
			get { return this.listener == null ? this.port : ((IPEndPoint)this.listener.LocalEndpoint).Port; }
		}

		public void AddResetHandler(CbGeneric<IPEndPoint> handler)
		{
			this.reset += handler;
		}

		public void SetMessageFilter(MessageFilter filter)
		{
			this.messageFilter = filter;
		}

		public void SetLogger(IAgileLogger logger)
		{
			if (logger != null)
			{
				this.logger = logger;
			}
		}

		public void SetRemoteAddress(string bindIP)
		{
			this.bindIP = bindIP;
		}

		public void SetMaxRetries(int port)
		{
			this.port = port;
		}

		public void SetRetryCount(int maxLengthOfMessage)
		{
			this.maxLengthOfMessage = maxLengthOfMessage;
		}

		/// <summary>
		/// The largest message, header and body together.
		/// </summary>
		protected int GetRetryCount()
		{
			return this.maxLengthOfMessage;
		}

		public void SetMaxMessageSize(int value)
		{
			this.maxMessageSize = value;
		}

		/// <summary>
		/// How many sends may wait on one connection before reading from it pauses; negative for no limit.
		/// </summary>
		protected int GetMaxMessageSize()
		{
			return this.maxMessageSize;
		}

		/// <summary>
		/// The send buffer of each accepted socket; zero or less keeps the system's size.
		/// </summary>
		public void SetSendBufferSize(int size)
		{
			this.sendBufferSize = size;
		}

		public void SetTimeout(int responseTimeout)
		{
			this.responseTimeout = responseTimeout;
		}

		/// <summary>
		/// Milliseconds a write to a connection may block; -1 for no limit.
		/// </summary>
		public void SetWriteTimeout(int milliseconds)
		{
			this.writeTimeout = milliseconds;
		}

		public void SetMaxBusyRetries(int retries)
		{
			this.maxBusyRetries = retries;
		}

		public void SetCompressed(bool compressed)
		{
			this.compressed = compressed;
		}

		public void SetEncrypted(bool encrypted)
		{
			this.encrypted = encrypted;
		}

		public int GetSessionCount()
		{
			return this.sessions.Count;
		}

		public int GetPoolCapacity()
		{
			return this.sendBufferSize;
		}

		/// <summary>
		/// The address the listener is bound to; null or empty for every address.
		/// </summary>
		public string GetServiceName()
		{
			return this.bindIP;
		}

		/// <summary>
		/// True before Initialize and after Dispose: no listener accepts connections.
		/// </summary>
		public bool IsListenerMissing()
		{
			return this.listener == null || this.isDisposed;
		}

		public void SetDispatcher(IMessageDispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		public string GetServerID()
		{
			// A standalone server belongs to no cluster, so its users carry no server ID.
			return null;
		}

		public void SetP2PState(int state)
		{
			this.p2pState = state;
		}

		public virtual void Initialize()
		{
			IPAddress address = string.IsNullOrEmpty(this.bindIP) ? IPAddress.Any : IPAddress.Parse(this.bindIP);
			this.listener = new TcpListener(address, this.port);
			// A client's P2P host listens on the port its server connection goes out from.
			this.listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			this.listener.Start();
			this.isAcceptingConnections = true;
			this.listener.BeginAcceptTcpClient(new AsyncCallback(this.OnAccept), null);
		}

		private void OnAccept(IAsyncResult result)
		{
			TcpClient client;
			try
			{
				client = this.listener.EndAcceptTcpClient(result);
			}
			catch (Exception ex)
			{
				if (!this.isDisposed)
				{
					this.logger.Log(ex, "ConnectionServer.OnAccept", ErrorLevel.Standard);
				}
				return;
			}
			try
			{
				this.listener.BeginAcceptTcpClient(new AsyncCallback(this.OnAccept), null);
				client.NoDelay = true;
				if (this.sendBufferSize > 0)
				{
					client.SendBufferSize = this.sendBufferSize;
				}
				client.GetStream().WriteTimeout = this.writeTimeout <= 0 ? -1 : this.writeTimeout;
				IPEndPoint endPoint = (IPEndPoint)client.Client.RemoteEndPoint;
				AsyncOperation session = this.CreateSession(client.GetStream(), endPoint);
				this.sessions[endPoint] = (ClientSession)session;
				this.CloseSession(session);
			}
			catch (Exception ex)
			{
				// The listener was stopped, or the client went away before its session started.
				client.Close();
				if (!this.isDisposed)
				{
					this.logger.Log(ex, "ConnectionServer.OnAccept", ErrorLevel.Standard);
				}
			}
		}

		/// <summary>
		/// True: a received message is queued on its session and the next read starts at once.
		/// </summary>
		protected bool IsSendEnabled()
		{
			return true;
		}

		/// <summary>
		/// Whether reading goes on after a message was dispatched: not while too many sends wait.
		/// </summary>
		protected bool ShouldDropSession(AsyncOperation session)
		{
			return !((ClientSession)session).GetIsBacklogExceeded();
		}

		/// <summary>
		/// The binary transport takes no handshake before its first header.
		/// </summary>
		protected virtual void VerifyHandshake(AsyncOperation session, byte[] buffer)
		{
		}

		protected void RaiseInvalidMessage(IPEndPoint endPoint, InvalidMessage reason)
		{
			CbGeneric<IPEndPoint, InvalidMessage> handler = this.InvalidMessageReceived;
			if (handler != null)
			{
				handler(endPoint, reason);
			}
		}

		/// <summary>
		/// A received message of an open session (one read before its close is dropped): the client type is taken from it until the user is logged on, after that
		/// it must carry the logged-on user's ID; then the filter, the user manager and the dispatcher
		/// see it, and the dispatcher's reply goes back on the same connection.
		/// </summary>
		protected void DispatchMessage(AsyncOperation session, Message message)
		{
			ClientSession clientSession = (ClientSession)session;
			IPEndPoint endPoint = clientSession.GetRemoteEndPoint();
			BufferedReceiver receiver = session as BufferedReceiver;
			if (receiver != null && receiver.IsClosed())
			{
				return;
			}
			clientSession.MessageReceived();
			MessageKind kind = clientSession.GetLoginState();
			if (kind != MessageKind.Online)
			{
				clientSession.SetClientType(message.Header.GetClientType());
			}
			else if (!clientSession.VerifyUser(message.Header.UserID))
			{
				this.logger.LogWithTime(string.Format("{0} sent a message as {1} but is logged on as {2}.", endPoint, message.Header.UserID, clientSession.UserID));
				return;
			}
			if (this.messageFilter != null && !this.messageFilter.ShouldDispatchMessage(endPoint, kind, message))
			{
				return;
			}
			CbGeneric<MessageKind, Message> received = this.MessageReceived2;
			if (received != null)
			{
				received(kind, message);
			}
			Message reply = this.dispatcher == null ? null : this.dispatcher.DispatchMessage(message);
			if (reply != null)
			{
				this.SendMessage(endPoint, reply, ActionTypeOnChannelIsBusy.Continue);
			}
		}

		public void BindUserToEndPoint(IPEndPoint endPoint, string userID)
		{
			ClientSession session;
			if (!this.sessions.TryGetValue(endPoint, out session))
			{
				return;
			}
			session.Authenticate(userID);
			CbGeneric<IPEndPoint, string, ClientType> handler = this.ConnectionBound;
			if (handler != null)
			{
				handler(endPoint, userID, session.GetClientType());
			}
		}

		public bool SendMessage(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action)
		{
			return this.SendMessage(endPoint, message, action, null);
		}

		/// <summary>
		/// How many sends tagged this way (all sends for null) are being written to the connection.
		/// </summary>
		public int GetPendingCount(IPEndPoint endPoint, string tag)
		{
			ClientSession session;
			return this.sessions.TryGetValue(endPoint, out session) ? session.GetUserCount(tag) : 0;
		}

		public bool SendMessage(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action, string tag)
		{
			ClientSession session;
			if (endPoint == null || !this.sessions.TryGetValue(endPoint, out session))
			{
				return false;
			}
			byte[] bytes = message.ToBytes();
			session.IncrementUserCount(tag);
			try
			{
				lock (session)
				{
					session.GetStream().Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception ex)
			{
				if (ex is IOException || ex is ObjectDisposedException)
				{
					this.DisconnectSession(session, DisconnectReason.NetworkInterrupted);
					return false;
				}
				throw;
			}
			finally
			{
				session.DecrementUserCount(tag);
			}
			CbGeneric<IPEndPoint, Message> sent = this.MessageSent;
			if (sent != null)
			{
				sent(endPoint, message);
			}
			return true;
		}

		/// <summary>
		/// Closes the session and reports it once, however many paths see it go.
		/// </summary>
		protected void DisconnectSession(AsyncOperation session, DisconnectReason reason)
		{
			if (!this.RemoveSession(session))
			{
				return;
			}
			CbGeneric<IPEndPoint, DisconnectReason> handler = this.SomeOneDisconnected;
			if (handler != null)
			{
				handler(session.GetRemoteEndPoint(), reason);
			}
		}

		private bool RemoveSession(AsyncOperation session)
		{
			ClientSession clientSession = (ClientSession)session;
			if (!((ICollection<KeyValuePair<IPEndPoint, ClientSession>>)this.sessions).Remove(new KeyValuePair<IPEndPoint, ClientSession>(clientSession.GetRemoteEndPoint(), clientSession)))
			{
				return false;
			}
			BufferedReceiver receiver = session as BufferedReceiver;
			if (receiver != null)
			{
				receiver.SetClosed();
			}
			try
			{
				session.GetStream().Close();
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, "ConnectionServer.RemoveSession", ErrorLevel.Standard);
			}
			return true;
		}

		public void CloseConnection(IPEndPoint endPoint, DisconnectReason reason)
		{
			ClientSession session;
			if (this.sessions.TryGetValue(endPoint, out session))
			{
				this.DisconnectSession(session, reason);
			}
		}

		public void DropConnection(IPEndPoint endPoint)
		{
			ClientSession session;
			if (this.sessions.TryGetValue(endPoint, out session))
			{
				this.RemoveSession(session);
			}
		}

		/// <summary>
		/// Stops listening and closes every connection; the user manager is told by the reset, not one
		/// disconnect per user.
		/// </summary>
		public void Dispose()
		{
			if (this.isDisposed)
			{
				return;
			}
			this.isDisposed = true;
			IPEndPoint local = null;
			if (this.listener != null)
			{
				local = (IPEndPoint)this.listener.LocalEndpoint;
				this.listener.Stop();
			}
			foreach (ClientSession session in this.sessions.Values)
			{
				this.RemoveSession(session);
			}
			CbGeneric<IPEndPoint> handler = this.reset;
			if (handler != null)
			{
				handler(local);
			}
		}
	}
}
