using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic.Threads;
using Localization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Net.Model;
using Network.Channels;
using Transport5;
using UdpTransport;
using MessageChannels;
using App.UdpSessions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Network.Channels
{
	internal abstract class SocketChannelBase : IChannelBase, IMessageChannel, IDisposable
    {
        protected bool isRunning;
        private EventSafeTrigger eventTrigger;

        public string GetLabel()
        {
            return label;
        }

        public void SetLabel(string a)
        {
            label = a;
        }

        public ChannelState GetSecurityContext()
        {
            return ChannelState.Connected;
        }

        public DateTime GetLastActiveTime()
        {
            return lastActiveTime;
        }

        public int Port
        {
            get
            {
                return port;
            }
        }

        public void SetMaxRetries(int a)
        {
            port = a;
        }

        protected abstract UdpChannel CreateConnectionInfo();

        public virtual void Initialize()
        {
            ConfigureSocket(this.CreateConnectionInfo(), false, null, "");
        }

        public void ConfigureSocket(UdpChannel channel, bool isServer, ConnectionLock connectionLock, string tag)
        {
            serverMode = isServer;
            channel.SetLogger(logger);
            channel.AddError(OnSocketError);
            channel.SetSocketOptionInt(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
            channel.SetSocketOptionInt(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
            // The control code is three bit fields combined with OR, and the cast keeps it as a
            // signed int. It is applied with a single byte holding false before the socket is
            // wrapped or initialized.
            channel.IOControlRaw((int)(-2147483648 | 402653184 | 12), new byte[] { Convert.ToByte(false) }, null);
            // The port is read back from the socket, so a requested port of zero ends up as the
            // port actually bound.
            port = channel.GetLocalPort();
            // The local address is recorded only when the channel is not yet running, so an
            // address set earlier is kept.
            if (!isRunning)
            {
                remoteAddress = channel.GetLocalAddress().ToString();
            }
            // In server mode the session server wraps the raw channel and channel.Initialize is
            // not called here. In client mode the raw channel itself becomes the socket.
            if (serverMode)
            {
                socket = new UdpSessionServer(channel, maxDataSize, logger, connectionLock, tag);
            }
            else
            {
                channel.Initialize();
                socket = channel;
            }
            // The decoder is built from the current mode, options and size limit. Those setters
            // must be called before this method for the values to apply.
            decoder = DecoderFactory.CreateDecoder(connectionMode, clientOptions, maxDataSize, label);
            // The handler is attached last, so the decoder already exists when the first datagram
            // arrives.
            socket.AddDataReceived(OnDataReceived);
        }

        public void Shutdown()
        {
            // Dispose runs on the thread pool, so Shutdown returns without waiting for the socket
            // to close.
            Task.Run(this.Dispose);
        }

        public int GetSendBufferSize()
        {
            return sendBufferSize;
        }

        public void SetSendBufferSize(int a)
        {
            sendBufferSize = a;
        }

        public int GetReceiveBufferSize()
        {
            return receiveBufferSize;
        }

        public void SetTimeout(int a)
        {
            receiveBufferSize = a;
        }

        public int GetRetryCount()
        {
            return maxDataSize;
        }

        public void SetRetryCount(int a)
        {
            maxDataSize = a;
        }

        private void OnSocketError(Exception a)
        {
            // Errors raised after disposal are dropped without logging, because closing the socket
            // can trigger them.
            if (disposed)
            {
                return;
            }
            logger.Log(a, ResourceCipher.ReadEmbeddedString(40068), ErrorLevel.High);
        }

        private void OnDataReceived(IPEndPoint a, byte[] b)
        {
            try
            {
                Envelope envelope = decoder.Decode(a, b);
                // Only envelopes whose IsNone check is true are dispatched. Any other result is
                // logged and raised as InvalidMessageReceived with its kind.
                if (envelope != null && envelope.IsNone())
                {
                    DispatchMessage(envelope.GetEndpoint(), envelope.GetPayload());
                }
                else
                {
                    logger.Log(ResourceCipher.ReadEmbeddedString(40182), string.Format(ResourceCipher.ReadEmbeddedString(40210), envelope.GetEndpoint(), envelope.GetKind()), ResourceCipher.ReadEmbeddedString(40298), ErrorLevel.Standard);
                    eventTrigger.Action<IPEndPoint, InvalidMessage>(ResourceCipher.ReadEmbeddedString(40446), InvalidMessageReceived, envelope.GetEndpoint(), envelope.GetKind());
                }
            }
            catch (Exception exception)
            {
                logger.Log(exception, ResourceCipher.ReadEmbeddedString(40298), ErrorLevel.High);
            }
        }

        protected void DispatchMessage(IPEndPoint a, Message message)
        {
            try
            {
                // Listeners see the incoming message before the dispatcher processes it.
                eventTrigger.Action<Message>(ResourceCipher.ReadEmbeddedString(18340), MessageReceived, message);
                Message response = codec.ProcessMessage(message);
                // A null reply means nothing is sent back. A non-null reply goes to the endpoint
                // the request came from, and MessageSent fires after the send is started.
                if (response != null)
                {
                    byte[] array = response.ToBytes();
                    socket.BeginSend(array, a);
                    eventTrigger.Action<IPEndPoint, Message>(ResourceCipher.ReadEmbeddedString(40494), MessageSent, a, response);
                }
            }
            catch (Exception exception)
            {
                logger.Log(exception, ResourceCipher.ReadEmbeddedString(40520), ErrorLevel.High);
            }
        }

        /// <summary>
        /// Sends synchronously. A null message is ignored without any error.
        /// </summary>
        public void SendMessage(Message message, IPEndPoint a)
        {
            if (message == null)
            {
                return;
            }
            byte[] array = message.ToBytes();
            // An oversized message throws before anything is sent, and MessageSent is not raised
            // for it.
            if (array.Length > maxDataSize)
            {
                throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(40650), message.Header.MessageType));
            }
            socket.Send(array, a);
            eventTrigger.Action<IPEndPoint, Message>(ResourceCipher.ReadEmbeddedString(40494), MessageSent, a, message);
        }

        /// <summary>
        /// Same checks as SendMessage, but the send is started with BeginSend, so this returns
        /// before the data is sent.
        /// </summary>
        public void SendMessageTo(Message message, IPEndPoint a)
        {
            if (message == null)
            {
                return;
            }
            byte[] array = message.ToBytes();
            if (array.Length > maxDataSize)
            {
                throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(40650), message.Header.MessageType));
            }
            socket.BeginSend(array, a);
            eventTrigger.Action<IPEndPoint, Message>(ResourceCipher.ReadEmbeddedString(40494), MessageSent, a, message);
        }

		private bool serverMode;
		protected IAgileLogger logger;
		protected UdpSocket socket;
		private DecoderBase decoder;
		private string label;
		protected int port;
		private DateTime lastActiveTime;
		private string remoteAddress;
		protected Dispatcher codec;
		private ClientOptions clientOptions;
		private ConnectionMode connectionMode;
		private int sendBufferSize;
		private int receiveBufferSize;
		private int maxDataSize;
		private bool disposed;
		private int maxMessageSize;
		private CbGeneric<IMessageChannel> stateListeners;

		public IAgileLogger GetLogger()
		{
			return logger;
		}

		public void SetLogger(IAgileLogger a)
		{
			if (a != null)
			{
				logger = a;
				eventTrigger.AgileLogger = a;
			}
		}

		public ConnectionMode GetTransportInfo()
		{
			return connectionMode;
		}

		public void SetDispatcher(ConnectionMode a)
		{
			connectionMode = a;
		}

		public ClientOptions GetCompressor()
		{
			return clientOptions;
		}

		public void SetCompressor(ClientOptions a)
		{
			clientOptions = a;
		}

		public Dispatcher GetDispatcher()
		{
			return codec;
		}

		public void SetDispatcher(Dispatcher a)
		{
			codec = a;
		}

		public void AttachDispatcher(Dispatcher a)
		{
			codec = a;
		}

		public string GetRemoteAddress()
		{
			return remoteAddress;
		}

		public void SetRemoteAddress(string a)
		{
			remoteAddress = a;
		}

		public int GetMaxMessageSize()
		{
			return maxMessageSize;
		}

		public void SetMaxMessageSize(int a)
		{
			maxMessageSize = a;
		}

		public IUdpServer GetSocket()
		{
			return socket as IUdpServer;
		}

		public bool GetIsServerMode()
		{
			return serverMode;
		}

		public bool IsConnected()
		{
			return disposed;
		}

		public event CbGeneric<Message> MessageReceived;
		
		public event CbGeneric<IPEndPoint, Message> MessageSent;
		
		public event CbGeneric<IPEndPoint, InvalidMessage> InvalidMessageReceived;
		
		public void AddStateListener(CbGeneric<IMessageChannel> a)
		{
			CbGeneric<IMessageChannel> cbGeneric;
			CbGeneric<IMessageChannel> value = stateListeners;
			// This is a lock-free add. If another thread swapped the delegate between the read and
			// CompareExchange, the loop retries with the newer value, so no listener is lost.
			do
			{
				cbGeneric = value;
				CbGeneric<IMessageChannel> value2 = (CbGeneric<IMessageChannel>)Delegate.Combine(cbGeneric, a);
				value = System.Threading.Interlocked.CompareExchange<CbGeneric<IMessageChannel>>(ref stateListeners, value2, cbGeneric);
			}
			while (value != cbGeneric);
		}

		public void RemoveStateListener(CbGeneric<IMessageChannel> a)
		{
			CbGeneric<IMessageChannel> cbGeneric;
			CbGeneric<IMessageChannel> value = stateListeners;
			// This is the removal counterpart of AddStateListener's retry loop. Removing a
			// delegate that is not present leaves the list unchanged.
			do
			{
				cbGeneric = value;
				CbGeneric<IMessageChannel> value2 = (CbGeneric<IMessageChannel>)Delegate.Remove(cbGeneric, a);
				value = System.Threading.Interlocked.CompareExchange<CbGeneric<IMessageChannel>>(ref stateListeners, value2, cbGeneric);
			}
			while (value != cbGeneric);
		}

		public void Dispose()
		{
			// The flag is set before the socket closes, so socket errors raised during teardown
			// are ignored.
			disposed = true;
			socket.Dispose();
			IMessageChannel channel = this;
			// Listeners are notified after the socket is closed and receive this channel. The null
			// check covers the case where no listener was ever added.
			if (stateListeners != null)
			{
				stateListeners(channel);
			}
		}
    }
}
