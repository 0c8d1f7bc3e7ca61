/*
 * Connects the local client to one other user's multimedia device over a MeetingClient channel,
 * and reports each attempt, disconnect and reconnect through events. BeginConnect does its checks
 * on the caller's thread and reports any rejection through ConnectEnded. If the checks pass, it
 * marks the state Connecting and runs DoConnect on a pool task. DoConnect, DisconnectWithReason
 * and Dispose share myLockHelper and the connectionState field, which moves Disconnected →
 * Connecting → Connected and back. Channel events are mapped to a disconnect reason; an offline
 * reason can start DoAutoReconnect, which polls until the owner is reachable and then reruns
 * DoConnect with isReconnecting set. Subclasses choose the device type and fill in the connect and
 * disconnect hooks.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Contracts;
using App.Multimedia;
using Conferencing.Client;
using Connections;
using Policies;
using Resources;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// OMCS连接器的基类，提供了连接器所需要的基本功能。
    /// </summary>
    public class BaseConnectorComponent : Component, IMultimediaConnector
    {
        /// <summary>
        /// Monitor object held by DoConnect, DisconnectWithReason and Dispose. Monitor locks are
        /// re-entrant, so a path that already holds it can call Disconnect without deadlocking.
        /// </summary>
        private object myLockHelper = new object();
        /// <summary>
        /// Volatile because it is written under the lock but read without it by Connected,
        /// BeginConnect and the WatchTrialTime polling loop on other threads.
        /// </summary>
        internal volatile ConnectionState connectionState;
        internal MultimediaManager multimediaManager;
        /// <summary>
        /// Channel chosen by device type; it is fetched again on every BeginConnect, so a connector
        /// can switch channels between attempts.
        /// </summary>
        internal MeetingClient meetingClient;
        protected IAgileLogger soltadexLogger;
        private bool workInSecurityModel;
        private bool isDisposed;
        /// <summary>
        /// Set only when a new attempt is started in BeginConnect. Auto-reconnect and the channel
        /// event filters reuse it to identify the remote owner.
        /// </summary>
        internal string ownerUserId;
        private bool autoReconnect;
        private CbGeneric<string, ConnectorDisconnectedType> disconnectedHandler;
        private CbGeneric<string, ConnectResult> connectEndedHandler;
        private CbGeneric<string> autoReconnectStartHandler;
        private CbGeneric<string> autoReconnectSucceedHandler;
        private CbGeneric<string, ConnectResult> autoReconnectFailedHandler;
        /// <summary>
        /// Set by DisconnectWithReason when a disconnect arrives while an attempt is still
        /// Connecting. DoConnect checks it before dialing, and BeginConnect clears it.
        /// </summary>
        private volatile bool connectCancelled;
        /// <summary>
        /// While true, DoConnect reports its outcome through AutoReconnectSucceed or
        /// AutoReconnectFailed instead of ConnectEnded.
        /// </summary>
        private bool isReconnecting;
        private IContainer components;

        #region C'tor and D'tor
        /// <summary>
        /// 释放连接器，并断开与目标设备的连接。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The lock keeps Dispose from interleaving with an in-flight DoConnect. The isDisposed
            // check makes a second Dispose a no-op.
            object lockHelper = this.myLockHelper;
            lock (lockHelper)
            {
                if (this.isDisposed)
                {
                    return;
                }
                // Both flags are cleared before Disconnect runs, so the teardown it triggers does
                // not schedule an auto-reconnect.
                this.autoReconnect = false;
                this.isDisposed = true;
                // Calls DisconnectWithReason with GuestActiveDisconnect. If an attempt is still
                // Connecting, this only marks it cancelled.
                this.Disconnect();
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// 连接器是否已经被释放？
        /// </summary>
        [Category("SOLTADEX"), Description("连接器是否已经被释放？")]
        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isDisposed;
            }
        }

        #region public member

        /// <summary>
        /// 设备主人的UserID。
        /// </summary>
        [Category("SOLTADEX"), Description("设备主人的UserID。")]
        public string OwnerID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.ownerUserId;
            }
        }
        /// <summary>
        /// 与目标设备是否已连接？
        /// </summary>
        [Category("SOLTADEX"), Description("与目标设备是否已连接？")]
        public bool Connected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reads the volatile state, so it reflects transitions made on the DoConnect or
                // reconnect threads.
                return this.connectionState == ConnectionState.Connected;
            }
        }

        /// <summary>
        /// 在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。
        /// </summary>
        [Category("SOLTADEX"), Description("在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。")]
        public bool AutoReconnect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.autoReconnect;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.autoReconnect = value;
            }
        }

        /// <summary>
        /// 多媒体设备类型
        /// </summary>
        [Category("SOLTADEX"), Description("多媒体设备类型")]
        public virtual MultimediaDeviceType MultimediaDeviceType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Default device type; subclasses override it. BeginConnect uses it to choose the
                // channel and the authorization, and the checks and logs use it as well.
                return MultimediaDeviceType.Camera;
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// 当与目标设备的连接断开时，触发该事件。
        /// </summary>
        [Category("SOLTADEX"), Description("当与目标设备的连接断开时，触发该事件。")]
        public event CbGeneric<string, ConnectorDisconnectedType> Disconnected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: combine against a snapshot, then publish with
                // CompareExchange. If another thread changed the field in the meantime, the
                // returned value differs from the snapshot and the loop retries with the newer
                // list.
                CbGeneric<string, ConnectorDisconnectedType> cbGeneric = this.disconnectedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectorDisconnectedType> a = cbGeneric;
                    CbGeneric<string, ConnectorDisconnectedType> b = (CbGeneric<string, ConnectorDisconnectedType>)Delegate.Combine(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectorDisconnectedType>>(ref this.disconnectedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove. Removing a handler
                // that was never added leaves the list unchanged.
                CbGeneric<string, ConnectorDisconnectedType> cbGeneric = this.disconnectedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectorDisconnectedType> a = cbGeneric;
                    CbGeneric<string, ConnectorDisconnectedType> b = (CbGeneric<string, ConnectorDisconnectedType>)Delegate.Remove(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectorDisconnectedType>>(ref this.disconnectedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 当连接对方设备的尝试结束时，触发此事件。事件参数说明了连接的结果。
        /// </summary>
        [Category("SOLTADEX"), Description("当连接对方设备的尝试结束时，触发此事件。事件参数说明了连接的结果。")]
        public event CbGeneric<string, ConnectResult> ConnectEnded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-swap subscription loop as Disconnected, applied to
                // connectEndedHandler.
                CbGeneric<string, ConnectResult> cbGeneric = this.connectEndedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectResult> a = cbGeneric;
                    CbGeneric<string, ConnectResult> b = (CbGeneric<string, ConnectResult>)Delegate.Combine(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectResult>>(ref this.connectEndedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<string, ConnectResult> cbGeneric = this.connectEndedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectResult> a = cbGeneric;
                    CbGeneric<string, ConnectResult> b = (CbGeneric<string, ConnectResult>)Delegate.Remove(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectResult>>(ref this.connectEndedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。
        /// </summary>
        [Category("SOLTADEX"), Description("在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。")]
        public event CbGeneric<string> AutoReconnectStart
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-swap loop; DoAutoReconnect invokes this handler directly on the
                // reconnect thread.
                CbGeneric<string> cbGeneric = this.autoReconnectStartHandler;
                while (true)
                {
                    CbGeneric<string> a = cbGeneric;
                    CbGeneric<string> b = (CbGeneric<string>)Delegate.Combine(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string>>(ref this.autoReconnectStartHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<string> cbGeneric = this.autoReconnectStartHandler;
                while (true)
                {
                    CbGeneric<string> a = cbGeneric;
                    CbGeneric<string> b = (CbGeneric<string>)Delegate.Remove(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string>>(ref this.autoReconnectStartHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。
        /// </summary>
        [Category("SOLTADEX"), Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。")]
        public event CbGeneric<string> AutoReconnectSucceed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-swap loop as the other events, for autoReconnectSucceedHandler.
                CbGeneric<string> cbGeneric = this.autoReconnectSucceedHandler;
                while (true)
                {
                    CbGeneric<string> a = cbGeneric;
                    CbGeneric<string> b = (CbGeneric<string>)Delegate.Combine(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string>>(ref this.autoReconnectSucceedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<string> cbGeneric = this.autoReconnectSucceedHandler;
                while (true)
                {
                    CbGeneric<string> a = cbGeneric;
                    CbGeneric<string> b = (CbGeneric<string>)Delegate.Remove(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string>>(ref this.autoReconnectSucceedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。
        /// </summary>
        [Category("SOLTADEX"), Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。")]
        public event CbGeneric<string, ConnectResult> AutoReconnectFailed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-swap loop; both DoConnect and DoAutoReconnect read this
                // handler.
                CbGeneric<string, ConnectResult> cbGeneric = this.autoReconnectFailedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectResult> a = cbGeneric;
                    CbGeneric<string, ConnectResult> b = (CbGeneric<string, ConnectResult>)Delegate.Combine(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectResult>>(ref this.autoReconnectFailedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<string, ConnectResult> cbGeneric = this.autoReconnectFailedHandler;
                while (true)
                {
                    CbGeneric<string, ConnectResult> a = cbGeneric;
                    CbGeneric<string, ConnectResult> b = (CbGeneric<string, ConnectResult>)Delegate.Remove(a, value);
                    cbGeneric = Interlocked.CompareExchange<CbGeneric<string, ConnectResult>>(ref this.autoReconnectFailedHandler, b, a);
                    if ((object)cbGeneric == (object)a)
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #region Private Method
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterLogHandlers()
        {
            // Subscribes the five log methods to the connector's own events. Each call adds
            // another copy of every handler, so calling it twice would write each log line twice.
            this.ConnectEnded += this.LogConnectEnded;
            this.Disconnected += this.LogDisconnected;
            this.AutoReconnectStart += this.LogAutoReconnectStart;
            this.AutoReconnectSucceed += this.LogAutoReconnectSucceed;
            this.AutoReconnectFailed += this.LogAutoReconnectFailed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogAutoReconnectFailed(string a, ConnectResult b)
        {
            // Each log handler returns at once unless workInSecurityModel, the manager's
            // SecurityLogEnabled copied in BeginConnect, is true.
            bool flag = this.workInSecurityModel;
            if (!flag)
            {
                return;
            }
            // The formatted line takes the owner, the device type and the failure result as
            // arguments 0 to 2.
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(4184), this.OwnerID, this.MultimediaDeviceType, b);
            this.soltadexLogger.LogWithTime(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogAutoReconnectSucceed(string a)
        {
            bool flag = this.workInSecurityModel;
            if (!flag)
            {
                return;
            }
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(4378), this.OwnerID, this.MultimediaDeviceType);
            this.soltadexLogger.LogWithTime(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogAutoReconnectStart(string a)
        {
            bool flag = this.workInSecurityModel;
            if (!flag)
            {
                return;
            }
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(4538), this.OwnerID, this.MultimediaDeviceType);
            this.soltadexLogger.LogWithTime(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogDisconnected(string a, ConnectorDisconnectedType resason)
        {
            bool flag = this.workInSecurityModel;
            if (!flag)
            {
                return;
            }
            // The reason argument is the ConnectorDisconnectedType passed by DisconnectWithReason.
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(4694), this.OwnerID, this.MultimediaDeviceType, resason);
            this.soltadexLogger.LogWithTime(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogConnectEnded(string a, ConnectResult b)
        {
            bool flag = this.workInSecurityModel;
            if (!flag)
            {
                return;
            }
            string text = string.Format(ResourceStringDecoder.DecodeResourceString(4886), this.OwnerID, this.MultimediaDeviceType, b);
            this.soltadexLogger.LogWithTime(text);
        }
        #endregion

        /// <summary>
        /// 设置连接器所属的MultimediaManager
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMultimediaManager(IMultimediaManager mgr)
        {
            // The cast requires the concrete MultimediaManager; any other IMultimediaManager
            // implementation throws InvalidCastException here. Call this before BeginConnect, or
            // the factory singleton is used instead.
            this.multimediaManager = (MultimediaManager)mgr;
        }

        #region 连接与断开
        /// <summary>
        /// 主动连接目标用户的指定类型的多媒体设备，连接结果由相应事件异步通知。
        /// </summary>
        /// <param name="destUserID">指定的目标UserID</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginConnect(string destUserID)
        {
            if (this.multimediaManager == null)
            {
                this.multimediaManager = (MultimediaManager)MultimediaManagerFactory.GetSingleton();
            }
            // The channel, logger and security-log flag are refreshed on every call, even after
            // disposal. The log handlers depend on soltadexLogger and workInSecurityModel being set
            // here.
            this.meetingClient = this.multimediaManager.GetConnection(this.MultimediaDeviceType);
            this.soltadexLogger = this.multimediaManager.GetLogger();
            this.workInSecurityModel = this.multimediaManager.SecurityLogEnabled;
            // A disposed connector returns silently here, without raising ConnectEnded.
            if (this.isDisposed)
            {
                return;
            }
            if (this.workInSecurityModel)
            {
                string text = string.Format(ResourceStringDecoder.DecodeResourceString(5074), destUserID, this.MultimediaDeviceType);
                this.soltadexLogger.LogWithTime(text);
            }
            // Time gate, applied only when DeviceAccessGate is ready, its state check passes and
            // it is not exempt. Minutes since the manager started are compared with
            // DeviceAccessGate.DelaySeconds. For example, with a value of 30 and a start 31
            // minutes ago, 31 ≥ 30, so TryMinutesLimit is reported.
            if (DeviceAccessGate.IsReady && DeviceAccessGate.HasDefaultOrLegacyState() && !DeviceAccessGate.IsExempt)
            {
                TimeSpan timeSpan = DateTime.Now - this.multimediaManager.GetStartTime();
                bool flag = timeSpan.TotalMinutes >= DeviceAccessGate.DelaySeconds;
                if (flag)
                {
                    this.RaiseConnectEnded(destUserID, ConnectResult.TryMinutesLimit);
                    return;
                }
            }
            // Rejections are checked in a fixed order: no channel, device not authorized, channel
            // offline, then duplicate device user. Each one ends the call with a single
            // ConnectEnded result.
            if (this.meetingClient == null)
            {
                this.RaiseConnectEnded(destUserID, ConnectResult.ChannelUnavailable);
                return;
            }
            bool unauthorized = !this.meetingClient.GetAuthorization().Authorized(this.MultimediaDeviceType);
            if (unauthorized)
            {
                this.RaiseConnectEnded(destUserID, ConnectResult.DeviceUnauthorized);
                return;
            }
            if (!this.meetingClient.Connected)
            {
                this.RaiseConnectEnded(destUserID, ConnectResult.ChannelUnavailable);
                return;
            }
            bool containsUser = this.meetingClient.ContainsDeviceUser(this.MultimediaDeviceType, destUserID);
            // Rejects a second connection to a user already registered for this device type. The
            // one exception is a Camera connector whose target is the local user, so connecting to
            // one's own camera is allowed again.
            if (containsUser && (this.MultimediaDeviceType != MultimediaDeviceType.Camera || destUserID != this.meetingClient.GetLocalUserId()))
            {
                this.RaiseConnectEnded(destUserID, ConnectResult.CantConnectRepeatly);
                return;
            }
            if (this.connectionState == ConnectionState.Connected)
            {
                // Already connected to the same owner: success is reported with no new connection
                // made.
                if (this.ownerUserId == destUserID)
                {
                    this.RaiseConnectEnded(destUserID, ConnectResult.Succeed);
                    return;
                }
                // Already connected to a different owner: the exception goes to the caller rather
                // than through ConnectEnded. Disconnect first before switching owners.
                throw new Exception(ResourceStringDecoder.DecodeResourceString(5294));
            }
            // An attempt is already in flight, so this call is dropped and raises no event; the
            // earlier attempt's result is the one reported.
            if (this.connectionState == ConnectionState.Connecting)
            {
                return;
            }
            this.ownerUserId = destUserID;
            this.connectCancelled = false;
            // Connecting is set before the task starts, so a concurrent BeginConnect returns at
            // the Connecting check. A Disconnect made in this window sets connectCancelled instead
            // of tearing anything down.
            this.connectionState = ConnectionState.Connecting;
            Task.Run(new Action(this.DoConnect));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoConnect()
        {
            // The whole attempt, including the blocking ConnectToUser, runs under the lock. A
            // Disconnect arriving mid-attempt therefore waits and then acts on the final state.
            object lockHelper = this.myLockHelper;
            lock (lockHelper)
            {
                try
                {
                    if (this.isDisposed)
                    {
                        return;
                    }
                    // A cancel recorded while Connecting is consumed here: the state returns to
                    // Disconnected and no result event is raised.
                    if (this.connectCancelled)
                    {
                        this.connectionState = ConnectionState.Disconnected;
                        return;
                    }
                    if (this.connectionState == ConnectionState.Connected)
                    {
                        return;
                    }
                    // Subclass hook that runs before the remote request, still inside the lock.
                    this.BeforeConnect();
                    ConnectResponseContract responseContract = this.meetingClient.ConnectToUser(this.ownerUserId, this.MultimediaDeviceType);
                    bool succeed = responseContract.Result == ConnectResult.Succeed;
                    if (succeed)
                    {
                        // Channel events are subscribed only after success, and
                        // DisconnectWithReason unsubscribes them. A failed attempt leaves no
                        // handlers attached.
                        this.meetingClient.FriendOffline += this.OnFriendOffline;
                        this.meetingClient.ConnectionInterrupted += this.OnConnectionInterrupted;
                        this.meetingClient.DisconnectNotified += this.OnDisconnectNotified;
                        this.meetingClient.AddDeviceUser(this.MultimediaDeviceType, this.ownerUserId);
                        try
                        {
                            // A failing subclass hook is logged and does not undo the connection;
                            // the state still becomes Connected below.
                            this.OnConnectSucceed(responseContract);
                        }
                        catch (Exception ex)
                        {
                            this.soltadexLogger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(5358), this.ownerUserId, this.MultimediaDeviceType), ErrorLevel.Standard);
                        }
                    }
                    // The state is set only after the hooks run, so Connected is not observed
                    // before the device user is registered.
                    this.connectionState = succeed ? ConnectionState.Connected : ConnectionState.Disconnected;
                    if (!this.isReconnecting)
                    {
                        this.RaiseConnectEnded(this.OwnerID, responseContract.Result);
                    }
                    else if (succeed)
                    {
                        ESBasic.Helpers.EventHelper.SpringEventSafelyAsyn<string>(this.soltadexLogger, ResourceStringDecoder.DecodeResourceString(5494), this.autoReconnectSucceedHandler, this.OwnerID);
                    }
                    else
                    {
                        ESBasic.Helpers.EventHelper.SpringEventSafelyAsyn<string, ConnectResult>(this.soltadexLogger, ResourceStringDecoder.DecodeResourceString(5732), this.autoReconnectFailedHandler, this.OwnerID, responseContract.Result);
                    }
                    // The trial watcher runs on its own task, started only when the connection
                    // succeeded and the gate's conditions hold.
                    if (this.Connected && DeviceAccessGate.IsReady && DeviceAccessGate.HasDefaultOrLegacyState())
                    {
                        Task.Run(new Action(this.WatchTrialTime));
                    }
                }
                catch (Exception ex)
                {
                    // Undoes AddDeviceUser in case the failure came after registration.
                    this.meetingClient.RemoveDeviceUser(this.MultimediaDeviceType, this.ownerUserId);
                    ConnectResult connectResult = ConnectResult.ExceptionOccured;
                    // Result mapping: TimeoutException gives Timeout; otherwise an offline channel
                    // gives SelfOffline; any other exception is logged and reported as
                    // ExceptionOccured.
                    if (ex is TimeoutException)
                    {
                        connectResult = ConnectResult.Timeout;
                    }
                    else if (!this.meetingClient.Connected)
                    {
                        connectResult = ConnectResult.SelfOffline;
                    }
                    else
                    {
                        this.soltadexLogger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(5584), this.ownerUserId, this.MultimediaDeviceType), ErrorLevel.Standard);
                    }
                    // If the state is still Connecting, Disconnect only sets connectCancelled,
                    // which the next BeginConnect clears. If it had reached Connected, the full
                    // teardown runs. The state is then forced to Disconnected either way.
                    this.Disconnect();
                    this.connectionState = ConnectionState.Disconnected;
                    if (!this.isReconnecting)
                    {
                        this.RaiseConnectEnded(this.OwnerID, connectResult);
                    }
                    else
                    {
                        ESBasic.Helpers.EventHelper.SpringEventSafelyAsyn<string, ConnectResult>(this.soltadexLogger, ResourceStringDecoder.DecodeResourceString(5732), this.autoReconnectFailedHandler, this.OwnerID, connectResult);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WatchTrialTime()
        {
            // Polls once a second while Connected and stops as soon as the connection drops. Once
            // the minutes since this connect reach DeviceAccessGate.RetryCount, it disconnects
            // with TrialTimeout. For example, with a value of 5, it disconnects after about 300
            // polls.
            DateTime start = DateTime.Now;
            while (this.Connected)
            {
                TimeSpan timeSpan = DateTime.Now - start;
                bool flag = timeSpan.TotalMinutes >= DeviceAccessGate.RetryCount;
                if (flag)
                {
                    this.DisconnectWithReason(ConnectorDisconnectedType.TrialTimeout);
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConnectionInterrupted(MeetingClient sender)
        {
            // The connector subscribes to one channel's events; the reference check ignores
            // interruptions raised for any other MeetingClient instance.
            if (object.ReferenceEquals(this.meetingClient, sender))
            {
                this.DisconnectWithReason(ConnectorDisconnectedType.GuestOffline);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisconnectNotified(string ownerID, MultimediaDeviceType deviceType)
        {
            // The notification must match both the device type and the owner; this leaves other
            // connectors on the same channel unaffected.
            if (deviceType == this.MultimediaDeviceType && this.ownerUserId == ownerID)
            {
                this.DisconnectWithReason(ConnectorDisconnectedType.OwnerActiveDisconnect);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendOffline(MeetingClient sender, string friendID)
        {
            if (this.ownerUserId == friendID)
            {
                this.DisconnectWithReason(ConnectorDisconnectedType.OwnerOffline);
            }
        }

        /// <summary>
        /// 主动断开与对方设备的连接
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
            this.DisconnectWithReason(ConnectorDisconnectedType.GuestActiveDisconnect);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisconnectWithReason(ConnectorDisconnectedType type)
        {
            try
            {
                // Only a Connected state is torn down. Connecting is merely marked cancelled, and
                // Disconnected returns at once, so repeated calls raise Disconnected only once.
                object lockHelper = this.myLockHelper;
                lock (lockHelper)
                {
                    if (this.connectionState == ConnectionState.Connecting)
                    {
                        this.connectCancelled = true;
                        return;
                    }
                    if (this.connectionState != ConnectionState.Connected)
                    {
                        return;
                    }
                    // The state flips first, so any re-entrant or later call returns early.
                    // Teardown then runs in order: unregister the device user, unsubscribe channel
                    // events, ask the remote side to drop, run the subclass hook, notify the
                    // manager, and raise Disconnected.
                    this.connectionState = ConnectionState.Disconnected;
                    this.meetingClient.RemoveDeviceUser(this.MultimediaDeviceType, this.ownerUserId);
                    this.meetingClient.FriendOffline -= this.OnFriendOffline;
                    this.meetingClient.ConnectionInterrupted -= this.OnConnectionInterrupted;
                    this.meetingClient.DisconnectNotified -= this.OnDisconnectNotified;
                    this.meetingClient.RequestDisconnect(this.ownerUserId, this.MultimediaDeviceType);
                    this.OnDisconnect();
                    this.multimediaManager.OnConnectorDisconnected(this, type);
                    ESBasic.Helpers.EventHelper.SpringEventSafelyAsyn<string, ConnectorDisconnectedType>(this.soltadexLogger, ResourceStringDecoder.DecodeResourceString(5820), this.disconnectedHandler, this.ownerUserId, type);
                }
                // Auto-reconnect is decided outside the lock. It needs the connector's and the
                // manager's AutoReconnect both on and the connector not disposed. Only
                // GuestOffline and OwnerOffline qualify, so active disconnects and TrialTimeout do
                // not reconnect.
                bool flag2 = this.autoReconnect && !this.isDisposed && this.multimediaManager.AutoReconnect;
                if (flag2)
                {
                    bool flag3 = type == ConnectorDisconnectedType.GuestOffline || type == ConnectorDisconnectedType.OwnerOffline;
                    if (flag3)
                    {
                        Task.Run(new Action(this.DoAutoReconnect));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from teardown or the manager are logged and not rethrown, so channel
                // event callbacks do not fail because of this method.
                this.soltadexLogger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(5894), this.ownerUserId, this.MultimediaDeviceType), ErrorLevel.Standard);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAutoReconnect()
        {
            try
            {
                // A one-second pause precedes the start notification. AutoReconnectStart is
                // invoked synchronously on this reconnect thread.
                Thread.Sleep(1000);
                if (this.autoReconnectStartHandler != null)
                {
                    this.autoReconnectStartHandler(this.OwnerID);
                }
                this.isReconnecting = true;
                // Polls until the channel is connected (retrying each 1 s) and the owner is online
                // (retrying each 2 s). Turning AutoReconnect off or disposing the connector stops
                // the loop on its next check.
                while (!this.isDisposed && this.autoReconnect)
                {
                    bool connected = this.meetingClient.GetConnection().Connected;
                    if (!connected)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    bool online = this.meetingClient.GetConnection().GetLogonManager().IsUserOnline(this.OwnerID);
                    if (!online)
                    {
                        Thread.Sleep(2000);
                        continue;
                    }
                    // The state is marked Connecting before DoConnect. A BeginConnect during the
                    // attempt then returns early, and a Disconnect only sets the cancel flag.
                    this.connectionState = ConnectionState.Connecting;
                    // Runs the connect on this thread. With isReconnecting true, its result is
                    // reported through the AutoReconnect events instead of ConnectEnded.
                    this.DoConnect();
                    this.isReconnecting = false;
                    break;
                }
            }
            catch (Exception ex)
            {
                this.soltadexLogger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(6058), this.ownerUserId, this.MultimediaDeviceType), ErrorLevel.Standard);
                // Only failures in the polling itself land here, because DoConnect catches its own
                // exceptions. They are reported as ExceptionOccured.
                if (this.autoReconnectFailedHandler != null)
                {
                    this.autoReconnectFailedHandler(this.OwnerID, ConnectResult.ExceptionOccured);
                }
            }
            finally
            {
                // Clears the flag on every exit path, so a later BeginConnect reports through
                // ConnectEnded again.
                this.isReconnecting = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseConnectEnded(string userID, ConnectResult connectResult)
        {
            // All ConnectEnded notifications pass through this helper, including the early
            // rejections in BeginConnect, and it passes the connector's logger along.
            ESBasic.Helpers.EventHelper.SpringEventSafelyAsyn<string, ConnectResult>(this.soltadexLogger, ResourceStringDecoder.DecodeResourceString(5220), this.connectEndedHandler, userID, connectResult);
        }
        #endregion

        /// <summary>
        /// Subclass hook run inside the lock just before the remote connect request. An exception
        /// here is reported as a failed attempt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void BeforeConnect()
        {
        }

        /// <summary>
        /// Subclass hook run after the device user is registered and channel events are attached.
        /// Its exceptions are logged, and the connection stays up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnConnectSucceed(ConnectResponseContract responseContract)
        {
        }

        /// <summary>
        /// Subclass hook run during teardown, after the remote disconnect request and before the
        /// manager is notified.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnDisconnect()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetChannelQuality()
        {
            // Default quality value, which subclasses can override.
            return 10;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new Container();
        }
    }
}
