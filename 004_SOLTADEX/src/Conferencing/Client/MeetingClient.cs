/*
 * Runs multimedia conferencing for one logged-on connection. It sends video, audio, device
 * commands, queries, notifications and chat-group requests to other users or to the server. As the
 * request handler, it decodes incoming information and queries by their integer info type and
 * passes each one to the multimedia base or to the handlers that subscribed. Any call whose target
 * is the local login name skips the network and goes straight to the local handlers or to the
 * multimedia base. The constructor builds the info types, session and event trigger; Initialize
 * must then run after logon to attach the connection, query authorization and configuration from
 * the server, and start a one-second heartbeat timer. A set of login names per device type records
 * which users are using which device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using ESBasic;
using ESBasic.Helpers;
using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using Resources;
using PropertySerialization;
using Transports;
using InformationHandling;
using Abstractions;
using CoursewareTransferFallback;
using Messaging.Routing;

namespace Conferencing.Client
{
    using Byte = System.Byte;
    using Int32 = System.Int32;
    using String = System.String;
    using Boolean = System.Boolean;
    using TimeSpan = System.TimeSpan;
    internal class MeetingClient : IRequestHandler, IConnectionHost
    {
        private bool logEnabled = true;
        private ESBasic.Loggers.IAgileLogger logger = null;
        /// <summary>
        /// Holds the integer info type codes that tag every message and query sent or received
        /// here. CanHandle returns true only for codes this set contains, and HandleInformation and
        /// HandleQuery choose their branch by comparing against its members.
        /// </summary>
        private SOLTADEXInfoTypes soltadexInfoTypes;
        /// <summary>
        /// Raises the public connection, offline and disconnect events, each under a name decoded
        /// from a resource string. The constructor gives it the same logger the class uses.
        /// </summary>
        private EventSafeTrigger safeTrigger;
        /// <summary>
        /// Null until Initialize sets it. Connected, GetConnectionInfo, CloseConnection and every
        /// send, query and device method reach the connection through it, so Initialize has to run
        /// before any of them.
        /// </summary>
        private FileTransferService communicator;
        /// <summary>
        /// Fetched from the server once in Initialize and held unchanged; IsSystemTokenValid
        /// compares against the token it carries.
        /// </summary>
        private SOLTADEXConfiguration soltadexConfiguration;
        /// <summary>
        /// The local multimedia layer. It receives connect requests, device commands and queries,
        /// disconnects, custom messages, chat-group changes and forced key frame requests, whether
        /// these arrive from remote users or come from calls aimed at the local user.
        /// </summary>
        private IMultimediaBase multimediaSocketProxy;
        /// <summary>
        /// Started in Initialize to raise Heartbeat every second, and disposed in CloseConnection.
        /// </summary>
        private System.Threading.Timer timer;
        private ClientSession session;
        private Authorization authorization;
        //本地用户的loginName
        private string strLoginName;
        private WBBroadcastTypes broadcastType;
        private UserInfo userInfo;
        private ChannelMode channelMode;
        private bool broadcasting;
        /// <summary>
        /// Built over the connection's group manager in Initialize. BroadcastNotify sends through
        /// it, and its BroadcastReceived event feeds OnNotifyReceived.
        /// </summary>
        private BroadcastHub broadcastChannel;
        /// <summary>
        /// Maps each device type to a sorted set of login names. The device-user methods create a
        /// type's entry the first time they meet it, except GetDeviceUsers and CountDeviceUsers,
        /// which only read.
        /// </summary>
        private ESBasic.Collections.SortedArray<MultimediaDeviceType, ESBasic.Collections.SortedArray<string>> deviceUsers;

        /// <summary>
        /// 收到视频帧
        /// </summary>
        private event CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> VideoFrameReceived;
        /// <summary>
        /// 收到音频数据
        /// </summary>
        private event CbGeneric<string, byte[]> AudioFrameReceived;
        /// <summary>
        /// Raised with the sender, device type, notify type and content of a broadcast notify. It
        /// fires for notifies received from the broadcast channel and, when BroadcastNotify is
        /// called with bSync, for the local user's own notify.
        /// </summary>
        private event CbGeneric<string, MultimediaDeviceType, int, byte[]> NotifyReceived;
        private event CbGeneric<AudioMessage> AudioMessageReceived;
        /// <summary>
        /// Raised from the timer callback, so handlers run on a thread-pool thread rather than the
        /// caller's.
        /// </summary>
        private event CbGeneric Heartbeat;

        /// <summary>
        /// A plain public delegate field, not an event. OnConnectionInterrupted invokes it before
        /// the ConnectionInterrupted event is raised.
        /// </summary>
        public CbGeneric<MeetingClient> connectionRestored;

        /// <summary>
        /// Handlers receive the sender, device type, frame index, quality, frame bytes and a time.
        /// For frames decoded in HandleInformation the time is the local moment of receipt; for
        /// frames aimed at the local user it is the time passed to SendVideoFrameAt.
        /// </summary>
        public void AddVideoFrameHandler(CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> handler)
        {
            this.VideoFrameReceived += handler;
        }

        public void RemoveVideoFrameHandler(CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> handler)
        {
            this.VideoFrameReceived -= handler;
        }

        public void AddAudioFrameHandler(CbGeneric<string, byte[]> handler)
        {
            this.AudioFrameReceived += handler;
        }

        public void RemoveAudioFrameHandler(CbGeneric<string, byte[]> handler)
        {
            this.AudioFrameReceived -= handler;
        }

        /// <summary>
        /// 退出事件通知
        /// </summary>
        public event CbGeneric<string, MultimediaDeviceType> DisconnectNotified;

        public void AddNotifyHandler(CbGeneric<string, MultimediaDeviceType, int, byte[]> handler)
        {
            this.NotifyReceived += handler;
        }

        public void RemoveNotifyHandler(CbGeneric<string, MultimediaDeviceType, int, byte[]> handler)
        {
            this.NotifyReceived -= handler;
        }

        public void AddAudioMessageHandler(CbGeneric<AudioMessage> handler)
        {
            this.AudioMessageReceived += handler;
        }

        public void RemoveAudioMessageHandler(CbGeneric<AudioMessage> handler)
        {
            this.AudioMessageReceived -= handler;
        }

        /// <summary>
        /// 本地用户离线事件
        /// </summary>
        public event CbGeneric<MeetingClient, string> FriendOffline;

        /// <summary>
        /// Raised when the connection reports an interruption, after connectionRestored has been
        /// invoked.
        /// </summary>
        public event CbGeneric<MeetingClient> ConnectionInterrupted;

        /// <summary>
        /// 重建会话成功后，会触发此事件。
        /// </summary>
        public event CbGeneric<MeetingClient> ConnectionRebuildSucceed;

        public void AddHeartbeatHandler(CbGeneric handler)
        {
            this.Heartbeat += handler;
        }

        public void RemoveHeartbeatHandler(CbGeneric handler)
        {
            this.Heartbeat -= handler;
        }

        public ClientSession GetSession()
        {
            return this.session;
        }

        /// <summary>
        /// Reads the connection's own flag, so it needs Initialize to have run first.
        /// </summary>
        public Boolean Connected
        {
            get
            {
                return this.communicator.Connected;
            }
        }

        public Authorization GetAuthorization()
        {
            return this.authorization;
        }

        public string GetLocalUserId()
        {
            return this.strLoginName;
        }

        public FileTransferService GetConnection()
        {
            return this.communicator;
        }

        public WBBroadcastTypes GetBroadcastType()
        {
            return this.broadcastType;
        }

        public SOLTADEXInfoTypes GetInfoTypes()
        {
            return this.soltadexInfoTypes;
        }

        public UserInfo GetUserInfo()
        {
            return this.userInfo;
        }

        /// <summary>
        /// The connection's endpoint. The reconnect and interruption log lines write its text form
        /// next to the login name.
        /// </summary>
        public AgileIPE GetConnectionInfo()
        {
            return this.communicator.GetConnectionEndPoint();
        }

        public ChannelMode ChannelMode
        {
            get { return this.channelMode; }
        }

        public bool IsBroadcasting()
        {
            return this.broadcasting;
        }

        /// <summary>
        /// Only stores the flag; IsBroadcasting returns it and no other member here reads it.
        /// </summary>
        public void SetBroadcasting(bool broadcasting)
        {
            this.broadcasting = broadcasting;
        }

        internal BroadcastHub GetBroadcastChannel()
        {
            return this.broadcastChannel;
        }

        /// <summary>
        /// The meeting client of one connection: the manager it calls back, the channel mode and the
        /// logger. It is the information handler of its connection, so it is made before the logon.
        /// </summary>
        public MeetingClient(IMultimediaBase multimediaBase, ChannelMode channelMode, ESBasic.Loggers.IAgileLogger logger)
        {
            // Only the parts that need no connection are built here; Initialize later attaches the
            // connection and everything that comes from it.
            this.multimediaSocketProxy = multimediaBase;
            this.channelMode = channelMode;
            this.logger = logger;
            this.soltadexInfoTypes = new SOLTADEXInfoTypes();
            this.broadcastType = new WBBroadcastTypes();
            this.safeTrigger = new EventSafeTrigger();
            this.safeTrigger.AgileLogger = logger;
            this.deviceUsers = new ESBasic.Collections.SortedArray<MultimediaDeviceType, ESBasic.Collections.SortedArray<string>>();
            // Each client gets its own session, and the session gets a fresh transfer types
            // object.
            this.session = new ClientSession();
            this.session.TransferTypes = new SOLTADEX.CoursewareTransfer.CoursewareTransferTypes();
            this.userInfo = new UserInfo();
        }

        /// <summary>
        /// Once the connection has logged on: the connection's events, the broadcast groups, the
        /// authorization and configuration the server gives, and the one-second heartbeat.
        /// </summary>
        public void Initialize(Soltadex.Client.DefaultChannel channel, string loginName)
        {
            this.communicator = channel;
            this.strLoginName = loginName;
            // The handlers are attached only here, so interruption and relogon events raised
            // before Initialize are not seen by this class.
            channel.ConnectionInterrupted += this.OnConnectionInterrupted;
            channel.RelogonCompleted += this.OnRelogonCompleted;
            ((ContactsClients.ContactsClient)channel.GetContactsManager()).AddStatusHandler(this.OnFriendOffline);
            this.broadcastChannel = new BroadcastHub((App.DynamicGroups.DynamicGroupClient)channel.GetGroupManager());
            // Messages from the broadcast channel arrive in OnNotifyReceived, which passes on only
            // the broadcast notify type.
            this.broadcastChannel.BroadcastReceived += this.OnNotifyReceived;
            this.userInfo.SubscribeBroadcast(this.broadcastChannel);
            // Both queries are synchronous round trips to the server with no try block. Initialize
            // therefore blocks until the server replies, and any exception they throw leaves
            // Initialize before the timer is created.
            this.authorization = this.QueryAuthorization();
            this.soltadexConfiguration = this.QueryConfiguration();
            // The first tick comes after 1000 ms and the rest follow every 1000 ms. Each callback
            // runs on a thread-pool thread.
            this.timer = new System.Threading.Timer(this.OnHeartbeatTimer, null, 1000, 1000);
        }

        /// <summary>
        /// Exceptions from heartbeat handlers are logged and swallowed, so they do not escape onto
        /// the timer thread. Because Heartbeat is a multicast delegate, a handler that throws still
        /// stops the handlers after it for that tick.
        /// </summary>
        private void OnHeartbeatTimer(object state)
        {
            try
            {
                if (this.Heartbeat != null)
                {
                    this.Heartbeat();
                }
            }
            catch (System.Exception ex)
            {
                this.logger.Log(ex, ResourceStringDecoder.DecodeResourceString(6674), ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Plain string equality with the token the server gave in Initialize; a configuration that
        /// was never fetched leaves nothing to compare against.
        /// </summary>
        public bool IsSystemTokenValid(string systemToken)
        {
            return this.soltadexConfiguration.SystemToken == systemToken;
        }

        private void OnConnectFailed(DeviceRequest res)
        {
            if (this.logEnabled)
            {
                string msg = String.Format("连接失败:targetUser={0},deviceType={1},失败原因：{2}", res.DestUserID, res.GetDeviceType(), res.GetReason() == 0 ? "目标终端异常" : "终端类型和目标终端不匹配");
                this.logger.LogWithTime(msg);
            }
        }

        private void OnConnectRefused(DeviceRequest res)
        {
            if (this.logEnabled)
            {
                string msg = String.Format("连接失败:targetUser={0},deviceType={1},失败原因：{2}", res.DestUserID, res.GetDeviceType(), res.GetReason() == 0 ? "目标终端异常" : "终端类型和目标终端不匹配");
                this.logger.LogWithTime(msg);
            }
        }

        private void OnAudioFrameReceived(string source, string tag, byte[] data)
        {
            if (this.AudioFrameReceived != null)
            {
                this.AudioFrameReceived(source, data);
            }
        }

        /// <summary>
        /// Only the broadcast notify type is deserialized and passed on. Other types arriving from
        /// the broadcast channel are dropped, and so is every type while nobody has subscribed,
        /// without the body being deserialized.
        /// </summary>
        private void OnNotifyReceived(string source, string tag, int infoType, byte[] info)
        {
            if (infoType == this.soltadexInfoTypes.BroadcastNotify && this.NotifyReceived != null)
            {
                SOLTADEX.Contracts.NotifyContract contract = Serializer.GetInstance().Deserialize<SOLTADEX.Contracts.NotifyContract>(info, 0);
                this.NotifyReceived(source, contract.MultimediaDeviceType, contract.NotifyType, contract.Content);
            }
        }

        /// <summary>
        /// Runs after the connection has logged on again. The response is not read; the class only
        /// raises ConnectionRebuildSucceed and then logs the endpoint and login name.
        /// </summary>
        private void OnRelogonCompleted(LogonResponse response)
        {
            this.safeTrigger.Action<MeetingClient>(ResourceStringDecoder.DecodeResourceString(7098), this.ConnectionRebuildSucceed, this);
            if (this.logEnabled)
            {
                string msg = string.Format(ResourceStringDecoder.DecodeResourceString(7150), this.GetConnectionInfo().ToString(), this.strLoginName);
                this.logger.LogWithTime(msg);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: first the connectionRestored delegate, then the
        /// ConnectionInterrupted event through the trigger, then a log line with the endpoint and
        /// login name.
        /// </summary>
        private void OnConnectionInterrupted()
        {
            if (this.connectionRestored != null)
            {
                this.connectionRestored(this);
            }
            this.safeTrigger.Action<MeetingClient>(ResourceStringDecoder.DecodeResourceString(7310), this.ConnectionInterrupted, this);
            if (this.logEnabled)
            {
                string msg = string.Format(ResourceStringDecoder.DecodeResourceString(7356), this.GetConnectionInfo().ToString(), this.strLoginName);
                this.logger.LogWithTime(msg);
            }
        }

        private void OnFriendOffline(string loginName)
        {
            this.safeTrigger.Action<MeetingClient, string>(ResourceStringDecoder.DecodeResourceString(7508), this.FriendOffline, this, loginName);
        }

        /// <summary>
        /// True only for the info types held in the info type set. HandleInformation and
        /// HandleQuery compare against the same set.
        /// </summary>
        public bool CanHandle(int infoType)
        {
            return this.soltadexInfoTypes.Contains(infoType);
        }

        /// <summary>
        /// Sends a query with no body and decodes the reply bytes from offset 0 as an authorization
        /// contract. It blocks until the server answers.
        /// </summary>
        private Authorization QueryAuthorization()
        {
            byte[] buff = this.communicator.GetMessageChannel().Query(this.soltadexInfoTypes.GetAuthorization, null);
            AuthorizationContract contract = Serializer.GetInstance().Deserialize<AuthorizationContract>(buff, 0);
            return contract.Authorization;
        }
        /// <summary>
        /// Same pattern as QueryAuthorization, using the configuration info type; the decoded
        /// contract is returned as the configuration.
        /// </summary>
        private SOLTADEXConfiguration QueryConfiguration()
        {
            byte[] buff = this.communicator.GetMessageChannel().Query(this.soltadexInfoTypes.GetConfiguration, null);
            return Serializer.GetInstance().Deserialize<SOLTADEXConfigurationContract>(buff, 0);
        }

        #region 最主要的接口

        public void SetConnectionState(bool bClose)
        {
            this.communicator.DisableAsyncTask(bClose);
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        public void CloseConnection()
        {
            // The timer is still null if Initialize never ran. Disposing it first stops heartbeats
            // before the connection closes.
            if (this.timer != null)
            {
                this.timer.Dispose();
            }
            this.communicator.Close();
        }

        public bool IsConnectionOpen()
        {
            return this.communicator.IsConnectionAlive();
        }

        /// <summary>
        /// 判断用户是否在线
        /// </summary>
        public bool IsUserOnline2(string loginName)
        {
            return this.communicator.GetLogonManager().IsUserOnline(loginName);
        }

        public System.Collections.Generic.List<string> GetDeviceUsers(MultimediaDeviceType mdType)
        {
            // An unknown device type gives a new empty list rather than null, and no entry is
            // stored for it.
            if (!this.deviceUsers.ContainsKey(mdType))
            {
                return new System.Collections.Generic.List<string>();
            }
            System.Collections.Generic.List<string> users = this.deviceUsers[mdType].GetAll();

            return users;
        }
        public void AddDeviceUser(MultimediaDeviceType mdType, string loginName)
        {
            // Creates the set the first time a device type is used. Whether a repeated login name
            // is stored twice is left to the sorted array's own Add.
            if (!this.deviceUsers.ContainsKey(mdType))
            {
                this.deviceUsers.Add(mdType, new ESBasic.Collections.SortedArray<string>());
            }
            this.deviceUsers[mdType].Add(loginName);
        }
        public void RemoveDeviceUser(MultimediaDeviceType mdType, string loginName)
        {
            // Unlike GetDeviceUsers, this stores an empty set for an unknown device type. The
            // Remove that follows then finds nothing to remove.
            if (!this.deviceUsers.ContainsKey(mdType))
            {
                this.deviceUsers.Add(mdType, new ESBasic.Collections.SortedArray<string>());
            }
            this.deviceUsers[mdType].Remove(loginName);
        }
        public bool ContainsDeviceUser(MultimediaDeviceType mdType, string loginName)
        {
            // An unknown device type gets an empty set stored, so the answer is false and the type
            // later counts as present with zero users.
            if (!this.deviceUsers.ContainsKey(mdType))
            {
                this.deviceUsers.Add(mdType, new ESBasic.Collections.SortedArray<string>());
            }
            return this.deviceUsers[mdType].Contains(loginName);
        }
        /// <summary>
        /// Counts the users of a device type other than the local user. Example: the set {alice,
        /// bob, me} with local login "me" gives 3 − 1 = 2; the set {alice} gives 1; an unknown type
        /// gives 0.
        /// </summary>
        public int CountDeviceUsers(MultimediaDeviceType mdType)
        {
            int num = 0;
            if (!this.deviceUsers.ContainsKey(mdType))
            {
                return num;
            }
            ESBasic.Collections.SortedArray<string> users = this.deviceUsers.Get(mdType);
            num = users.Count;
            if (users.Contains(this.strLoginName))
            {
                num--;
            }
            return num;

        }

        /// <summary>
        /// 判断是否正在与某用户进行会话
        /// </summary>
        public bool IsUserInAnyDevice(string loginName)
        {

            // Checks camera, desktop, microphone and whiteboard in that order and stops at the
            // first match. Each check that runs may store an empty set for its device type.
            return this.ContainsDeviceUser(MultimediaDeviceType.Camera, loginName) || this.ContainsDeviceUser(MultimediaDeviceType.Desktop, loginName) ||
                this.ContainsDeviceUser(MultimediaDeviceType.Microphone, loginName) || this.ContainsDeviceUser(MultimediaDeviceType.WhiteBoard, loginName);

        }

        /// <summary>
        /// 发起会话
        /// 本地用户以targetDeviceType向指定用户targetUser发送构建连接请求
        /// </summary>
        public ConnectResponseContract ConnectToUser(string targetUser, MultimediaDeviceType targetDeviceType)
        {
            // A request to the local user goes straight to the multimedia base. An offline target
            // gets TargetUserOffline without anything being sent. Otherwise a Connect query
            // carrying the device type waits for the target's reply, which HandleQuery builds on
            // their side.
            try
            {
                if (targetUser == this.strLoginName)
                {
                    return this.multimediaSocketProxy.HandleConnectRequest(this.strLoginName, targetDeviceType);
                }
                bool bExist = this.communicator.GetLogonManager().IsUserOnline(targetUser);
                if (!bExist)
                {
                    return new ConnectResponseContract(ConnectResult.TargetUserOffline);
                }
                if (this.ChannelMode != ChannelMode.P2PDisabled && targetDeviceType != MultimediaDeviceType.WhiteBoard)
                {
                    // Opened before the Connect query, so later frames to this user can take a
                    // direct channel. This step is skipped for the whiteboard and when the channel
                    // mode disables P2P.
                    this.communicator.GetP2PSession().ConnectToPeer(targetUser);
                }

                byte[] tempBuff = Serializer.GetInstance().Serialize<DeviceTypeContract>(new DeviceTypeContract(targetDeviceType));
                byte[] buff = this.communicator.GetMessageChannel().Query(targetUser, this.soltadexInfoTypes.Connect, tempBuff);
                ConnectResponseContract connectResponse = Serializer.GetInstance().Deserialize<ConnectResponseContract>(buff, 0);
                //连接成功
                if (connectResponse.Result == ConnectResult.Succeed)
                {
                    // On success the server is told with a SessionBuilt message naming the target.
                    // Any other result is returned unchanged with nothing more sent.
                    SessionBuiltContract contract = new SessionBuiltContract(targetUser);
                    this.communicator.GetMessageChannel().Send(this.soltadexInfoTypes.SessionBuilt, Serializer.GetInstance().Serialize<SessionBuiltContract>(contract));
                }
                return connectResponse;
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and turned into a result rather than thrown: a
                // TimeoutException becomes Timeout, and every other exception becomes
                // ExceptionOccured.
                this.logger.Log(ex, string.Format("ConnectToUser 有异常：targetUser={0},targetDeviceType={1}", targetUser, targetDeviceType), ESBasic.Loggers.ErrorLevel.Standard);
                if (ex is System.TimeoutException)
                {
                    return new ConnectResponseContract(ConnectResult.Timeout);
                }
                else
                {
                    return new ConnectResponseContract(ConnectResult.ExceptionOccured);
                }
            }
        }
        /// <summary>
        /// 终止会话
        /// </summary>
        /// <param name="targetUser"></param>
        public void RequestDisconnect(string targetUser, MultimediaDeviceType dtype)
        {
            // For the local user the disconnect runs on a thread-pool task, so this method returns
            // before the multimedia base has handled it. A remote user is sent a Disconnect
            // message with the device type, which HandleInformation passes to the multimedia base
            // on receipt.
            if (targetUser == this.strLoginName)
            {
                Task.Run(() => this.DisconnectLocalDevice(dtype));
                return;
            }
            byte[] buff = Serializer.GetInstance().Serialize<DeviceTypeContract>(new DeviceTypeContract(dtype));
            this.communicator.GetMessageChannel().Send(targetUser, this.soltadexInfoTypes.Disconnect, buff, true, ActionTypeOnChannelIsBusy.Continue);
        }
        private void DisconnectLocalDevice(MultimediaDeviceType mdt)
        {
            this.multimediaSocketProxy.OnDisconnect(this.strLoginName, mdt);
        }

        /// <summary>
        /// 向指定用户发送请求执行远程命令
        /// </summary>
        public void SendCommand(string targetUser, MultimediaDeviceType mdType, int cType, byte[] command)
        {
            // A remote user gets a Command2Device message, which HandleInformation unpacks into
            // HandleDeviceCommand. The local user's command goes to HandleDeviceCommand directly,
            // so both paths end in the same call.
            if (targetUser != this.strLoginName)
            {
                CommandOrQueryContract contract = new CommandOrQueryContract(mdType, cType, command);
                byte[] buff = Serializer.GetInstance().Serialize<CommandOrQueryContract>(contract);
                this.communicator.GetMessageChannel().Send(targetUser, this.soltadexInfoTypes.Command2Device, buff, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else
            {
                this.multimediaSocketProxy.HandleDeviceCommand(this.strLoginName, mdType, cType, command);
            }

        }
        /// <summary>
        /// 向指定用户发送请求获取设备信息。
        /// </summary>
        public byte[] QueryDevice(string targetUser, MultimediaDeviceType mdType, int cType, byte[] command)
        {
            // A remote query blocks on a QueryDeviceInfo round trip, which HandleQuery answers on
            // the other side. A local query calls HandleDeviceQuery directly. Either way the reply
            // bytes come back as given.
            bool isToSelf = (targetUser == this.strLoginName);
            byte[] reply;
            if (!isToSelf)
            {
                CommandOrQueryContract contract = new CommandOrQueryContract(mdType, cType, command);
                byte[] buff = Serializer.GetInstance().Serialize<CommandOrQueryContract>(contract);
                reply = this.communicator.GetMessageChannel().Query(targetUser, this.soltadexInfoTypes.QueryDeviceInfo, buff);
            }
            else
            {
                reply = this.multimediaSocketProxy.HandleDeviceQuery(this.strLoginName, mdType, cType, command);
            }
            return reply;
        }

        /// <summary>
        /// 广播通知
        /// </summary>
        public void BroadcastNotify(string source, MultimediaDeviceType mdType, int nType, byte[] content, bool bSync)
        {
            // The notify is broadcast with the given source. When bSync is set, the local
            // NotifyReceived handlers also get it at once, under the local login name rather than
            // under source.
            SOLTADEX.Contracts.NotifyContract contract = new SOLTADEX.Contracts.NotifyContract(mdType, nType, content);
            byte[] buff = Serializer.GetInstance().Serialize<SOLTADEX.Contracts.NotifyContract>(contract);
            this.broadcastChannel.Broadcast(source, this.soltadexInfoTypes.BroadcastNotify, buff, ActionTypeOnChannelIsBusy.Continue);
            if (bSync && this.NotifyReceived != null)
            {
                this.NotifyReceived(this.strLoginName, mdType, nType, content);
            }
        }

        public void SendVideoFrame(MultimediaDeviceType mediaType, String loginnameOfSender, short frameIndex, byte quality, byte[] frameData)
        {
            // Stamps the frame with the current local time.
            this.SendVideoFrameAt(mediaType, loginnameOfSender, frameIndex, quality, frameData, DateTime.Now);
        }

        public void SendVideoFrameAt(MultimediaDeviceType mediaType, String loginnameOfSender, short frameIndex, byte quality, byte[] frameData, DateTime receiveTime)
        {
            // Frames for the local user go straight to the handlers with the given time. The
            // handler is copied to a local first, so an unsubscribe between the null check and the
            // call cannot leave it null.
            if (loginnameOfSender == this.strLoginName)
            {
                CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> handler = this.VideoFrameReceived;
                if (handler != null)
                {
                    handler(this.strLoginName, mediaType, frameIndex, quality, frameData, receiveTime);
                }
            }
            else
            {
                // The frame is serialized once, and both the direct and the relayed paths below
                // use these same bytes.
                VideoFrameContract contract = new VideoFrameContract(mediaType, frameIndex, quality, frameData);
                byte[] buff = Serializer.GetInstance().Serialize<VideoFrameContract>(contract);

                // A direct channel takes the plain VideoFrameData type, which HandleInformation
                // decodes on the receiving side and stamps with its own current time. There is one
                // only where the channel mode allows P2P, as ConnectToUser opens one only then.
                if (this.ChannelMode != ChannelMode.P2PDisabled && this.communicator.GetP2PSession().IsP2PChannelExist(loginnameOfSender))
                {
                    this.communicator.GetMessageChannel().Send(loginnameOfSender, this.soltadexInfoTypes.VideoFrameData, buff, true, ActionTypeOnChannelIsBusy.Continue);
                }
                else
                {
                    // Without a direct channel the frame goes to the server with a null target,
                    // wrapped in a contract whose tag is the recipient's login name. Camera frames
                    // use VideoFrameData2; every other device type uses VideoFrameData3.
                    int mediaTypeFlag = (mediaType == MultimediaDeviceType.Camera) ? this.soltadexInfoTypes.VideoFrameData2 : this.soltadexInfoTypes.VideoFrameData3;
                    BlobAndTagContract blob = new BlobAndTagContract(buff, loginnameOfSender);
                    byte[] blobBuff = Serializer.GetInstance().Serialize<BlobAndTagContract>(blob);
                    this.communicator.GetMessageChannel().Send(null, mediaTypeFlag, blobBuff, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }
        /// <summary>
        /// 发送音频数据
        /// </summary>
        public void SendAudioFrame(string loginName, byte[] data)
        {
            // A direct delivery to the local user happens only when an audio handler is
            // subscribed.
            if (loginName == this.strLoginName && this.AudioFrameReceived != null)
            {
                this.AudioFrameReceived(this.strLoginName, data);
                return;
            }
            // Unlike video, audio does not check the channel mode here; a direct channel is used
            // whenever the P2P session reports one for this user.
            if (this.communicator.GetP2PSession().IsP2PChannelExist(loginName))
            {
                this.communicator.GetMessageChannel().Send(loginName, this.soltadexInfoTypes.AudioFrameData, data, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else
            {
                // The relayed form wraps the raw audio with the recipient's login name as tag and
                // sends it to the server as AudioFrameData2.
                BlobAndTagContract audioFrame = new BlobAndTagContract(data, loginName);
                byte[] buff = Serializer.GetInstance().Serialize<BlobAndTagContract>(audioFrame);
                this.communicator.GetMessageChannel().Send(null, this.soltadexInfoTypes.AudioFrameData2, buff, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }
        /// <summary>
        /// 发送视频广播数据
        /// </summary>
        public void BroadcastVideoFrame(MultimediaDeviceType mediaType, String loginnameOfSender, short frameIndex, byte quality, byte[] frameData)
        {
            // A broadcast frame carries the sender's login name inside its contract and always
            // goes to the server, with no local delivery. Camera frames use
            // VideoFrameData2Broadcast; any other device uses VideoFrameData3Broadcast.
            BroadcastVideoFrameContract broadcastVideoFrame = new BroadcastVideoFrameContract(loginnameOfSender, frameIndex, quality, frameData);
            byte[] buff = Serializer.GetInstance().Serialize<BroadcastVideoFrameContract>(broadcastVideoFrame);

            int mediaTypeFlag = (mediaType == MultimediaDeviceType.Camera) ? this.soltadexInfoTypes.VideoFrameData2Broadcast : this.soltadexInfoTypes.VideoFrameData3Broadcast;
            this.communicator.GetMessageChannel().Send(null, mediaTypeFlag, buff, true, ActionTypeOnChannelIsBusy.Continue);
        }
        /// <summary>
        /// 发送音频广播数据
        /// </summary>
        public void BroadcastAudioFrame(string loginnameOfSender, byte[] frameData)
        {
            // Built like relayed audio, except that the tag is the sender's name and the type is
            // the broadcast one. No local handler is raised.
            BlobAndTagContract audioFrame = new BlobAndTagContract(frameData, loginnameOfSender);
            byte[] buff = Serializer.GetInstance().Serialize<BlobAndTagContract>(audioFrame);
            this.communicator.GetMessageChannel().Send(null, this.soltadexInfoTypes.AudioFrameData2Broadcast, buff, true, ActionTypeOnChannelIsBusy.Continue);
        }
        /// <summary>
        /// 通知指定用户断开设备连接
        /// </summary>
        public void HandleDisconnectNotify(string targetUser, MultimediaDeviceType mediaType)
        {
            // A remote user gets a DisconnectNotify message, which HandleInformation on receipt
            // raises as DisconnectNotified with the sender as the user. For the local user the
            // event is raised here, under the same event name.
            if (targetUser != this.strLoginName)
            {
                DeviceTypeContract contract = new DeviceTypeContract(mediaType);
                byte[] buff = Serializer.GetInstance().Serialize<DeviceTypeContract>(contract);
                this.communicator.GetMessageChannel().Send(targetUser, this.soltadexInfoTypes.DisconnectNotify, buff, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else
            {
                this.safeTrigger.Action<string, MultimediaDeviceType>(ResourceStringDecoder.DecodeResourceString(7696), this.DisconnectNotified, targetUser, mediaType);
            }

        }
        /// <summary>
        /// 向指定用户发送聊天信息
        /// </summary>
        public void SendAudioMessage(string targetUser, AudioMessage message)
        {
            // A message to the local user is handed to the handlers as the same object, without
            // being serialized.
            if (targetUser == this.strLoginName && this.AudioMessageReceived != null)
            {
                this.AudioMessageReceived(message);
                return;
            }
            byte[] buff = Serializer.GetInstance().Serialize<AudioMessage>(message);
            this.communicator.GetMessageChannel().Send(targetUser, this.soltadexInfoTypes.AudioMessage, buff, true, ActionTypeOnChannelIsBusy.Continue);
        }

        #endregion

        #region 聊天组相关方法
        /// <summary>
        /// 从服务器申请加入聊天组，返回聊天组中已有的用户
        /// </summary>
        public System.Collections.Generic.List<string> JoinChatGroup(string loginName, ChatType chatType)
        {
            // A blocking query to the server, addressed with a null target. The reply is decoded
            // as the list of users already in the group.
            ChatGroupContract contract = new ChatGroupContract(loginName, chatType);
            byte[] buff = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);
            byte[] rtn = this.communicator.GetMessageChannel().Query(null, this.soltadexInfoTypes.RequestJoinChatGroup, buff);
            return Serializer.GetInstance().Deserialize<System.Collections.Generic.List<string>>(rtn, 0);
        }
        /// <summary>
        /// 退出聊天组
        /// </summary>
        public void ExitChatGroup(string loginName, ChatType chatType)
        {
            ChatGroupContract contract = new ChatGroupContract(loginName, chatType);
            byte[] buff = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);
            // A one-way message to the server; the call does not wait for any answer.
            this.communicator.GetMessageChannel().Send(this.soltadexInfoTypes.ExitChatGroup, buff);
        }

        /// <summary>
        /// 从服务器获取聊天组成员
        /// </summary>
        public System.Collections.Generic.List<string> GetChatGroupMembers(string loginName, ChatType chatType)
        {
            ChatGroupContract contract = new ChatGroupContract(loginName, chatType);
            byte[] buff = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);
            // Same request contract as JoinChatGroup, but with the GetChatGroupMembers type, so
            // the group is not joined. The reply is read the same way.
            byte[] rtn = this.communicator.GetMessageChannel().Query(null, this.soltadexInfoTypes.GetChatGroupMembers, buff);
            System.Collections.Generic.List<string> memebers = Serializer.GetInstance().Deserialize<System.Collections.Generic.List<string>>(rtn, 0);
            return memebers;
        }

        #endregion

        /// <summary>
        /// 发送自定义消息
        /// </summary>
        public void SendCustomMessage(string targetUser, int messageType, byte[] message, string tag)
        {
            // A remote user gets a CumtomMessage contract, which HandleInformation unpacks into
            // HandleCustomMessage. For the local user, HandleCustomMessage is called directly with
            // targetUser as the source.
            if (targetUser != this.strLoginName)
            {
                CumtomMessageContract contract = new CumtomMessageContract()
                {
                    MsgType = messageType,
                    Msg = message,
                    Tag = tag,
                };
                byte[] buff = Serializer.GetInstance().Serialize<CumtomMessageContract>(contract);
                this.communicator.GetMessageChannel().Send(targetUser, this.soltadexInfoTypes.CumtomMessage, buff, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else
            {
                this.multimediaSocketProxy.HandleCustomMessage(targetUser, messageType, message, tag);
            }
        }

        public void HandleVideoFrame(string loginnameOfSender, string IP, int port, byte[] bytes)
        {
        }

        public void HandleAudioFrame(string loginnameOfSender, int infoType, byte[] frameData)
        {
        }

        /// <summary>
        /// Dispatches by info type through a fixed chain of checks, each of which returns once its
        /// type is handled. Types that match none of them are ignored. VideoFrameData and
        /// AudioFrameData are the types the senders here use over a direct channel.
        /// </summary>
        public void HandleInformation(string source, int infoType, byte[] info)
        {
            if (infoType == this.soltadexInfoTypes.VideoFrameData)//视频数据
            {
                if (this.VideoFrameReceived != null)
                {
                    // The frame is deserialized only when a handler exists, so with no subscriber
                    // only the type check runs. The frame gets the current local time, not a time
                    // sent by the sender.
                    VideoFrameContract videoFrameContract = Serializer.GetInstance().Deserialize<VideoFrameContract>(info, 0);
                    this.VideoFrameReceived(source, videoFrameContract.MultimediaDeviceType, videoFrameContract.FrameIndex, videoFrameContract.VideoQuality, videoFrameContract.FrameData, DateTime.Now);
                }
                return;
            }
            bool isAudioData = infoType == this.soltadexInfoTypes.AudioFrameData;
            if (isAudioData)
            {
                if (this.AudioFrameReceived != null)
                {
                    // Audio arrives as raw bytes with no contract, just as SendAudioFrame sends it
                    // on the direct path.
                    this.AudioFrameReceived(source, info);
                }
                return;
            }
            bool isDisconnect = infoType == this.soltadexInfoTypes.Disconnect;
            if (isDisconnect)
            {
                DeviceTypeContract deviceContract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(info, 0);
                // The counterpart of RequestDisconnect: the sender's name and the device type go
                // to the multimedia base.
                this.multimediaSocketProxy.OnDisconnect(source, deviceContract.MultimediaDeviceType);
                return;
            }
            bool isCommandOrQuery = infoType == this.soltadexInfoTypes.Command2Device;//执行命令
            if (isCommandOrQuery)
            {
                CommandOrQueryContract commandContract = Serializer.GetInstance().Deserialize<CommandOrQueryContract>(info, 0);
                this.multimediaSocketProxy.HandleDeviceCommand(source, commandContract.MultimediaDeviceType, commandContract.CommandType, commandContract.Command);
                return;
            }
            bool isDisconnectNotify = infoType == this.soltadexInfoTypes.DisconnectNotify;
            if (isDisconnectNotify)
            {
                DeviceTypeContract deviceContract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(info, 0);
                // Raised under the same event name HandleDisconnectNotify uses for the local case,
                // with the sender as the user.
                this.safeTrigger.Action<string, MultimediaDeviceType>(ResourceStringDecoder.DecodeResourceString(7696), this.DisconnectNotified, source, deviceContract.MultimediaDeviceType);
                return;
            }
            bool isAudioMessage = infoType == this.soltadexInfoTypes.AudioMessage;
            if (isAudioMessage)
            {
                if (this.AudioMessageReceived != null)
                {
                    AudioMessage message = Serializer.GetInstance().Deserialize<AudioMessage>(info, 0);
                    this.AudioMessageReceived(message);
                }
                return;
            }
            bool isJoinChatGroupNotify = infoType == this.soltadexInfoTypes.JoinChatGroupNotify;
            if (isJoinChatGroupNotify)
            {
                ChatGroupNotifyContract groupContract = Serializer.GetInstance().Deserialize<ChatGroupNotifyContract>(info, 0);
                // Server notices that a user joined a chat group reach the multimedia base with
                // the user, group and chat type; exits are handled the same way below.
                this.multimediaSocketProxy.OnChatGroupMemberJoined(groupContract.UserID, groupContract.GroupID, groupContract.ChatType);
                return;
            }
            bool isExitChatGroupNotify = infoType == this.soltadexInfoTypes.ExitChatGroupNotify;
            if (isExitChatGroupNotify)
            {
                ChatGroupNotifyContract groupContract = Serializer.GetInstance().Deserialize<ChatGroupNotifyContract>(info, 0);
                this.multimediaSocketProxy.OnChatGroupMemberExited(groupContract.UserID, groupContract.GroupID, groupContract.ChatType);
                return;
            }
            bool isCustomMessage = infoType == this.soltadexInfoTypes.CumtomMessage;
            if (isCustomMessage)
            {
                CumtomMessageContract messageContract = Serializer.GetInstance().Deserialize<CumtomMessageContract>(info, 0);
                this.multimediaSocketProxy.HandleCustomMessage(source, messageContract.MsgType, messageContract.Msg, messageContract.Tag);
                return;
            }
            bool isForceIFrameNotify = (infoType == this.soltadexInfoTypes.ForceIFrameNotify);
            if (isForceIFrameNotify)
            {
                // The body is a raw four-byte integer read from offset 0 and cast to the device
                // type. A body shorter than four bytes makes BitConverter throw.
                int deviecType = BitConverter.ToInt32(info, 0);
                this.multimediaSocketProxy.ForceIFrame((MultimediaDeviceType)deviecType);
            }
        }

        /// <summary>
        /// 处理查询请求。
        /// </summary>
        public byte[] HandleQuery(string source, int querytype, byte[] querycontent)
        {
            // Answers three query types and returns null for any other. Connect and
            // QueryDeviceInfo both end in the multimedia base, matching ConnectToUser and
            // QueryDevice on the asking side.
            byte[] reply = null;
            bool isConnect = (querytype == this.soltadexInfoTypes.Connect);
            if (isConnect)
            {
                DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(querycontent, 0);
                ConnectResponseContract connectResponseContract = this.multimediaSocketProxy.HandleConnectRequest(source, contract.MultimediaDeviceType);
                reply = Serializer.GetInstance().Serialize<ConnectResponseContract>(connectResponseContract);
                return reply;

            }
            bool isQueryDeviceInfo = (querytype == this.soltadexInfoTypes.QueryDeviceInfo);
            if (isQueryDeviceInfo)
            {
                CommandOrQueryContract commandContract = Serializer.GetInstance().Deserialize<CommandOrQueryContract>(querycontent, 0);
                reply = this.multimediaSocketProxy.HandleDeviceQuery(source, commandContract.MultimediaDeviceType, commandContract.CommandType, commandContract.Command);
                return reply;
            }
            bool isQueryInitializeFinished = (querytype == this.soltadexInfoTypes.QueryInitializeFinished);
            if (isQueryInitializeFinished)
            {
                // Always answers true once this handler exists; BitConverter encodes it as the
                // single byte 1.
                bool bFinised = true;
                reply = BitConverter.GetBytes(bFinised);
                return reply;
            }

            return reply;
        }

        public byte[] BuildEmptyResponse(int infoType, byte[] info)
        {
            return null;
        }

    }
}
