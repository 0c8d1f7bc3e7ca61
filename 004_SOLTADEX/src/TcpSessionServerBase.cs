using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using Networking;
using ProxyConnector;
using Resources;
using Message = Message;

/// <summary>
/// Client TCP connection that dials directly or through a SOCKS5 connector, sends within size and
/// queue limits, raises connection events and can rebuild itself after errors.
/// </summary>
internal abstract class TcpSessionServerBase : ClientConnection, ISendable, IRemoteEndPoint, IDisposable
{
    internal static bool ShutdownRequested;
    protected IPEndPoint ServerEndPoint;
    private TcpDialer dialer;
    protected NetworkStream DataStream;
    private EventSafeTrigger eventSt;
    private bool stopRequested;
    private DateTime lastConnectTime;
    private int receiveTimeout;
    private int bufferSize;
    private int maxMessageSize;
    private volatile bool connected;
    private Payload connectionState;
    private AgileIPE agileIPE;
    private int port;
    private int queueLimit;
    private int asyncSendingCount;
    private int syncSendingCount;
    protected DispatcherBase MessageHandler;
    protected IAgileLogger Logger;
    private bool bAutoReconnect;
    private int writeTimeout;
    private Socks5Connector streamFactory;
    private bool disposed;
    private bool hasHost;
    private string host;
    private CbGeneric reconnectCallback;
    private CbGeneric<IRemoteEndPoint> disposing;
    private object connectMutex;
    private object reconnectMutex;
    private volatile bool isRebuilding_Flag;

    public abstract MessageType GetSettings();
    protected abstract void OnConnected();

    public bool IsStopRequested()
    {
        return this.stopRequested;
    }

    public ChannelKind GetErrorKind()
    {
        return ChannelKind.Tcp;
    }

    public DateTime GetLastConnectTime()
    {
        return this.lastConnectTime;
    }

    public int GetReceiveTimeout()
    {
        return this.receiveTimeout;
    }

    public void SetReceiveTimeout(int value)
    {
        this.receiveTimeout = value;
    }

    public int GetBufferSize()
    {
        return this.bufferSize;
    }

    public void SetBufferSize(int value)
    {
        this.bufferSize = value;
    }

    public int GetMaxMessageSize()
    {
        return this.maxMessageSize;
    }

    public void SetMaxMessageSize(int value)
    {
        this.maxMessageSize = value;
    }

    public bool Connected
    {
        get { return this.connected; }
    }

    public Payload GetConnectionState()
    {
        return this.connectionState;
    }

    public void SetConnectionState(Payload value)
    {
        this.connectionState = value;
    }

    public AgileIPE GetEndpoint()
    {
        return this.agileIPE;
    }

    public void SetEndpoint(AgileIPE value)
    {
        this.agileIPE = value;
    }

    public int Port
    {
        get { return this.port; }
    }

    public void SetPort(int value)
    {
        this.port = value;
    }

    public int GetQueueLimit()
    {
        return this.queueLimit;
    }

    public void SetQueueLimit(int value)
    {
        this.queueLimit = value;
    }

    public bool IsQueueFull()
    {
        // A negative limit turns the queue check off.
        if (this.queueLimit < 0)
        {
            return false;
        }

        // Full only when pending writes exceed the limit. With a limit of 10, ten in-flight writes
        // are accepted and the eleventh makes the queue full.
        return this.syncSendingCount + this.asyncSendingCount > this.queueLimit;
    }

    public DispatcherBase GetMessageHandler()
    {
        return this.MessageHandler;
    }

    public void SetMessageHandler(DispatcherBase value)
    {
        this.MessageHandler = value;
    }

    public void UseMessageHandler(DispatcherBase handler)
    {
        this.MessageHandler = handler;
    }

    public IAgileLogger GetLogger()
    {
        return this.Logger;
    }

    public void SetLogger(IAgileLogger value)
    {
        if (null == value)
        {
            return;
        }

        this.Logger = value;
        this.eventSt.AgileLogger = value;
    }

    public bool AutoReconnect
    {
        get { return this.bAutoReconnect; }
        set { this.bAutoReconnect = value; }
    }

