/*
 * Hosts a TCP server: connection settings are stored by the setters, and Initialize copies them
 * into a listener and wires up its callbacks. Each accepted stream goes through
 * OnTcpConnectionEstablished, which enforces a session cap and a license check, then builds a
 * connection through the abstract CreateConnection. Sends take a synchronous path
 * (SendWithBusyPolicy) or an asynchronous one (BeginSendMessage and OnWriteCompleted), and both
 * report through eventTrigger. Closing always goes through CloseClientConnection under closeLock.
 * StopServer sets isStopped, tears down the listener and sessions, then runs the stopped handlers.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
namespace TcpServerHost
{
    internal abstract partial class TcpServerBase : ConnectionServer.ConnectionCounter
    {
        /// <summary>
        /// Null until Initialize assigns it to OnConnectionMessageReceived. Through it, bytes
        /// received on a connection surface as the MessageReceived event.
        /// </summary>
        internal ESBasic.CbGeneric<TcpServerHost.ClientConnection, byte[]> dataReceivedHandler;
        /// <summary>
        /// Created only in Initialize. StopServer returns early while it is null, and
        /// IsAcceptorActive and RaiseListenerStateChanged dereference it, so those two need
        /// Initialize first.
        /// </summary>
        private ConnectionServer.LicenseState listener;
        private Connections.ConnectionManager connectionManager;
        protected ESBasic.Helpers.EventSafeTrigger eventTrigger;
        private System.DateTime startTime;
        private string bindAddress;
        private int port;
        private int idleTimeout;
        protected ESBasic.Loggers.IAgileLogger logger;
        private int bufferLimitValue;
        private int receiveBufferSize;
        private int writeTimeout;
        /// <summary>
        /// Set true by StopServer and cleared by Initialize. Both the synchronous and the
        /// asynchronous send paths return early while it is true.
        /// </summary>
        protected bool isStopped;
        private bool keepAlive;
        private int maxPendingWrites;
        private int retryCount;
        private bool autoReconnect;
        /// <summary>
        /// Multicast delegate changed only through the compare-and-swap loops below. It is invoked
        /// by StopServer after the listener and sessions are torn down.
        /// </summary>
        private ESBasic.CbGeneric<TcpServerBase> stoppedHandlers;
        /// <summary>
        /// Makes the IsClosed check and SetClosed in CloseClientConnection a single step, so two
        /// threads cannot both close the same connection.
        /// </summary>
        private object closeLock;
        /// <summary>
        /// Starts at 0 and changes only through Interlocked.Increment in NextClientId.
        /// </summary>
        private int lastClientId;

        /// <summary>
        /// Logging starts with an EmptyAgileLogger, so eventTrigger and error logging work before
        /// SetLogFile is called. startTime records when the object was constructed, not when
        /// Initialize ran.
        /// </summary>
        protected TcpServerBase()
        {
            this.connectionManager = new Connections.ConnectionManager();
            this.logger = new ESBasic.Loggers.EmptyAgileLogger();
            this.eventTrigger = new ESBasic.Helpers.EventSafeTrigger();
            this.eventTrigger.AgileLogger = this.logger;
            this.closeLock = new object();
            this.startTime = System.DateTime.Now;
        }

        /// <summary>
        /// A number for each connection created, counted from 1.
        /// </summary>
        internal int NextClientId()
        {
            // Interlocked.Increment returns the new value, so concurrent callers get distinct
            // numbers. After int.MaxValue it wraps to int.MinValue.
            return System.Threading.Interlocked.Increment(ref this.lastClientId);
        }

        public abstract ConnectionMode GetProtocol();
        /// <summary>
        /// Called last for a new connection, after it is registered in connectionManager and
        /// ClientConnected has been raised.
        /// </summary>
        internal abstract void OnConnectionAccepted(TcpServerHost.ClientConnection connection);
        protected abstract void OnAsyncWriteEnd(System.IAsyncResult ar);
        /// <summary>
        /// Called from OnTcpConnectionEstablished after the write timeout is set on the stream and
        /// before the license check.
        /// </summary>
        internal abstract TcpServerHost.ClientConnection CreateConnection(System.Net.Sockets.NetworkStream ns, System.Net.IPEndPoint remote);
        public ConnectionServer.StatusSnapshot GetStatus()
        {
            return default(ConnectionServer.StatusSnapshot);
        }

        public System.DateTime GetStartTime()
        {
            return this.startTime;
        }

        public string GetBindAddress()
        {
            return this.bindAddress;
        }

        public void SetBindAddress(string value)
        {
            this.bindAddress = value;
        }

        public int GetPort()
        {
            return this.port;
        }

        /// <summary>
        /// Besides storing the port, this publishes it as AppDomain data under a resource-decoded
        /// key, where AppDomain.GetData with the same key returns it.
        /// </summary>
        public void SetPort(int value)
        {
            this.port = value;
            System.AppDomain.CurrentDomain.SetData(Resources.ResourceStringDecoder.DecodeResourceString(20782), value);
        }

        public int GetClientCount()
        {
            return this.connectionManager.GetSessionCount();
        }

        public int GetIdleTimeout()
        {
            return this.idleTimeout;
        }

        public void SetIdleTimeout(int value)
        {
            this.idleTimeout = value;
        }

        /// <summary>
        /// Passing null switches back to an EmptyAgileLogger. The new logger is also handed to
        /// eventTrigger, so both log to the same place.
        /// </summary>
        public void SetLogFile(string path)
        {
            if (path == null)
            {
                this.logger = new ESBasic.Loggers.EmptyAgileLogger();
            }
            else
            {
                this.logger = new ESBasic.Loggers.FileAgileLogger(path);
            }

            this.eventTrigger.AgileLogger = this.logger;
        }

        public int GetBufferLimit()
        {
            // This value, not bufferLimitValue, is the session cap checked in
            // OnTcpConnectionEstablished.
            return YZPU5OfG9pdEQ2ZNomm.fc4ZThfjl86ayP0plG2.UB44xr4XhOo().kTq4x9C7wuC;
        }

        public bool IsAcceptorActive()
        {
            // Throws NullReferenceException before Initialize, because listener is still null.
            return listener.IsClientConnected();
        }

        public int GetBufferLimitValue()
        {
            return this.bufferLimitValue;
        }

        public void SetBufferLimitValue(int value)
        {
            this.bufferLimitValue = value;
        }

        public int GetReceiveBufferSize()
        {
            return this.receiveBufferSize;
        }

        public void SetReceiveBufferSize(int value)
        {
            this.receiveBufferSize = value;
        }

        public int GetWriteTimeout()
        {
            return this.writeTimeout;
        }

        public void SetWriteTimeout(int value)
        {
            this.writeTimeout = value;
        }

        public bool IsServerRunning()
        {
            return !this.isStopped;
        }

        public bool GetKeepAlive()
        {
            return this.keepAlive;
        }

        public void SetKeepAlive(bool value)
        {
            this.keepAlive = value;
        }

        public int GetMaxPendingWrites()
        {
            return this.maxPendingWrites;
        }

        public void SetMaxPendingWrites(int value)
        {
            this.maxPendingWrites = value;
        }

        public int GetRetryCount()
        {
            return this.retryCount;
        }

        public void SetRetryCount(int value)
        {
            this.retryCount = value;
        }

        public bool GetAutoReconnect()
        {
            return this.autoReconnect;
        }

        public void SetAutoReconnect(bool value)
        {
            this.autoReconnect = value;
        }

        public event ESBasic.CbGeneric<System.Net.IPEndPoint> ClientConnected;

        public event ESBasic.CbGeneric<System.Net.IPEndPoint> ClientDisconnected;

        public event ESBasic.CbGeneric<int> ClientCountChanged;

        public event ESBasic.CbGeneric<bool> ListenerStateChanged;

        public event ESBasic.CbGeneric<System.Net.IPEndPoint, byte[]> MessageReceived;

        public event ESBasic.CbGeneric<System.Net.IPEndPoint, byte[]> MessageSent;

        /// <summary>
        /// Lock-free add: the handler is combined with a snapshot and published with
        /// CompareExchange. If another thread changed the field in between, CompareExchange returns
        /// that newer value and the loop retries with it, so no concurrent add or remove is lost.
        /// </summary>
        public void AddStoppedHandler(ESBasic.CbGeneric<TcpServerBase> handler)
        {
            ESBasic.CbGeneric<TcpServerBase> expected;
            ESBasic.CbGeneric<TcpServerBase> current = this.stoppedHandlers;
            do
            {
                expected = current;
                ESBasic.CbGeneric<TcpServerBase> combined = (ESBasic.CbGeneric<TcpServerBase>) System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.stoppedHandlers, combined, expected);
            }
            while ((object) current != (object) expected);
        }

        /// <summary>
        /// Same retry loop as AddStoppedHandler. Delegate.Remove leaves the list unchanged when the
        /// handler is not in it, and gives null after the last one is removed.
        /// </summary>
        public void RemoveStoppedHandler(ESBasic.CbGeneric<TcpServerBase> handler)
        {
            ESBasic.CbGeneric<TcpServerBase> expected;
            ESBasic.CbGeneric<TcpServerBase> current = this.stoppedHandlers;
            do
            {
                expected = current;
                ESBasic.CbGeneric<TcpServerBase> remaining = (ESBasic.CbGeneric<TcpServerBase>) System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.stoppedHandlers, remaining, expected);
            }
            while ((object) current != (object) expected);
        }


        /// <summary>
        /// The listener copies the port, autoReconnect, bindAddress, receiveBufferSize and
        /// bufferLimitValue when it is built here. Setting them after Initialize does not reach the
        /// listener.
        /// </summary>
        public virtual void Initialize()
        {
            this.dataReceivedHandler = new ESBasic.CbGeneric<TcpServerHost.ClientConnection, byte[]>(this.OnConnectionMessageReceived);
            this.listener = new ConnectionServer.LicenseState(this.port, this.autoReconnect, this.bindAddress, false, true, null, null);
            this.listener.SetConnectionCounter(this);
            this.listener.TcpConnectionEstablished += new ESBasic.CbGeneric<System.Net.Sockets.NetworkStream, System.Net.EndPoint>(this.OnTcpConnectionEstablished);
            this.listener.SetReceiveBufferSize(this.receiveBufferSize);
            this.listener.SetSendBufferSize(this.bufferLimitValue);
            // Session count changes in connectionManager are forwarded as the ClientCountChanged
            // event by OnClientCountChanged.
            this.connectionManager.AddCountChangedHandler(new ESBasic.CbGeneric<int>(this.OnClientCountChanged));
            this.connectionManager.StartListening();
            this.listener.RefreshListeners();
            // Clearing isStopped lets SendWithBusyPolicy and BeginSendMessage write again after an
            // earlier StopServer.
            this.isStopped = false;
            if (!IsAcceptorActive())
            {
                // When the listener is not active after refreshing, GetPort reports -1 instead of
                // the requested port. The field is set directly rather than through SetPort, so
                // the AppDomain data keeps the requested value.
                this.port = -1;
            }

            // Starts the license monitor with the current logger. Every later accepted connection
            // is checked against its IsStartAllowed.
            Licensing2.LicenseMonitor.Instance.Start(false, this.logger);
        }

        private void OnTcpConnectionEstablished(System.Net.Sockets.NetworkStream stream, System.Net.EndPoint endPoint)
        {
            // The cap is GetBufferLimit(). With a limit of 100 and 100 sessions,
            // the 101st stream is closed before any connection object is created.
            if (this.connectionManager.GetSessionCount() >= this.GetBufferLimit())
            {
                stream.Close();
                stream.Dispose();
                return;
            }

            // writeTimeout is read at each accept, so SetWriteTimeout after Initialize still
            // applies to later connections. On a NetworkStream, WriteTimeout governs synchronous
            // Write calls.
            stream.WriteTimeout = this.writeTimeout;
            TcpServerHost.ClientConnection connection;
            connection = this.CreateConnection(stream, (System.Net.IPEndPoint) endPoint);
            // The connection object already exists at this point. On refusal, only the stream is
            // closed: the connection is never registered and no ClientConnected event is raised.
            if (!Licensing2.LicenseMonitor.Instance.IsStartAllowed)
            {
                stream.Close();
                stream.Dispose();
                return;
            }

            // The session is registered before ClientConnected and OnConnectionAccepted, so
            // handlers and the subclass can already look it up by endpoint.
            this.connectionManager.AddSession(connection);
            this.eventTrigger.Action<System.Net.IPEndPoint>(Resources.ResourceStringDecoder.DecodeResourceString(42872), this.ClientConnected, connection.GetRemoteEndPoint());
            this.OnConnectionAccepted(connection);
        }

        private void OnClientCountChanged(int count)
        {
            this.eventTrigger.Action<int>(Resources.ResourceStringDecoder.DecodeResourceString(42906), this.ClientCountChanged, count);
        }

        public System.Collections.Generic.List<System.Net.IPEndPoint> GetClients()
        {
            return this.connectionManager.GetEndPoints();
        }

        public int GetConnectionCount()
        {
            return this.connectionManager.GetSessionCount();
        }

        public bool IsClientConnected(System.Net.IPEndPoint endPoint)
        {
            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return false;
            }

            return connection.IsBusy();
        }

        /// <summary>
        /// Three-way result: null means no session for the endpoint; otherwise it is the
        /// connection's IsBusy value.
        /// </summary>
        public virtual bool? GetClientState(System.Net.IPEndPoint endPoint)
        {
            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return default(bool?);
            }

            return connection.IsBusy();
        }

        /// <summary>
        /// true resumes accepting via RefreshListeners; false stops the listener without disposing
        /// it, unlike StopServer. Neither case touches isStopped or existing sessions, so sends
        /// keep working. The event is raised after the listener call in both cases.
        /// </summary>
        public void RaiseListenerStateChanged(bool listening)
        {
            if (listening)
            {
                this.listener.RefreshListeners();
            }
            else
            {
                this.listener.Stop();
            }

            this.eventTrigger.Action<bool>(Resources.ResourceStringDecoder.DecodeResourceString(42946), this.ListenerStateChanged, listening);
        }

        public void SendMessage(System.Net.IPEndPoint endPoint, byte[] data)
        {
            // Uses Continue, so the data is written even while the connection reports busy.
            this.SendWithBusyPolicy(endPoint, data, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Unlike SendWithBusyPolicy, this writes the data unsplit and flushes, and ignores
        /// isStopped and the pending-write cap. It raises no MessageSent. An IOException closes the
        /// connection; every other exception is swallowed without logging.
        /// </summary>
        public void WriteToClient(System.Net.IPEndPoint endPoint, byte[] data)
        {
            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return;
            }

            try
            {
                connection.GetStream().Write(data, 0, data.Length);
                connection.GetStream().Flush();
            }
            catch (System.Exception ex)
            {
                if (ex is System.IO.IOException)
                {
                    this.CloseClientConnection(connection);
                }
            }
        }

        public void SendWithBusyPolicy(System.Net.IPEndPoint endPoint, byte[] data, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy actionType)
        {
            // Null or empty data does nothing. Sending also stops once StopServer has set
            // isStopped.
            if (data == null || data.Length == 0 || this.isStopped)
            {
                return;
            }

            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return;
            }

            // With Discard, the data is dropped while IsBusy() is true. With Continue, it is
            // written anyway.
            if (connection.IsBusy() && actionType == SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Discard)
            {
                return;
            }

            // A maxPendingWrites of zero or less turns the cap off. With a cap of 10 and
            // GetPendingWrites() at 10, the client is disconnected instead of written to.
            if (this.maxPendingWrites > 0 && connection.GetPendingWrites() >= this.maxPendingWrites)
            {
                this.CloseClientConnection(connection);
                return;
            }

            bool sent = false;
            try
            {
                // Paired with DecrementPendingWrites in the finally block, so the pair stays balanced even
                // when a write throws.
                connection.IncrementPendingWrites();
                lock (endPoint)
                {
                    // SplitFrames decides how the data is cut. Fragments are written synchronously
                    // in list order without a flush.
                    System.Collections.Generic.List<byte[]> fragments = connection.SplitFrames(data);
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        byte[] fragment = fragments[i];
                        connection.GetStream().Write(fragment, 0, fragment.Length);
                    }
                }

                // Only reached after every fragment was written, so MessageSent below reports
                // whole messages, using the original unsplit data.
                sent = true;
            }
            catch (System.Exception ex)
            {
                if (ex is System.IO.IOException)
                {
                    this.CloseClientConnection(connection);
                }
                else
                {
                    // Failures other than IOException are logged at High level, and the connection
                    // stays open.
                    this.logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(42990), ESBasic.Loggers.ErrorLevel.High);
                }
            }
            finally
            {
                connection.DecrementPendingWrites();
            }

            if (!sent)
            {
                return;
            }

            this.eventTrigger.Action<System.Net.IPEndPoint, byte[]>(Resources.ResourceStringDecoder.DecodeResourceString(40514), this.MessageSent, connection.GetRemoteEndPoint(), data);
        }

        public void SendMessageAsync(System.Net.IPEndPoint endPoint, byte[] data)
        {
            // Asynchronous counterpart of SendMessage, also using Continue for busy connections.
            this.BeginSendMessage(endPoint, data, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);
        }

        public void BeginSendMessage(System.Net.IPEndPoint endPoint, byte[] data, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy actionType)
        {
            // Same early exits as SendWithBusyPolicy: null or empty data, a stopped server, an
            // unknown endpoint, and Discard on a busy connection.
            if (data == null || data.Length == 0 || this.isStopped)
            {
                return;
            }

            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return;
            }

            if (connection.IsBusy() && actionType == SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Discard)
            {
                return;
            }

            try
            {
                // Each fragment starts its own BeginWrite. IncrementPendingWrites is called once per fragment
                // and matched by one DecrementPendingWrites per completion. No maxPendingWrites cap is
                // applied on this path.
                System.Collections.Generic.List<byte[]> fragments = connection.SplitFrames(data);
                for (int i = 0; i < fragments.Count; i++)
                {
                    connection.IncrementPendingWrites();
                    byte[] fragment = fragments[i];
                    connection.GetStream().BeginWrite(fragment, 0, fragment.Length, new System.AsyncCallback(this.OnWriteCompleted), new TcpServerBase.WriteState(connection, fragment));
                }
            }
            catch (System.Exception ex)
            {
                connection.DecrementPendingWrites();
                // This path also closes the connection on ObjectDisposedException and
                // InvalidOperationException. Other failures are logged at Standard level.
                if (ex is System.IO.IOException || ex is System.ObjectDisposedException || ex is System.InvalidOperationException)
                {
                    this.CloseClientConnection(connection);
                }
                else
                {
                    this.logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(43158), ESBasic.Loggers.ErrorLevel.Standard);
                }
            }
        }

        private void OnWriteCompleted(System.IAsyncResult result)
        {
            // The WriteState built for each BeginWrite gives the callback both the connection
            // whose stream must be ended and the fragment to report.
            TcpServerBase.WriteState state = (TcpServerBase.WriteState) result.AsyncState;
            // Runs before the early return and outside the try, so every completed BeginWrite
            // releases its pending-write count, even for a closed connection or a failing
            // EndWrite.
            state.GetConnection().DecrementPendingWrites();
            try
            {
                // Once IsClosed() is true, EndWrite and MessageSent are skipped for this
                // fragment.
                if (state.GetConnection().IsClosed())
                {
                    return;
                }

                state.GetConnection().GetStream().EndWrite(result);
                // Raised once per fragment with that fragment's bytes. A message split into 3
                // fragments produces 3 MessageSent events here, but only 1 on the synchronous
                // path.
                this.eventTrigger.Action<System.Net.IPEndPoint, byte[]>(Resources.ResourceStringDecoder.DecodeResourceString(40514), this.MessageSent, state.GetConnection().GetRemoteEndPoint(), state.GetPayload());
            }
            catch (System.Exception ex)
            {
                // IOException and ObjectDisposedException close the connection; anything else is
                // logged at High level.
                if (ex is System.IO.IOException || ex is System.ObjectDisposedException)
                {
                    this.CloseClientConnection(state.GetConnection());
                }
                else
                {
                    this.logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(43326), ESBasic.Loggers.ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// The first caller marks the connection closed, closes and disposes its stream and removes
        /// its session. Later calls stop at the IsClosed check, so this method raises
        /// ClientDisconnected at most once per connection.
        /// </summary>
        internal void CloseClientConnection(TcpServerHost.ClientConnection connection)
        {
            lock (this.closeLock)
            {
                if (connection.IsClosed())
                {
                    return;
                }

                // Marked closed before the stream is closed, so pending OnWriteCompleted callbacks
                // see IsClosed and skip EndWrite.
                connection.SetClosed(true);
                connection.GetStream().Close();
                connection.GetStream().Dispose();
                this.connectionManager.RemoveSession(connection.GetRemoteEndPoint());
            }

            // Raised after the lock is released, so ClientDisconnected handlers do not run while
            // holding closeLock.
            this.eventTrigger.Action<System.Net.IPEndPoint>(Resources.ResourceStringDecoder.DecodeResourceString(43498), this.ClientDisconnected, connection.GetRemoteEndPoint());
        }

        public void CloseClient(System.Net.IPEndPoint endPoint)
        {
            TcpServerHost.ClientConnection connection = this.connectionManager.GetSession(endPoint);
            if (connection == null)
            {
                return;
            }

            this.CloseClientConnection(connection);
        }

        public void ResetConnections()
        {
            // Closes sessions through connectionManager only. The listener keeps accepting and
            // isStopped is unchanged.
            this.connectionManager.CloseAll();
        }

        public bool HasClient(System.Net.IPEndPoint endPoint)
        {
            return this.connectionManager.ContainsSession(endPoint);
        }

        public void StopServer()
        {
            // Set before the null check, so sends are refused even if Initialize never ran. In
            // that case the stopped handlers are not invoked.
            this.isStopped = true;
            if (this.listener == null)
            {
                return;
            }

            this.listener.Stop();
            this.listener.Dispose();
            this.connectionManager.CloseAll();
            // The delegate is copied to a local, so a concurrent RemoveStoppedHandler cannot turn
            // it null between the check and the call. Handlers run on the thread that called
            // StopServer.
            ESBasic.CbGeneric<TcpServerBase> handlers = this.stoppedHandlers;
            if (handlers != null)
            {
                handlers(this);
            }
        }

        public void StopAsync()
        {
            // Returns before stopping finishes. StopServer and the stopped handlers then run on a
            // thread-pool thread.
            System.Threading.ThreadPool.QueueUserWorkItem(state => this.StopServer());
        }

        internal void OnConnectionMessageReceived(TcpServerHost.ClientConnection connection, byte[] data)
        {
            // Reached through dataReceivedHandler, and reports the data with the sending
            // connection's remote endpoint.
            this.eventTrigger.Action<System.Net.IPEndPoint, byte[]>(Resources.ResourceStringDecoder.DecodeResourceString(18340), this.MessageReceived, connection.GetRemoteEndPoint(), data);
        }

        internal partial class WriteState
        {
            private TcpServerHost.ClientConnection connection;
            private byte[] payload;

            /// <summary>
            /// Pairs one connection with one fragment for a single BeginWrite, and becomes that
            /// call's AsyncState.
            /// </summary>
            public WriteState(TcpServerHost.ClientConnection connection, byte[] payload)
            {
                this.connection = connection;
                this.payload = payload;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public TcpServerHost.ClientConnection GetConnection()
            {
                return this.connection;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetConnection(TcpServerHost.ClientConnection value)
            {
                this.connection = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public byte[] GetPayload()
            {
                return this.payload;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetPayload(byte[] value)
            {
                this.payload = value;
            }
        }
    }
}
