/*
 * Connects a participant's whiteboard panel to an owner's shared whiteboard work over a meeting
 * channel, and keeps the panel in step with that work. BeginConnect checks the channel and the
 * state on the caller's thread. DoConnect then loads the work on a background task, joins the
 * broadcast group keyed by the owner and raises ConnectEnded, or on a rebuild
 * AutoReconnectStart/Succeed/Failed. Disconnect undoes the group membership and handler; a channel
 * interruption disconnects with GuestOffline so ConnectionRebuildSucceed can start DoConnect again
 * when AutoReconnect is on. The status, rebuildConn and rebook fields carry the connection state
 * between these paths, and a back video connector can feed frames drawn under the page.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Paint;
using System.Drawing;
using System.ComponentModel;
using ESBasic.Loggers;
using ESBasic.Helpers;
using SOLTADEX.Communication.Basic;
using Conferencing.Client;
using Policies;
using Resources;
using PaintSync;
using IdGeneration;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// 动态课件白板连接器：参加者端（被动端）
    /// </summary>
    public class DynamicWhiteBoardConnector : IDisposable
    {
        #region 声明

        /// <summary>
        /// Optional panel. Every use is null-checked, so the connector also runs without a UI.
        /// </summary>
        IWhiteBoardPanel whiteBoardControl;
        /// <summary>
        /// The loaded whiteboard work. DoConnect sets it and Disconnect clears it, so members that
        /// use it check work or status first.
        /// </summary>
        Work work;
        /// <summary>
        /// Created anew by each DoConnect run, for the current owner key.
        /// </summary>
        WBOutter workOutter;
        /// <summary>
        /// Resolved in BeginConnect from SetMultimediaManager, or else from the singleton. It also
        /// supplies logger and securityLog.
        /// </summary>
        App.Multimedia.MultimediaManager multimediaManager;
        /// <summary>
        /// Obtained once by InitializeChannel and kept for the connector's lifetime.
        /// </summary>
        MeetingClient multiChannel;

        IAgileLogger logger;
        /// <summary>
        /// True while the current or next DoConnect run is a rebuild after a GuestOffline
        /// disconnect. DoConnect reads it to choose between ConnectEnded and the AutoReconnect
        /// events.
        /// </summary>
        bool rebuildConn;
        /// <summary>
        /// Copied from the manager in BeginConnect. The Default* handlers log only when it is set,
        /// and logger is assigned just before it, so logger is non-null whenever they log.
        /// </summary>
        bool securityLog;

        /// <summary>
        /// Latest frame from the back video connector, drawn under the page at the origin.
        /// </summary>
        SoltadexImage backVideoFrame = null;

        internal string ownerId;
        /// <summary>
        /// Volatile because DoConnect writes it on a pool thread while callers read it through
        /// Connected, Disconnect and the property setters.
        /// </summary>
        private volatile ConnectionState status;
        /// <summary>
        /// Set when Disconnect is called during Connecting. DoConnect checks it after a successful
        /// load and disconnects at once, so a request made mid-connect is not lost.
        /// </summary>
        private volatile bool rebook;
        private int timeout4LoadContent;
        private Size pageSize;
        /// <summary>
        /// Background for pages when courseware is not used. It is applied on page changes, and to
        /// page 0 by BackImageOfPage.
        /// </summary>
        SoltadexImage backImageOnPaper = null;
        private bool autoReconnect;
        private Point coursewareMemberLocation;
        private bool lazyLoadCoursewareImage;
        private object tag;
        private IVideoConnector backVideoConnector;

        /// <summary>
        /// 绘制背景时触发此事件，可借此绘制更多自定义内容。
        /// </summary>
        public event CbGeneric<ISysRender> DrawCustomizedBackground;

        /// <summary>
        /// Hooked to the panel's DrawFirst, so it runs before page content. The back video frame is
        /// drawn at its own size from the top-left corner, then DrawCustomizedBackground
        /// subscribers add to the same render.
        /// </summary>
        private void InvokeDrawCustomizedBackground(ISysRender render)
        {
            if (this.backVideoFrame != null)
            {
                render.DrawImage(this.backVideoFrame, new System.Drawing.Rectangle(new Point(0, 0), this.backVideoFrame.Size));
            }

            if (this.DrawCustomizedBackground != null)
            {
                this.DrawCustomizedBackground(render);
            }
        }

        private void DrawBackVideoFrame(ISysRender render)
        {
            if (this.backVideoFrame != null)
            {
                render.DrawImage(this.backVideoFrame, new System.Drawing.Rectangle(new Point(0, 0), this.backVideoFrame.Size));
            }
        }

        #endregion

        /// <summary>
        /// The panel the board is shown in (may be null). A new connector loads content for 5 seconds
        /// at most, has a 1024x768 page and loads courseware images lazily.
        /// </summary>
        public DynamicWhiteBoardConnector(IWhiteBoardPanel panel)
        {
            this.whiteBoardControl = panel;
            this.timeout4LoadContent = 5;
            this.pageSize = new Size(1024, 768);
            this.lazyLoadCoursewareImage = true;
            if (this.whiteBoardControl != null)
            {
                // Subscribed in the constructor, so the back video frame and custom background are
                // drawn even while not connected.
                this.whiteBoardControl.DrawFirst += this.InvokeDrawCustomizedBackground;
            }

            // The default handlers only log, so handlers a caller adds to these events run
            // alongside them.
            this.RegistMultimediaManagerEvents();
        }

        /// <summary>
        /// Raised through ViewChangedPassive. It only repaints the panel; the page index and view
        /// IDs are not used.
        /// </summary>
        void committer_CommitSuccessfully(int pageIndex, List<string> viewIDs)
        {
            if (this.whiteBoardControl != null)
            {
                this.whiteBoardControl.RefreshWhiteboard();
            }
        }

        /// <summary>
        /// Raised through ViewRemovedPassive. Like the handler above, it only asks the panel to
        /// repaint.
        /// </summary>
        void takeOverer_TakingOvered(int pageIndex, string viewID)
        {
            if (this.whiteBoardControl != null)
            {
                this.whiteBoardControl.RefreshWhiteboard();
            }
        }

        /// <summary>
        /// Wires the connector's own events to logging handlers; the constructor calls it once.
        /// </summary>
        void RegistMultimediaManagerEvents()
        {
            this.ConnectEnded += this.DefaultConnectEnded;
            this.Disconnected += this.DefaultDisconnected;
            this.AutoReconnectStart += this.DefaultAutoReconnectStart;
            this.AutoReconnectFailed += this.DefaultAutoReconnectFailed;
            this.AutoReconnectSucceed += this.DefaultAutoReconnectSucceed;
        }

        /// <summary>
        /// The break makes the loop run at most once, so it acts as an if on securityLog. It logs
        /// the successful rebuild with the owner and device type.
        /// </summary>
        private void DefaultAutoReconnectSucceed(string destUserID)
        {
            while (this.securityLog)
            {
                string msg = string.Format(ResourceStringDecoder.DecodeResourceString(4378), this.OwnerID, this.MultimediaDeviceType);
                this.logger.LogWithTime(msg);
                break;
            }
        }

        /// <summary>
        /// Same single-pass pattern. It logs the failure result together with the owner and device
        /// type.
        /// </summary>
        private void DefaultAutoReconnectFailed(string destUserID, ConnectResult result)
        {
            while (true)
            {
                bool temp;
                temp = this.securityLog;

                if (temp) {
                    string msg = string.Format(ResourceStringDecoder.DecodeResourceString(4184), this.OwnerID, this.MultimediaDeviceType, result);
                    this.logger.LogWithTime(msg);
                }

                break;
            }
        }

        /// <summary>
        /// Logs the start of a rebuild, only when security logging is on.
        /// </summary>
        private void DefaultAutoReconnectStart(string destUserID)
        {
            while (true)
            {
                bool temp;

                temp = this.securityLog;

                if (temp)
                {
                    string msg = string.Format(ResourceStringDecoder.DecodeResourceString(4538), this.OwnerID, this.MultimediaDeviceType);
                    this.logger.LogWithTime(msg);
                }

                break;
            }
        }

        /// <summary>
        /// Logs the disconnect type, only when security logging is on.
        /// </summary>
        private void DefaultDisconnected(string destUserID, ConnectorDisconnectedType disconnectType)
        {
            while (true)
            {
                bool temp;
                temp = this.securityLog;

                if (temp)
                {
                    string msg = string.Format(ResourceStringDecoder.DecodeResourceString(4694), this.OwnerID, this.MultimediaDeviceType, disconnectType);
                    this.logger.LogWithTime(msg);
                }

                break;
            }
        }

        /// <summary>
        /// Logs the result of a first connect attempt, only when security logging is on.
        /// </summary>
        private void DefaultConnectEnded(string destUserID, ConnectResult result)
        {
            while (this.securityLog)
            {
                string msg = string.Format(ResourceStringDecoder.DecodeResourceString(4886), this.OwnerID, this.MultimediaDeviceType, result);
                this.logger.LogWithTime(msg);
                break;
            }
        }

        /// <summary>
        /// Runs its body once. Later calls keep the first channel, and its two events are
        /// subscribed only once. The channel is the manager's BeginConnect took (the one
        /// SetMultimediaManager gave, else the singleton). GetConnection may return null, which
        /// BeginConnect reports as ChannelUnavailable.
        /// </summary>
        private void InitializeChannel()
        {
            if (this.multiChannel != null)
            {
                return;
            }

            this.multiChannel = this.multimediaManager.GetConnection(this.MultimediaDeviceType);
            if (this.multiChannel != null)
            {
                // These two subscriptions drive automatic reconnection: an interruption
                // disconnects with GuestOffline, and a rebuild may restart DoConnect. Dispose
                // removes them.
                this.multiChannel.ConnectionInterrupted += this.multiChannel_ConnectionInterrupted;
                this.multiChannel.ConnectionRebuildSucceed += this.multiChannel_ConnectionRebuildSucceed;
            }
        }

        private void OnCoursewareProcessStateChanged(string coursewareName, CoursewareProcessState state)
        {
            // Passes a null page. It enables the board only when the state is the enum default or
            // Damaged and the connector is connected; any other state, or a disconnected
            // connector, disables it.
            this.whiteBoardControl?.ChangeWhiteBoardState(null, (state == default(CoursewareProcessState) || state == CoursewareProcessState.Damaged) && this.status == ConnectionState.Connected);
        }

        private void whiteBoardControl_EventRaised(object sender, EventArgs e)
        {
        }

        #region Connector Members

        /// <summary>
        /// 当连接目标多媒体设备的尝试（由BeginConnect发起）结束时，触发此事件。事件参数说明了连接的结果。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当连接目标多媒体设备的尝试（由BeginConnect发起）结束时，触发此事件。事件参数说明了连接的结果。")]
        public event CbGeneric<string, ConnectResult> ConnectEnded;

        /// <summary>
        /// 当与目标多媒体设备的连接断开时，触发该事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当与目标多媒体设备的连接断开时，触发该事件。")]
        public event CbGeneric<string, ConnectorDisconnectedType> Disconnected;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。")]
        public event CbGeneric<string> AutoReconnectStart;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。")]
        public event CbGeneric<string> AutoReconnectSucceed;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。")]
        public event CbGeneric<string, ConnectResult> AutoReconnectFailed;


        /// <summary>
        /// 设备主人的UserID
        /// </summary>
        [Category("SOLTADEX")]
        [Description("设备主人的UserID")]
        public string OwnerID
        {
            // Set by BeginConnect before connecting and kept after Disconnect, so it still names
            // the last owner.
            get { return this.ownerId; }
        }

        /// <summary>
        /// 目标多媒体设备的类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("目标多媒体设备的类型。")]
        public MultimediaDeviceType MultimediaDeviceType
        {
            // Fixed to WhiteBoard, so every device-type check, registration and log message in
            // this class uses that value.
            get { return MultimediaDeviceType.WhiteBoard; }
        }

        /// <summary>
        /// 与目标设备是否已连接？
        /// </summary>
        [Category("SOLTADEX")]
        [Description("与目标设备是否已连接？")]
        public bool Connected
        {
            get { return this.status == ConnectionState.Connected; }
        }

        /// <summary>
        /// 是否实时统计接收到的来自Owner端的帧数据。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否实时统计接收到的来自Owner端的帧数据。")]
        public bool RecordRTParameters
        {
            // Always false; the setter discards the value.
            get { return false; }
            set { }
        }
        #endregion

        /// <summary>
        /// 设置连接器使用的多媒体管理器。
        /// </summary>
        public void SetMultimediaManager(IMultimediaManager mgr)
        {
            // The cast throws InvalidCastException for any other IMultimediaManager
            // implementation. A call after the first BeginConnect changes the logger source on
            // later calls, but not the channel, which InitializeChannel keeps.
            this.multimediaManager = (App.Multimedia.MultimediaManager)mgr;
        }

        /// <summary>
        /// 异步连接指定用户的目标设备。目标设备由构造函数中的参数指定。
        /// 本方法调用后立刻返回。连接成功、连接失败或连接断开时都会触发相关事件。
        /// </summary>
        /// <param name="destUserID">目标用户UID</param>
        public void BeginConnect(string destUserID)
        {
            // The logger and securityLog are read from multimediaManager before InitializeChannel
            // runs; without SetMultimediaManager the singleton manager is used.
            if (this.multimediaManager == null)
            {
                this.multimediaManager = (App.Multimedia.MultimediaManager)MultimediaManagerFactory.GetSingleton();
            }

            this.logger = this.multimediaManager.GetLogger();
            this.securityLog = this.multimediaManager.SecurityLogEnabled;
            // A disposed panel ends the call silently, without raising ConnectEnded.
            if (this.whiteBoardControl != null && this.whiteBoardControl.IsDisposed)
            {
                return;
            }

            this.InitializeChannel();

            // This applies when the access gate is ready, in its default or legacy state, and not
            // exempt. The TotalMinutes since the manager's start time is compared with
            // DelaySeconds; once it reaches that value, ConnectEnded is raised asynchronously with
            // TryMinutesLimit and nothing connects.
            if (DeviceAccessGate.IsReady && DeviceAccessGate.HasDefaultOrLegacyState() && !DeviceAccessGate.IsExempt)
            {
                TimeSpan ts = DateTime.Now - this.multimediaManager.GetStartTime();
                if (ts.TotalMinutes >= DeviceAccessGate.DelaySeconds)
                {
                    EventHelper.SpringEventSafelyAsyn(this.logger, ResourceStringDecoder.DecodeResourceString(5220), this.ConnectEnded, destUserID, ConnectResult.TryMinutesLimit);
                    return;
                }
            }

            // A missing channel is reported through ConnectEnded rather than an exception. The
            // checks after it throw to the caller instead.
            if (this.multiChannel == null)
            {
                EventHelper.SpringEventSafelyAsyn(this.logger, ResourceStringDecoder.DecodeResourceString(12040), this.ConnectEnded, destUserID, ConnectResult.ChannelUnavailable);
                return;
            }

            if (!this.multiChannel.GetAuthorization().Authorized(this.MultimediaDeviceType))
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(12108), this.MultimediaDeviceType));
            }

            if (!this.multiChannel.Connected)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(12180));
            }

            // An owner already registered as a device user on this channel is rejected. The only
            // exception is when the device type equals the enum default and destUserID is the
            // local user.
            if (this.multiChannel.ContainsDeviceUser(this.MultimediaDeviceType, destUserID))
            {
                if (this.MultimediaDeviceType != default(MultimediaDeviceType) || destUserID != this.multiChannel.GetLocalUserId())
                {
                    throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(12296), destUserID, this.MultimediaDeviceType));
                }
            }

            // Connected throws. Connecting returns quietly, so a repeated call during a pending
            // connect does nothing.
            bool p = this.status == ConnectionState.Connected;
            if (p)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(5294));
            }

            bool q = this.status == ConnectionState.Connecting;
            if (q)
            {
                return;
            }

            // Fresh connect state. rebuildConn false makes DoConnect raise ConnectEnded rather
            // than the AutoReconnect events, and rebook false forgets a Disconnect asked for
            // during an earlier attempt.
            this.ownerId = destUserID;
            this.rebuildConn = false;
            this.rebook = false;
            // Status becomes Connecting before the task starts, so a second BeginConnect or a
            // Disconnect in between sees it.
            this.status = ConnectionState.Connecting;

            if (this.whiteBoardControl != null)
            {
                whiteBoardControl.Initialize4CoursewarePanel();
            }

            // Returns at once. The outcome arrives through events raised on the pool thread.
            System.Threading.Tasks.Task.Run(this.DoConnect);
        }

        private void multiChannel_ConnectionRebuildSucceed(MeetingClient obj)
        {
            // Both flags are needed. rebuildConn is set only by a GuestOffline disconnect and
            // cleared by BeginConnect or an active disconnect, so a user-initiated disconnect is
            // never undone here.
            if (this.autoReconnect && this.rebuildConn && this.status == ConnectionState.Disconnected)
            {
                this.rebook = false;
                this.status = ConnectionState.Connecting;
                // rebuildConn stays true, so this DoConnect run raises AutoReconnectStart and then
                // AutoReconnectSucceed or AutoReconnectFailed.
                System.Threading.Tasks.Task.Run(this.DoConnect);
            }
        }

        /// <summary>
        /// Runs on a pool thread and binds the owner's work to the panel. Any exception, including
        /// a null work, goes to the catch, which sets Disconnected, reports the failure and undoes
        /// the group join and handler.
        /// </summary>
        private void DoConnect()
        {
            try
            {
                // Only rebuilds announce a start; a first connect raises nothing until it ends.
                if (this.rebuildConn)
                {
                    if (this.AutoReconnectStart != null)
                    {
                        this.AutoReconnectStart(this.ownerId);
                    }
                }

                if (whiteBoardControl != null)
                {
                    this.whiteBoardControl.SetCursorState(SoltadexCursor.Wait);
                }

                // The key is a fixed prefix followed by the owner's user ID, so each owner has its
                // own group and handler. Disconnect and the catch rebuild the same key to undo
                // them.
                string key = this.GetWorkKey(ownerId);
                WorkLoader loader = new WorkLoader(this.multiChannel.GetInfoTypes().GetWhiteboardWork, this.multiChannel.GetBroadcastType());
                // The loader is registered as the key's group handler before JoinGroup, so the
                // handler is in place when the group is joined.
                this.multiChannel.GetUserInfo().AddGroupHandler(key, loader);
                this.workOutter = new WBOutter(this.multiChannel.GetBroadcastType(), this.multiChannel.GetConnection().GetMessageChannel(), this.multiChannel.GetBroadcastChannel(), key, whiteBoardControl != null ? whiteBoardControl.WorkSpaceDevice : null, loader);
                // Copied before GetWork, so a later change to Timeout4LoadContent affects only the
                // next connect.
                this.workOutter.Timeout4LoadContent = this.timeout4LoadContent;
                this.multiChannel.GetBroadcastChannel().JoinGroup(key);
                this.work = this.workOutter.GetWork(this.multiChannel.GetInfoTypes().GetWhiteboardWork);
                if (this.work == null) { throw new Exception(ResourceStringDecoder.DecodeResourceString(12440)); }

                loader.Initialize(work, whiteBoardControl != null ? whiteBoardControl.WorkSpaceDevice : null);
                this.work.BackImageLocationInPage = this.coursewareMemberLocation;
                // Boundary follows PageSize: the default 1024x768 gives Rectangle(0, 0, 1024,
                // 768).
                this.work.Boundary = new Rectangle(0, 0, this.pageSize.Width, this.pageSize.Height);

                // New page IDs start from the work's current MaxPageID, and view IDs are based on
                // the local user ID.
                this.work.PageIDCreator = new ESBasic.ObjectManagement.DefaultCreator(work.MaxPageID);
                this.work.ViewIDCreator = new ViewIdCreator(this.multiChannel.GetLocalUserId());
                this.work.SubscribeViewEventInPage();
                this.work.SubscribePageEvent();
                this.workOutter.AddWork(work);

                this.work.ViewChangedPassive += committer_CommitSuccessfully;
                this.work.ViewRemovedPassive += takeOverer_TakingOvered;
                this.work.CurrentPageIndexChanged += work_CurrentPageIndexChanged;
                // Called once directly, so the current page gets its background and the panel
                // shows it before any page change.
                work_CurrentPageIndexChanged(work.CurrentPageIndex, false);

                // Connected is set only after the work is fully wired, so GetPageCount and
                // DrawPage, which check status, find work non-null.
                this.status = ConnectionState.Connected;
                this.multiChannel.AddDeviceUser(this.MultimediaDeviceType, ownerId);

                // rebuildConn picks the event: ConnectEnded with Succeed for a first connect,
                // AutoReconnectSucceed for a rebuild. Handlers run synchronously on this pool
                // thread.
                if (this.rebuildConn != true)
                {
                    if (this.ConnectEnded != null)
                    {
                        this.ConnectEnded.Invoke(ownerId, ConnectResult.Succeed);
                    }
                }
                else
                {
                    if (this.AutoReconnectSucceed != null)
                    {
                        this.AutoReconnectSucceed.Invoke(ownerId);
                    }
                }

                // A Disconnect during Connecting only set rebook. Honouring it here tears down the
                // work just made, as a GuestActiveDisconnect.
                if (this.rebook)
                {
                    this.Disconnect();
                }

                // Runs at most once, and is skipped when the rebook disconnect above has already
                // left the Connected state.
                while (status == ConnectionState.Connected)
                {
                    if (this.whiteBoardControl != null)
                    {
                        this.whiteBoardControl.ChangeWhiteBoardState(work.CurrentPage, true);
                        whiteBoardControl.SetWork4CoursewarePanel(this.GetWorkKey(ownerId), work);
                    }

                    break;
                }
            }
            catch (Exception ex)
            {
                status = ConnectionState.Disconnected;
                // The panel shows a fixed prefix followed by the exception message.
                this.whiteBoardControl?.DisplayErrorMessage(ResourceStringDecoder.DecodeResourceString(12552) + ex.Message);

                // Mirrors the success path: ExceptionOccured goes to ConnectEnded for a first
                // connect, or to AutoReconnectFailed for a rebuild.
                if (this.rebuildConn != true)
                {
                    if (this.ConnectEnded != null)
                    {
                        this.ConnectEnded(this.ownerId, ConnectResult.ExceptionOccured);
                    }
                }
                else
                {
                    if (this.AutoReconnectFailed != null)
                    {
                        this.AutoReconnectFailed(this.ownerId, ConnectResult.ExceptionOccured);
                    }
                }

                this.logger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(12570), ownerId, MultimediaDeviceType), ErrorLevel.Standard);

                // The exception can occur before or after JoinGroup. Both undo calls use the same
                // owner key as the join.
                string failedKey = this.GetWorkKey(this.ownerId);
                this.multiChannel.GetBroadcastChannel().QuitGroup(failedKey);
                this.multiChannel.GetUserInfo().RemoveGroupHandler(failedKey);
            }
            finally
            {
                // The cursor is always restored: Default when connected, No (no drawing) after a
                // failure.
                whiteBoardControl?.SetCursorState(this.Connected ? SoltadexCursor.Default : SoltadexCursor.No);
            }
        }

        /// <summary>
        /// Only the first argument's event matters here; the page is read from work. When
        /// courseware is not in use, the page being shown gets backImageOnPaper, so pages reached
        /// later also receive the background.
        /// </summary>
        void work_CurrentPageIndexChanged(int arg1, bool arg2)
        {
            if (this.whiteBoardControl == null)
            {
                return;
            }

            SOLTADEX.Paint.Page currentPage = work.CurrentPage;

            if (!this.whiteBoardControl.CoursewareUsed && currentPage != null)
            {
                currentPage.BackImage = backImageOnPaper;
            }

            whiteBoardControl.ChangeWhiteBoardState(currentPage, true);
        }

        private string GetWorkKey(string ownerUserID)
        {
            return ResourceStringDecoder.DecodeResourceString(12734) + ownerUserID;
        }

        /// <summary>
        /// Raised by the channel when it is interrupted. GuestOffline marks a Connected connector
        /// for rebuild.
        /// </summary>
        private void multiChannel_ConnectionInterrupted(MeetingClient obj)
        {
            this.Disconnect(ConnectorDisconnectedType.GuestOffline);
        }

        /// <summary>
        /// 断开与目标设备的连接。
        /// </summary>
        public void Disconnect()
        {
            this.Disconnect(ConnectorDisconnectedType.GuestActiveDisconnect);
        }

        /// <summary>
        /// During Connecting it only sets rebook for DoConnect to act on. Otherwise only a
        /// Connected connector goes further, so repeated calls while Disconnected do nothing.
        /// </summary>
        void Disconnect(ConnectorDisconnectedType disType)
        {
            if (this.status == ConnectionState.Connecting)
            {
                rebook = true;
                return;
            }

            if (this.status != ConnectionState.Connected)
            {
                return;
            }

            // Only a dropped channel marks the connector for rebuilding. An active disconnect
            // sets rebuildConn false, so ConnectionRebuildSucceed will not reconnect.
            if (disType == ConnectorDisconnectedType.GuestOffline)
            {
                this.rebuildConn = true;
            }
            else
            {
                this.rebuildConn = false;
            }

            // Status changes first, so DrawPage and GetPageCount stop using work before it is set
            // to null below.
            this.status = ConnectionState.Disconnected;
            string key = this.GetWorkKey(this.ownerId);
            this.multiChannel.GetBroadcastChannel().QuitGroup(key);
            this.multiChannel.RemoveDeviceUser(this.MultimediaDeviceType, ownerId);

            if (this.whiteBoardControl != null)
            {
                this.whiteBoardControl.ChangeWhiteBoardState(null, false);
            }

            this.multiChannel.GetUserInfo().RemoveGroupHandler(key);
            this.work = null;

            if (this.whiteBoardControl != null)
            {
                this.whiteBoardControl.ClearWork();
            }

            // Raised synchronously on the thread that called Disconnect: the caller, the channel's
            // interruption callback, or DoConnect.
            this.Disconnected?.Invoke(this.ownerId, disType);
        }

        /// <summary>
        /// 获取通道质量。
        /// </summary>
        public int GetChannelQuality()
        {
            // Returns the fixed value 10 whatever the channel's state.
            return 10;
        }

        /// <summary>
        /// 初始加载白板内容时的超时，单位：秒。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("初始加载白板内容时的超时，单位：秒。")]
        public int Timeout4LoadContent
        {
            get { return this.timeout4LoadContent; }
            set { this.timeout4LoadContent = value; }
        }

        /// <summary>
        /// 白板页的尺寸。
        /// </summary>
        [Description("白板页的尺寸。")]
        [Category("SOLTADEX")]
        public Size PageSize
        {
            get { return this.pageSize; }
            set
            {
                // Both sides must be at least 100: 800x600 is accepted, while 1024x80 throws and
                // keeps the old size.
                if (value.Width < 100 || value.Height < 100)
                {
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(12744));
                }

                this.pageSize = value;
                // While a work exists the new boundary applies at once; otherwise DoConnect uses
                // it on the next connect.
                if (this.work != null)
                {
                    this.work.Boundary = new Rectangle(0, 0, this.pageSize.Width, this.pageSize.Height);
                }
            }
        }

        /// <summary>
        /// 白板页的背景图片（在不使用课件功能的前提下才有效）。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("白板页的背景图片（在不使用课件功能的前提下才有效）。")]
        public SoltadexImage BackImageOfPage
        {
            get { return this.backImageOnPaper; }
            set
            {
                this.backImageOnPaper = value;
                if (this.work != null)
                {
                    // Only page 0 is updated here. Other pages get the image through
                    // work_CurrentPageIndexChanged when they become current, and only if
                    // courseware is not used.
                    this.work.GetPage(0).BackImage = this.backImageOnPaper;
                }
            }
        }

        /// <summary>
        /// 当前的白板工作。
        /// </summary>
        public IWork CurrentWork
        {
            get { return this.work; }
        }

        /// <summary>
        /// 在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。
        /// </summary>
        [Description("在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。")]
        [Category("SOLTADEX")]
        public bool AutoReconnect
        {
            get { return this.autoReconnect; }
            set { this.autoReconnect = value; }
        }

        /// <summary>
        /// 课件图片的左上角位置。
        /// </summary>
        [Description("课件图片的左上角位置。")]
        [Category("SOLTADEX")]
        public Point CoursewareImageLocation
        {
            get { return this.coursewareMemberLocation; }
            set
            {
                this.coursewareMemberLocation = value;
                // Without a work the location waits for DoConnect, which copies it into
                // BackImageLocationInPage.
                if (this.work == null)
                {
                    return;
                }

                this.work.BackImageLocationInPage = this.coursewareMemberLocation;
                this.whiteBoardControl?.RefreshWhiteboard();
            }
        }

        /// <summary>
        /// 是否启用延迟加载课件图片。
        /// </summary>
        [Description("是否启用延迟加载课件图片。默认：true.")]
        [Category("SOLTADEX")]
        public bool LazyLoadCoursewareImage
        {
            get { return this.lazyLoadCoursewareImage; }
            set
            {
                // Changing the value while connected throws. Assigning the same value is allowed
                // and is still passed to the panel.
                if (value != this.lazyLoadCoursewareImage && this.Connected)
                {
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(12796));
                }

                this.lazyLoadCoursewareImage = value;
                if (this.whiteBoardControl != null)
                {
                    this.whiteBoardControl.LazyLoadCoursewareImage = value;
                }
            }
        }

        /// <summary>
        /// 附带的自定义对象。
        /// </summary>
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        /// <summary>
        /// 获取白板的页数。未连接时返回0。
        /// </summary>
        public int GetPageCount()
        {
            // Status is checked rather than work, because status leaves Connected before
            // Disconnect clears work.
            if (this.status != ConnectionState.Connected)
            {
                return 0;
            }

            return this.work.Pages.Count;
        }

        /// <summary>
        /// 设置用作背景的视频连接器。
        /// </summary>
        public void SetBackVideoConnector(IVideoConnector connector)
        {
            // The old connector is unsubscribed and the old frame dropped, so a null argument
            // stops drawing the back video.
            if (this.backVideoConnector != null)
            {
                this.backVideoConnector.NewFrameReceived -= this.backVideoConnector_NewFrameReceived;
            }

            this.backVideoFrame = null;
            this.backVideoConnector = connector;
            if (this.backVideoConnector == null)
            {
                return;
            }

            this.backVideoConnector.NewFrameReceived += this.backVideoConnector_NewFrameReceived;
        }

        private void backVideoConnector_NewFrameReceived(string userID, byte[] frame)
        {
            // The frame bytes become an ARGB32 image at the connector's current VideoSize, which
            // is stored before a repaint is requested. This runs on the thread that raised
            // NewFrameReceived.
            SoltadexImage image = GlobalUtil.UiDispatcher.ConstructARGB32Bitmap(frame, this.backVideoConnector.VideoSize.Width, this.backVideoConnector.VideoSize.Height);
            this.backVideoFrame = image;
            this.whiteBoardControl?.RefreshWhiteboard();
        }

        /// <summary>
        /// 绘制指定的页，未指定页序号时绘制当前页。
        /// </summary>
        public void DrawPage(ISysRender render, int? pageIndex)
        {
            if (!this.Connected)
            {
                return;
            }

            // A connected work with no current page draws nothing, even when an index is given.
            if (this.work.CurrentPage == null)
            {
                return;
            }

            // With no index the current page is drawn. An index for which GetPage returns null
            // draws nothing.
            if (!pageIndex.HasValue)
            {
                this.work.CurrentPage.Draw(render);
            }
            else
            {
                SOLTADEX.Paint.Page page = this.work.GetPage(pageIndex.Value);
                if (page != null)
                {
                    page.Draw(render);
                }
            }
        }

        public void Dispose()
        {
            // Only a Connected connector is torn down. While Connecting this sets rebook, so
            // DoConnect disconnects once its load finishes.
            this.Disconnect(ConnectorDisconnectedType.GuestActiveDisconnect);
            if (this.multiChannel != null)
            {
                // Unsubscribing stops an interruption or rebuild from reaching this connector
                // after disposal.
                this.multiChannel.ConnectionInterrupted -= this.multiChannel_ConnectionInterrupted;
                this.multiChannel.ConnectionRebuildSucceed -= this.multiChannel_ConnectionRebuildSucceed;
            }
        }
    }
}