    public int GetWriteTimeout()
    {
        return this.writeTimeout;
    }

    public void SetWriteTimeout(int value)
    {
        this.writeTimeout = value;
        // Zero or negative becomes -1, which NetworkStream.WriteTimeout treats as infinite. It
        // rejects other non-positive values.
        if (this.writeTimeout <= 0)
        {
            this.writeTimeout = -1;
        }
    }

    public Socks5Connector GetStreamFactory()
    {
        return this.streamFactory;
    }

    public void SetStreamFactory(Socks5Connector value)
    {
        this.streamFactory = value;
    }

    public bool IsDisposed()
    {
        return this.disposed;
    }

    public string GetHost()
    {
        return this.host;
    }

    public void SetHost(string value)
    {
        this.host = value;
        this.hasHost = value != null;
    }

    public CbGeneric GetReconnectCallback()
    {
        return this.reconnectCallback;
    }

    public void SetReconnectCallback(CbGeneric value)
    {
        this.reconnectCallback = value;
    }

    public event CbGeneric<Message> MessageReceived;
    public event CbGeneric<IPEndPoint, Message> MessageSent;
    public event CbGeneric<IPEndPoint, InvalidMessage> InvalidMessageReceived;
    public event CbGeneric ConnectionInterrupted;
    public event CbGeneric ConnectionRebuildStart;
    public event CbGeneric ConnectionRebuildFailure;
    public event CbGeneric ConnectionRebuildSucceed;

    public void AddDisposing(CbGeneric<IRemoteEndPoint> handler)
    {
        // Lock-free add. The CompareExchange retry repeats until no other thread changed the
        // delegate in between.
        CbGeneric<IRemoteEndPoint> current = this.disposing;
        CbGeneric<IRemoteEndPoint> original;
        do
        {
            original = current;
            CbGeneric<IRemoteEndPoint> combined = (CbGeneric<IRemoteEndPoint>)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref this.disposing, combined, original);
        }
        while (current != original);
    }

    public void RemoveDisposing(CbGeneric<IRemoteEndPoint> handler)
    {
        CbGeneric<IRemoteEndPoint> current = this.disposing;
        CbGeneric<IRemoteEndPoint> original;
        do
        {
            original = current;
            CbGeneric<IRemoteEndPoint> remaining = (CbGeneric<IRemoteEndPoint>)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref this.disposing, remaining, original);
        }
        while (current != original);
    }

    public void Initialize()
    {
        if (!this.hasHost)
        {
            this.host = null;
        }

        // Writes pending on the previous stream never decrement these counters, so they start
        // again from zero.
        this.syncSendingCount = 0;
        this.asyncSendingCount = 0;

        if (this.streamFactory != null)
        {
            // On the proxy path the dialer comes back through the out parameter.
            this.DataStream = this.streamFactory.ConnectThroughProxy(this.agileIPE.IPAddress, this.agileIPE.Port, this.bufferSize, this.receiveTimeout, out this.dialer);
        }
        else
        {
            this.dialer = new TcpDialer(this.agileIPE.IPAddress, this.agileIPE.Port, this.port, this.host);
            this.dialer.ReceiveBufferSize = this.bufferSize;
            this.dialer.SetReceiveTimeout(this.receiveTimeout);
            this.DataStream = this.dialer.Connect();
        }

        this.DataStream.WriteTimeout = this.writeTimeout;
        this.host = this.dialer.LocalAddress;
        this.port = this.dialer.LocalPort;
        this.ServerEndPoint = this.agileIPE.IPEndPoint;
        // Set only after the stream and endpoints are assigned.
        this.connected = true;
        this.OnConnected();
        ShutdownRequested = true;
    }

    protected void CloseStream(NetworkStream targetStream, bool bWhenError)
    {
        // A late error from a stream that has since been replaced must not close the current
        // connection.
        if (targetStream != this.DataStream)
        {
            return;
        }

        if (!this.connected)
        {
            return;
        }

        // The flag is checked again under the lock so that only one caller closes the connection
        // and raises ConnectionInterrupted.
        lock (this.connectMutex)
        {
            if (!this.connected)
            {
                return;
            }

            this.connected = false;
            this.stopRequested = false;
        }

        this.dialer.Dispose();
        this.eventSt.ActionAsyn(ResourceStringDecoder.DecodeResourceString(7310), this.ConnectionInterrupted);

        // Only error-driven closes start a background rebuild. Disposed connections never do.
        if (this.bAutoReconnect && bWhenError && !this.disposed)
        {
            Thread.Sleep(5000);
            Task.Run(new Action(this.ReconnectInBackground));
        }
    }

    public void Disconnect(bool reconnectNow)
    {
        if (!this.connected)
        {
            return;
        }

        if (this.DataStream != null)
        {
            this.DataStream.Close();
            this.DataStream.Dispose();
        }

        // reconnectNow inverts the error flag. With true, the rebuild runs below on this thread
        // instead of in the background. With false, auto-reconnect may still start one.
        this.CloseStream(this.DataStream, !reconnectNow);

        if (reconnectNow)
        {
            this.Reconnect(5000);
        }
    }

    protected void DispatchMessage(Message message)
    {
        try
        {
            this.eventSt.Action<Message>(ResourceStringDecoder.DecodeResourceString(18340), this.MessageReceived, message);

            Message response = this.MessageHandler.HandleMessage(message);
            if (response != null)
            {
                // Replies use Continue, so a full queue does not drop them.
                this.TrySend(response, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }
        catch (Exception ex)
        {
            // Handler exceptions are logged and not rethrown to the caller.
            this.Logger.Log(ex.GetType().ToString(), ex.Message, ResourceStringDecoder.DecodeResourceString(47244), ErrorLevel.High);
        }
    }

    public void Reconnect(int interval)
    {
        // This unlocked pre-check is repeated under reconnectMutex, because another thread may
        // have reconnected while this one waited.
        if (this.isRebuilding_Flag || this.connected || this.disposed)
        {
            return;
        }

        lock (this.reconnectMutex)
        {
            if (this.connected)
            {
                return;
            }

            this.isRebuilding_Flag = true;
            this.eventSt.Action(ResourceStringDecoder.DecodeResourceString(24644), this.ConnectionRebuildStart);

            // Clears the local port recorded from the last connection before dialing again.
            this.port = 0;
            // Retries with no cap, waiting interval ms after each failure, until connected or
            // disposed.
            while (!this.disposed)
            {
                try
                {
                    this.Initialize();
                    this.isRebuilding_Flag = false;
                    break;
                }
                catch
                {
                    Thread.Sleep(interval);
                }
            }
        }

        // After the loop, connected is false only if disposal ended the retries.
        if (this.connected)
        {
            if (null != this.reconnectCallback)
            {
                try
                {
                    // Callback exceptions are swallowed so ConnectionRebuildSucceed is still
                    // raised.
                    this.reconnectCallback.Invoke();
                }
                catch
                {
                }
            }

            this.eventSt.Action(ResourceStringDecoder.DecodeResourceString(7098), this.ConnectionRebuildSucceed);
            return;
        }

        this.eventSt.Action(ResourceStringDecoder.DecodeResourceString(47416), this.ConnectionRebuildFailure);
    }

    public void Dispose()
    {
        if (this.disposed)
        {
            return;
        }

        this.disposed = true;
        // Cleared first, so closing below cannot schedule a reconnect.
        this.bAutoReconnect = false;

        if (this.DataStream != null)
        {
            this.DataStream.Close();
            this.DataStream.Dispose();
            // With DataStream null, CloseStream(null) still matches it and runs. It passes no
            // error flag, so no rebuild starts.
            this.DataStream = null;
        }

        this.CloseStream(this.DataStream, false);

        if (null != this.disposing)
        {
            this.disposing.Invoke(this);
        }
    }

    public void DisposeInBackground()
    {
        Task.Run(new Action(this.Dispose));
    }

    public bool TrySend(Message message, bool asynchronous, ActionTypeOnChannelIsBusy actionOnBusy)
    {
        if (message == null || !this.connected)
        {
            return false;
        }

        // A full queue rejects the message only under Discard. Other actions send anyway.
        if (this.IsQueueFull() && actionOnBusy == ActionTypeOnChannelIsBusy.Discard)
        {
            return false;
        }

        byte[] buffer = message.ToBytes();
        // The limit applies to the serialized bytes, not the message object.
        if (buffer.Length > this.maxMessageSize)
        {
            string log = string.Format(ResourceStringDecoder.DecodeResourceString(47468), buffer.Length, message.Header.MessageType);
            this.Logger.Log(ResourceStringDecoder.DecodeResourceString(47608), log, ResourceStringDecoder.DecodeResourceString(47650), ErrorLevel.High);
            return false;
        }

        if (asynchronous)
        {
            return this.SendAsynchronous(buffer, message);
        }

        return this.SendSynchronous(buffer, message);
    }

    private bool SendSynchronous(byte[] buffer, Message message)
    {
        bool sent = false;
        // The stream is captured once, so an error closes only the stream that was written to.
        NetworkStream targetStream = this.DataStream;
        try
        {
            Interlocked.Increment(ref this.syncSendingCount);
            targetStream.Write(buffer, 0, buffer.Length);
            sent = true;
        }
        catch (Exception ex)
        {
            if (ex is IOException || ex is ObjectDisposedException)
            {
                this.CloseStream(targetStream, true);
            }
            else
            {
                this.Logger.Log(ex, ResourceStringDecoder.DecodeResourceString(47804), ErrorLevel.Standard);
            }
        }
        finally
        {
            Interlocked.Decrement(ref this.syncSendingCount);
            // Clamped because Initialize may have reset the counter while this write was in
            // flight.
            if (this.syncSendingCount < 0)
            {
                this.syncSendingCount = 0;
            }
        }

        if (sent)
        {
            this.eventSt.Action<IPEndPoint, Message>(ResourceStringDecoder.DecodeResourceString(40514), this.MessageSent, this.agileIPE.IPEndPoint, message);
        }

        return sent;
    }

    private bool SendAsynchronous(byte[] buffer, Message message)
    {
        NetworkStream targetStream = this.DataStream;
        try
        {
            Interlocked.Increment(ref this.asyncSendingCount);
            targetStream.BeginWrite(buffer, 0, buffer.Length, new AsyncCallback(this.OnWriteCompleted), new Parameter<NetworkStream, Message>(targetStream, message));
            return true;
        }
        catch (Exception ex)
        {
            // BeginWrite threw, so no completion callback will decrement the counter.
            Interlocked.Decrement(ref this.asyncSendingCount);
            if (ex is IOException || ex is ObjectDisposedException)
            {
                this.CloseStream(targetStream, true);
            }
            else
            {
                this.Logger.Log(ex, ResourceStringDecoder.DecodeResourceString(47954), ErrorLevel.Standard);
            }

            return false;
        }
    }

    private void OnWriteCompleted(IAsyncResult ar)
    {
        Parameter<NetworkStream, Message> state = (Parameter<NetworkStream, Message>)ar.AsyncState;
        // Completions for a replaced stream, or arriving after disconnect, are dropped.
        if (!this.connected || state.Arg1 != this.DataStream)
        {
            return;
        }

        try
        {
            try
            {
                state.Arg1.EndWrite(ar);
                this.eventSt.Action<IPEndPoint, Message>(ResourceStringDecoder.DecodeResourceString(40514), this.MessageSent, this.agileIPE.IPEndPoint, state.Arg2);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    this.CloseStream(state.Arg1, true);
                }
            }
        }
        finally
        {
            if (this.connected)
            {
                Interlocked.Decrement(ref this.asyncSendingCount);
                if (this.asyncSendingCount < 0)
                {
                    this.asyncSendingCount = 0;
                }
            }
        }
    }

    protected void OnInvalidMessage(IPEndPoint remoteEndPoint, InvalidMessage info)
    {
        this.eventSt.Action<IPEndPoint, InvalidMessage>(ResourceStringDecoder.DecodeResourceString(40466), this.InvalidMessageReceived, remoteEndPoint, info);
    }

    public void RequestStop()
    {
        this.stopRequested = true;
    }

    public int GetPendingWriteCount()
    {
        return this.syncSendingCount + this.asyncSendingCount;
    }

    private void ReconnectInBackground()
    {
        this.Reconnect(5000);
    }
}
