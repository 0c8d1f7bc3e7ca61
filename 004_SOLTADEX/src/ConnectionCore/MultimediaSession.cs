/*
 * Gives one client a single object for multimedia sessions with other users, built on a ClientBase
 * connection (localCallResponser) and a local MultimediaManager (localManager). Most outgoing
 * operations first compare the target user ID with currentUserID: a self-directed call is handled
 * in process by localManager or by the local subscriber lists, and any other call is serialized
 * into a contract and sent or queried through the connection's sender. Audio and video frames go
 * straight to the peer when a P2P channel exists and are otherwise wrapped and sent to the server
 * with the target ID attached. Incoming traffic enters through HandleInformation and HandleQuery,
 * which dispatch on the integer codes in soltadexInfoType and pass the results to localManager or
 * the subscribers. Subscriber lists are delegate fields updated with lock-free compare-and-swap
 * loops, and connection lifecycle callbacks raise events through localTrigger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Collections;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Paint;
using SOLTADEX.Communication.Basic;
using Abstractions;
using InformationHandling;
using Transport;
using Service;
using GroupMessageRouting;
using Messaging;
using Localization;
using PropertySerialization;
using CoursewareTransfer.Fallback;
using GroupClient;
using Networking;

namespace ConnectionCore
{
    /// <summary>
    /// 提供给客户端使用的多媒体会话API；
    /// 负责设备连接管理、视音频帧的发送与广播，以及处理收到的消息和查询。
    /// </summary>
    class MultimediaSession : IRequestHandler, IConnectionHost
    {
        #region External Fields
        /// <summary>
        /// 是否记录详细日志
        /// </summary>
        private bool detailedLogEnabled = false;

        /// <summary>
        /// 日志接口
        /// </summary>
        private IAgileLogger logger;

        /// <summary>
        /// OMCInfo类型
        /// </summary>
        private SOLTADEXInfoTypes soltadexInfoType;

        /// <summary>
        /// 本地调用触发器
        /// </summary>
        private EventSafeTrigger localTrigger;

        /// <summary>
        /// 与服务器的连接
        /// </summary>
        private ClientBase localCallResponser;

        /// <summary>
        /// OMCS配置参数
        /// </summary>
        private SOLTADEXConfiguration soltadexConfiguration;

        /// <summary>
        /// 本地设备管理器
        /// </summary>
        private App.Multimedia.MultimediaManager localManager;

        /// <summary>
        /// 定时器
        /// </summary>
        Timer timer;

        #endregion

        #region Event Declarations
        /// <summary>
        /// 解码图像时的通知
        /// </summary>
        private CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> videoFrameArrivedHandler = null;
        /// <summary>
        /// Adds a subscriber for video frames without taking a lock. The loop takes a snapshot of
        /// the current delegate, builds a combined delegate, and publishes it with CompareExchange.
        /// The publish succeeds only if no other thread replaced the field in between. Delegates
        /// are immutable, so a reader that copied the field earlier keeps its own unchanged
        /// invocation list. Subscribers receive the source user ID, device type, frame index,
        /// quality byte, frame bytes and a timestamp.
        /// </summary>
        public void AddVideoFrameHandler(CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> value)
        {
            // Holds the value the field had just before the exchange; the loop compares it with
            // the snapshot to detect a lost race.
            CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> oldHandler;
            CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> orgHandler;
            do
            {
                // The snapshot is used twice: as the base for Combine and as the comparand for
                // CompareExchange.
                orgHandler = this.videoFrameArrivedHandler;
                // Delegate.Combine treats a null list as empty, so the first subscriber produces a
                // delegate that holds only value.
                CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> newHandler = (CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>)Delegate.Combine(orgHandler, value);
                // CompareExchange writes newHandler only if the field still equals orgHandler, and
                // it always returns the previous content. A mismatch means another thread changed
                // the list, and the loop runs again on the fresh value.
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>>(ref this.videoFrameArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// Removes a video-frame subscriber with the same compare-and-swap loop. Delegate.Remove
        /// drops the last occurrence of value from the invocation list. If value was never added,
        /// the list comes back unchanged and the exchange stores the same reference again.
        /// </summary>
        public void RemoveVideoFrameHandler(CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> value)
        {
            CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> oldHandler;
            CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> orgHandler;
            do
            {
                orgHandler = this.videoFrameArrivedHandler;
                // Delegate.Remove returns null when the last subscriber leaves. This is why every
                // place that invokes this field first tests it for null.
                CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> newHandler = (CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>)Delegate.Remove(orgHandler, value);
                // The exchange retries until no concurrent add or remove has slipped in between
                // the snapshot and the write.
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>>(ref this.videoFrameArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// 解码音频帧的通知
        /// </summary>
        private CbGeneric<string, byte[]> audioFrameArrivedHandler = null;
        /// <summary>
        /// Lock-free add for the audio-frame list. OnAudioFrameReceived, SendAudioFrame and
        /// HandleInformation invoke this list with a user ID and the raw frame bytes.
        /// </summary>
        public void AddAudioFrameHandler(CbGeneric<string, byte[]> value)
        {
            CbGeneric<string, byte[]> oldHandler;
            CbGeneric<string, byte[]> orgHandler;
            do
            {
                orgHandler = this.audioFrameArrivedHandler;
                // A null list is treated as empty, so the first registration yields just value.
                CbGeneric<string, byte[]> newHandler = (CbGeneric<string, byte[]>)Delegate.Combine(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, byte[]>>(ref this.audioFrameArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// Lock-free removal from the audio-frame list. Removing the only subscriber leaves the
        /// field null, which turns off the local audio shortcut in SendAudioFrame.
        /// </summary>
        public void RemoveAudioFrameHandler(CbGeneric<string, byte[]> value)
        {
            CbGeneric<string, byte[]> oldHandler;
            CbGeneric<string, byte[]> orgHandler;
            do
            {
                orgHandler = this.audioFrameArrivedHandler;
                CbGeneric<string, byte[]> newHandler = (CbGeneric<string, byte[]>)Delegate.Remove(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, byte[]>>(ref this.audioFrameArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// 设备断开通知
        /// </summary>
        private CbGeneric<string, MultimediaDeviceType> deviceDisconnectNotifiedHandler = null;
        /// <summary>
        /// Custom add and remove accessors that store subscribers with the same compare-and-swap
        /// loop. The stored list is raised through localTrigger in two places: for a self-directed
        /// disconnect in RaiseDisconnectNotified, and for DisconnectNotify messages from peers in
        /// HandleInformation.
        /// </summary>
        public event CbGeneric<string, MultimediaDeviceType> DisconnectNotified
        {
            // Runs on +=; the loop retries until its combined list is the one actually written.
            add
            {
                CbGeneric<string, MultimediaDeviceType> oldHandler;
                CbGeneric<string, MultimediaDeviceType> orgHandler;
                do
                {
                    orgHandler = this.deviceDisconnectNotifiedHandler;
                    CbGeneric<string, MultimediaDeviceType> newHandler = (CbGeneric<string, MultimediaDeviceType>)Delegate.Combine(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType>>(ref this.deviceDisconnectNotifiedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
            // Runs on -=; an unknown handler leaves the list unchanged.
            remove
            {
                CbGeneric<string, MultimediaDeviceType> oldHandler;
                CbGeneric<string, MultimediaDeviceType> orgHandler;
                do
                {
                    orgHandler = this.deviceDisconnectNotifiedHandler;
                    CbGeneric<string, MultimediaDeviceType> newHandler = (CbGeneric<string, MultimediaDeviceType>)Delegate.Remove(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType>>(ref this.deviceDisconnectNotifiedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
        }

        /// <summary>
        /// 广播通知的回调
        /// </summary>
        private CbGeneric<string, MultimediaDeviceType, int, byte[]> broadcastNotifyHandler = null;
        /// <summary>
        /// Registers a handler for broadcast notifications. OnBroadcastReceived feeds it
        /// NotifyContract data from peers, and BroadcastNotify also calls it directly when
        /// raiseEventOnSelf is set.
        /// </summary>
        public void AddCommandHandler(CbGeneric<string, MultimediaDeviceType, int, byte[]> value)
        {
            CbGeneric<string, MultimediaDeviceType, int, byte[]> oldHandler;
            CbGeneric<string, MultimediaDeviceType, int, byte[]> orgHandler;
            do
            {
                orgHandler = this.broadcastNotifyHandler;
                CbGeneric<string, MultimediaDeviceType, int, byte[]> newHandler = (CbGeneric<string, MultimediaDeviceType, int, byte[]>)Delegate.Combine(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType, int, byte[]>>(ref this.broadcastNotifyHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// Removal counterpart of AddCommandHandler. A null result disables both the receive path
        /// and the self-notification in BroadcastNotify.
        /// </summary>
        public void RemoveCommandHandler(CbGeneric<string, MultimediaDeviceType, int, byte[]> value)
        {
            CbGeneric<string, MultimediaDeviceType, int, byte[]> oldHandler;
            CbGeneric<string, MultimediaDeviceType, int, byte[]> orgHandler;
            do
            {
                orgHandler = this.broadcastNotifyHandler;
                CbGeneric<string, MultimediaDeviceType, int, byte[]> newHandler = (CbGeneric<string, MultimediaDeviceType, int, byte[]>)Delegate.Remove(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType, int, byte[]>>(ref this.broadcastNotifyHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// 语音插话的通知
        /// </summary>
        private CbGeneric<AudioMessage> audioMessageArrivedHandler = null;
        /// <summary>
        /// Registers a handler for AudioMessage objects. These arrive from peers through
        /// HandleInformation, or are delivered directly by HandleAudioMessage when the target is
        /// the local user.
        /// </summary>
        public void AddAudioMessageHandler(CbGeneric<AudioMessage> value)
        {
            CbGeneric<AudioMessage> oldHandler;
            CbGeneric<AudioMessage> orgHandler;
            do
            {
                orgHandler = this.audioMessageArrivedHandler;
                CbGeneric<AudioMessage> newHandler = (CbGeneric<AudioMessage>)Delegate.Combine(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<AudioMessage>>(ref this.audioMessageArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// Removes an AudioMessage handler. With none left, self-addressed messages in
        /// HandleAudioMessage go out over the network instead.
        /// </summary>
        public void RemoveAudioMessageHandler(CbGeneric<AudioMessage> value)
        {
            CbGeneric<AudioMessage> oldHandler;
            CbGeneric<AudioMessage> orgHandler;
            do
            {
                orgHandler = this.audioMessageArrivedHandler;
                CbGeneric<AudioMessage> newHandler = (CbGeneric<AudioMessage>)Delegate.Remove(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<AudioMessage>>(ref this.audioMessageArrivedHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// 好友下线的通知
        /// </summary>
        private CbGeneric<MultimediaSession, string> friendOfflineHandler = null;
        /// <summary>
        /// Custom accessors for the friend-offline list. OnFriendOffline raises it through
        /// localTrigger, passing this session and the friend's ID.
        /// </summary>
        public event CbGeneric<MultimediaSession, string> FriendOffline
        {
            add
            {
                CbGeneric<MultimediaSession, string> oldHandler;
                CbGeneric<MultimediaSession, string> orgHandler;
                do
                {
                    orgHandler = this.friendOfflineHandler;
                    CbGeneric<MultimediaSession, string> newHandler = (CbGeneric<MultimediaSession, string>)Delegate.Combine(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession, string>>(ref this.friendOfflineHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
            // Lock-free removal; retries on contention like the other accessors.
            remove
            {
                CbGeneric<MultimediaSession, string> oldHandler;
                CbGeneric<MultimediaSession, string> orgHandler;
                do
                {
                    orgHandler = this.friendOfflineHandler;
                    CbGeneric<MultimediaSession, string> newHandler = (CbGeneric<MultimediaSession, string>)Delegate.Remove(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession, string>>(ref this.friendOfflineHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
        }

        /// <summary>
        /// 连接中断时调用的回调
        /// </summary>
        public CbGeneric<MultimediaSession> ReconnectedCallback;

        /// <summary>
        /// 连接中断的通知
        /// </summary>
        private CbGeneric<MultimediaSession> connectionInterruptedHandler = null;
        /// <summary>
        /// Custom accessors for the connection-interrupted list. OnConnectionInterrupted raises it
        /// through localTrigger, after it has called ReconnectedCallback.
        /// </summary>
        public event CbGeneric<MultimediaSession> ConnectionInterrupted
        {
            add
            {
                CbGeneric<MultimediaSession> oldHandler;
                CbGeneric<MultimediaSession> orgHandler;
                do
                {
                    orgHandler = this.connectionInterruptedHandler;
                    CbGeneric<MultimediaSession> newHandler = (CbGeneric<MultimediaSession>)Delegate.Combine(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession>>(ref this.connectionInterruptedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
            // Lock-free removal for the interruption list.
            remove
            {
                CbGeneric<MultimediaSession> oldHandler;
                CbGeneric<MultimediaSession> orgHandler;
                do
                {
                    orgHandler = this.connectionInterruptedHandler;
                    CbGeneric<MultimediaSession> newHandler = (CbGeneric<MultimediaSession>)Delegate.Remove(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession>>(ref this.connectionInterruptedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
        }

        /// <summary>
        /// 通知上层连接重连成功
        /// </summary>
        private CbGeneric<MultimediaSession> connectionRebuildSucceedHandler = null;
        /// <summary>
        /// Custom accessors for the list that OnReconnected raises through localTrigger once the
        /// connection has logged on again.
        /// </summary>
        public event CbGeneric<MultimediaSession> ConnectionRebuildSucceed
        {
            add
            {
                CbGeneric<MultimediaSession> oldHandler;
                CbGeneric<MultimediaSession> orgHandler;
                do
                {
                    orgHandler = this.connectionRebuildSucceedHandler;
                    CbGeneric<MultimediaSession> newHandler = (CbGeneric<MultimediaSession>)Delegate.Combine(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession>>(ref this.connectionRebuildSucceedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
            // Lock-free removal for the reconnect-success list.
            remove
            {
                CbGeneric<MultimediaSession> oldHandler;
                CbGeneric<MultimediaSession> orgHandler;
                do
                {
                    orgHandler = this.connectionRebuildSucceedHandler;
                    CbGeneric<MultimediaSession> newHandler = (CbGeneric<MultimediaSession>)Delegate.Remove(orgHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric<MultimediaSession>>(ref this.connectionRebuildSucceedHandler, newHandler, orgHandler);
                }
                while (oldHandler != orgHandler);
            }
        }

        /// <summary>
        /// 定时器触发时的回调
        /// </summary>
        private CbGeneric timerTickHandler = null;
        /// <summary>
        /// Adds a parameterless handler to the list that OnTimerTick invokes on each tick.
        /// </summary>
        public void AddNotifyHandler(CbGeneric value)
        {
            CbGeneric oldHandler;
            CbGeneric orgHandler;
            do
            {
                orgHandler = this.timerTickHandler;
                CbGeneric newHandler = (CbGeneric)Delegate.Combine(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric>(ref this.timerTickHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }

        /// <summary>
        /// Removes a tick handler. When the list becomes null, OnTimerTick does nothing on later
        /// ticks.
        /// </summary>
        public void RemoveNotifyHandler(CbGeneric value)
        {
            CbGeneric oldHandler;
            CbGeneric orgHandler;
            do
            {
                orgHandler = this.timerTickHandler;
                CbGeneric newHandler = (CbGeneric)Delegate.Remove(orgHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange<CbGeneric>(ref this.timerTickHandler, newHandler, orgHandler);
            }
            while (oldHandler != orgHandler);
        }
        #endregion

        #region Attributes
        private FallbackTransferHandler fallbackTransferHandler;
        /// <summary>
        /// Returns the fallbackTransferHandler field as it is, with no lookup.
        /// </summary>
        public FallbackTransferHandler GetSessionInfo()
        {
            return this.fallbackTransferHandler;
        }

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool Connected
        {
            get
            {
                // Delegates to the underlying client, so the value tracks the live connection
                // rather than a cached flag.
                return this.localCallResponser.Connected;
            }
        }

        /// <summary>
        /// RequestAuthorization below queries the server for an Authorization and returns it to its
        /// caller; it does not write this field.
        /// </summary>
        private Authorization authorization;
        /// <summary>
        /// 授权信息
        /// </summary>
        public Authorization GetAuthorization()
        {
            return authorization;
        }

        /// <summary>
        /// The ID every outgoing method compares against to choose local handling or a network
        /// send. CountOtherUsers also uses it to exclude the local user.
        /// </summary>
        private string currentUserID;
        /// <summary>
        /// Get Current UserID
        /// </summary>
        /// <returns></returns>
        public string GetLocalUserId()
        {
            return this.currentUserID;
        }

        /// <summary>
        /// 与服务器的连接
        /// </summary>
        /// <returns></returns>
        public ClientBase GetConnection()
        {
            // Exposes the client itself. Callers can reach its sender and managers directly,
            // bypassing the local-versus-remote routing done here.
            return localCallResponser;
        }

        private WBBroadcastTypes wbBroadcastType;
        /// <summary>
        /// Get WBBroadcastType
        /// </summary>
        public WBBroadcastTypes GetBroadcastType()
        {
            return this.wbBroadcastType;
        }

        /// <summary>
        /// 消息类型定义
        /// </summary>
        public SOLTADEXInfoTypes GetInfoTypes()
        {
            // These integer codes serve two purposes: they tag every outgoing send or query, and
            // they select the branch in HandleInformation and HandleQuery.
            return this.soltadexInfoType;
        }

        private GroupInformationHandler groupInformationHandler;
        /// <summary>
        /// Returns the groupInformationHandler field directly.
        /// </summary>
        public GroupInformationHandler GetDeviceInfo()
        {
            return this.groupInformationHandler;
        }

        /// <summary>
        /// Get Address and port of the connection.
        /// </summary>
        /// <returns></returns>
        public AgileIPE GetConnectedEndpoint()
        {
            // The endpoint is also used in the reconnect and interruption log lines.
            return this.localCallResponser.GetConnectedEndpoint();
        }

        /// <summary>
        /// RequestConnect reads this. With ChannelMode.ByServer it skips the attempt to build a P2P
        /// channel.
        /// </summary>
        private ChannelMode channelMode;
        /// <summary>
        /// 频道模式
        /// </summary>
        public ChannelMode ChannelMode
        {
            get
            {
                return this.channelMode;
            }
        }

        /// <summary>
        /// A plain flag with no synchronization. In this class it is only read and written through
        /// the two accessors below.
        /// </summary>
        private bool channelBusy;
        /// <summary>
        /// 通道是否繁忙
        /// </summary>
        public bool GetChannelBusy()
        {
            return this.channelBusy;
        }

        /// <summary>
        /// 设置通道是否繁忙
        /// </summary>
        public void SetChannelBusy(bool value)
        {
            this.channelBusy = value;
        }

        private GroupManager groupManager;
        /// <summary>
        /// Returns the same groupManager that BroadcastNotify uses, typed as IBroadcastChannel.
        /// </summary>
        internal IBroadcastChannel GetBroadcastChannel()
        {
            return this.groupManager;
        }
        #endregion

        #region 内部回调
        /// <summary>
        /// Timer callback: invokes every tick subscriber in turn.
        /// </summary>
        private void OnTimerTick(object state)
        {
            try
            {
                // With no subscribers the tick does nothing.
                if (this.timerTickHandler != null)
                {
                    this.timerTickHandler();
                }
            }
            catch (Exception ee)
            {
                // Exceptions from subscribers are logged at Standard level instead of propagating
                // out of the timer callback. A throwing handler still stops the later handlers in
                // the same multicast list for that tick.
                this.logger.Log(ee, ResourceCipher.ReadEmbeddedString(6674), ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// The string == comparison is ordinal and case-sensitive. A null token matches only when
        /// the configured SystemToken is also null.
        /// </summary>
        public bool MatchesSystemToken(string token)
        {
            return this.soltadexConfiguration.SystemToken == token;
        }

        /// <summary>
        /// Logs a newly connected sender only when detailedLogEnabled is true. That field starts
        /// false, so by default no string is formatted at all.
        /// </summary>
        private void LogSenderConnected(MessageSender sender)
        {
            if (!this.detailedLogEnabled)
            {
                return;
            }

            // The third format argument picks one of two embedded strings, depending on whether
            // the sender's channel equals its type's default value.
            string info = string.Format(ResourceCipher.ReadEmbeddedString(6758), sender.DestUserID, sender.GetEndpoint(), sender.GetChannel() == default ? ResourceCipher.ReadEmbeddedString(6928) : ResourceCipher.ReadEmbeddedString(6918));
            this.logger.LogWithTime(info);
        }

        /// <summary>
        /// Mirror of LogSenderConnected for a disconnected sender, gated by the same flag and using
        /// the same channel test.
        /// </summary>
        private void LogSenderDisconnected(MessageSender sender)
        {
            if (!this.detailedLogEnabled)
            {
                return;
            }

            string info = string.Format(ResourceCipher.ReadEmbeddedString(6938), sender.DestUserID, sender.GetEndpoint(), sender.GetChannel() == default ? ResourceCipher.ReadEmbeddedString(6928) : ResourceCipher.ReadEmbeddedString(6918));
            this.logger.LogWithTime(info);
        }

        /// <summary>
        /// The tag argument is ignored; only the source user ID and the frame bytes reach the audio
        /// subscribers.
        /// </summary>
        private void OnAudioFrameReceived(string sourceUserID, string tag, byte[] frame)
        {
            if (this.audioFrameArrivedHandler != null)
            {
                this.audioFrameArrivedHandler(sourceUserID, frame);
            }
        }

        private void OnBroadcastReceived(string sourceUserID, string tag, int informationType, byte[] info)
        {
            // Only the BroadcastNotify code is acted on, and other codes are dropped silently. The
            // payload is deserialized only when a subscriber exists, so unwatched broadcasts cost
            // nothing beyond the check.
            if (informationType == this.soltadexInfoType.BroadcastNotify && this.broadcastNotifyHandler != null)
            {
                NotifyContract contract = Serializer.GetInstance().Deserialize<NotifyContract>(info, 0);
                // The subscriber gets the contract's fields unpacked, with the broadcasting user
                // as source.
                this.broadcastNotifyHandler(sourceUserID, contract.MultimediaDeviceType, contract.NotifyType, contract.Content);
            }
        }

        /// <summary>
        /// Reconnect callback. It raises ConnectionRebuildSucceed first, then optionally logs the
        /// endpoint and local user ID.
        /// </summary>
        private void OnReconnected(SOLTADEX.Communication.Plus.Application.Basic.LogonResponse response)
        {
            // The event is raised before the detailed-logging check, so subscribers are notified
            // whatever the log setting.
            this.localTrigger.Action<MultimediaSession>(ResourceCipher.ReadEmbeddedString(7098), this.connectionRebuildSucceedHandler, this);
            if (!this.detailedLogEnabled)
            {
                return;
            }

            string info = string.Format(ResourceCipher.ReadEmbeddedString(7150), this.GetConnectedEndpoint().ToString(), this.GetLocalUserId());
            this.logger.LogWithTime(info);
        }

        private void OnConnectionInterrupted()
        {
            // ReconnectedCallback is called directly and synchronously before the event. Any
            // exception it throws escapes this method before the event is raised.
            if (this.ReconnectedCallback != null)
            {
                this.ReconnectedCallback(this);
            }

            // The event goes through localTrigger, the same route used for the other lifecycle and
            // disconnect notifications.
            this.localTrigger.Action<MultimediaSession>(ResourceCipher.ReadEmbeddedString(7310), this.connectionInterruptedHandler, this);
            if (!this.detailedLogEnabled)
            {
                return;
            }

            string info = string.Format(ResourceCipher.ReadEmbeddedString(7356), this.GetConnectedEndpoint().ToString(), this.GetLocalUserId());
            this.logger.LogWithTime(info);
        }

        private void OnFriendOffline(string friendID)
        {
            // Forwards the friend's ID together with this session to FriendOffline subscribers
            // through localTrigger.
            this.localTrigger.Action<MultimediaSession, string>(ResourceCipher.ReadEmbeddedString(7508), this.friendOfflineHandler, this, friendID);
        }

        public bool CanHandle(int informationType)
        {
            // Returns whether informationType is one of the codes in soltadexInfoType, the same
            // set HandleInformation and HandleQuery dispatch on.
            return this.soltadexInfoType.Contains(informationType);
        }

        private Authorization RequestAuthorization()
        {
            // A blocking query with a null payload. It returns only when the server replies or the
            // query throws.
            byte[] response = this.localCallResponser.GetSender().Query(this.soltadexInfoType.GetAuthorization, (byte[])null);
            // The reply is read from offset 0 as an AuthorizationContract, and only its
            // Authorization member is returned.
            AuthorizationContract contract = Serializer.GetInstance().Deserialize<AuthorizationContract>(response, 0);
            return contract.Authorization;
        }

        private SOLTADEXConfiguration RequestConfiguration()
        {
            byte[] response = this.localCallResponser.GetSender().Query(this.soltadexInfoType.GetConfiguration, (byte[])null);
            // The deserialized contract is returned where a SOLTADEXConfiguration is expected, so
            // it must be one or convert to one.
            return Serializer.GetInstance().Deserialize<SOLTADEXConfigurationContract>(response, 0);
        }
        #endregion

        /// <summary>
        /// 设置是否自动重连
        /// </summary>
        public void SetAutoReconnect(bool autoReconnect)
        {
            // Passes the setting straight to the client, which owns all reconnect behaviour.
            this.localCallResponser.SetAutoReconnect(autoReconnect);
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // Closes the underlying client. The lifecycle callbacks above depend on how that
            // client reports the closure.
            this.localCallResponser.Close();
        }

        /// <summary>
        /// 连接是否正在运行
        /// </summary>
        /// <returns></returns>
        public bool IsRunning()
        {
            return this.localCallResponser.IsRunning();
        }

        /// <summary>
        /// 判断指定的用户是否在线
        /// </summary>
        /// <returns></returns>
        public bool IsUserOnline2(string anotherUserID)
        {
            // Asks the client's user manager. RequestConnect uses the same check before contacting
            // a peer.
            return this.localCallResponser.GetUserManager().IsUserOnline(anotherUserID);
        }

        #region 会话管理
        /// <summary>
        /// key是MultimediaDeviceType，值中是连接者的ID
        /// </summary>
        SortedArray<MultimediaDeviceType, SortedArray<string>> connectedDeviceUsers = new SortedArray<MultimediaDeviceType, SortedArray<string>>();

        /// <summary>
        /// Returns a fresh empty list for a device type that has no entry yet; otherwise it returns
        /// GetAll from that type's sorted set. The collection has no locking.
        /// </summary>
        public List<string> GetUsersForDeviceType(MultimediaDeviceType deviceType)
        {
            if (!this.connectedDeviceUsers.ContainsKey(deviceType))
                return new List<string>();
            List<string> results = this.connectedDeviceUsers[deviceType].GetAll();
            return results;
        }

        public void AddUserToDeviceType(MultimediaDeviceType deivceType, string connectedUser)
        {
            // Creates the per-device set on first use. On a single thread the loop runs at most
            // once.
            while (!this.connectedDeviceUsers.ContainsKey(deivceType))
            {
                this.connectedDeviceUsers.Add(deivceType, new SortedArray<string>());
            }

            // Adds the user to the set for that device type.
            this.connectedDeviceUsers[deivceType].Add(connectedUser);
        }

        public void RemoveUserFromDeviceType(MultimediaDeviceType deivceType, string notConnectedUser)
        {
            // Like AddUserToDeviceType, this creates an empty set when the device type is missing,
            // so removing from an unknown type still leaves an entry behind.
            while (!this.connectedDeviceUsers.ContainsKey(deivceType))
            {
                this.connectedDeviceUsers.Add(deivceType, new SortedArray<string>());
            }

            this.connectedDeviceUsers[deivceType].Remove(notConnectedUser);
        }

        public bool IsUserInDeviceType(MultimediaDeviceType deviceType, string connectedUser)
        {
            // Even this read creates an empty set for an unseen device type. Every lookup
            // therefore leaves an entry for that type in connectedDeviceUsers.
            while (!this.connectedDeviceUsers.ContainsKey(deviceType))
            {
                this.connectedDeviceUsers.Add(deviceType, new SortedArray<string>());
            }

            // Membership test on the device's sorted set of user IDs.
            bool isConnected =  this.connectedDeviceUsers[deviceType].Contains(connectedUser);
            return isConnected;
        }

        public int CountOtherUsers(MultimediaDeviceType deviceType)
        {
            // Returns 0 without creating an entry, unlike the lookups above.
            if (!this.connectedDeviceUsers.ContainsKey(deviceType))
            {
                return 0;
            }
            int count = this.connectedDeviceUsers[deviceType].Count;
            // Example: a Camera set holding A, B and the local ID gives a count of 3. The local ID
            // is present, so the result is 2.
            if (this.connectedDeviceUsers[deviceType].Contains(this.currentUserID))
                count--;//除去自已；我们关心的是：除去自已，还有多少个用户连接到了此设备上

            return count;
        }

        /// <summary>
        /// 是否与其它用户有任何视音频连接，包括摄像头，桌面，麦克风或白板
        /// </summary>
        public bool IsUserBusyInAnyDevice(string anotherUserID)
        {
            bool connected = true;               
            // Checks Camera, Desktop, Microphone and WhiteBoard in that order and stops at the
            // first set containing the user. Each check goes through IsUserInDeviceType, so each
            // type examined ends up with an entry in connectedDeviceUsers.
            if (this.IsUserInDeviceType(MultimediaDeviceType.Camera, anotherUserID))
            {
                connected = true;
            }
            else
            {
                if (this.IsUserInDeviceType(MultimediaDeviceType.Desktop, anotherUserID))
                {
                    connected = true;
                }
                else
                {
                    if (this.IsUserInDeviceType(MultimediaDeviceType.Microphone, anotherUserID))
                    {
                        connected = true;
                    }
                    else
                    {
                        if (this.IsUserInDeviceType(MultimediaDeviceType.WhiteBoard, anotherUserID))
                        {
                            connected = true;
                        }
                        else
                        {
                            // False is reached only when all four device sets miss the user.
                            connected = false;
                        }
                    }
                }
            }

            return connected;
        }
               
        /// <summary>
        /// 连接对方的设备
        /// </summary>
        /// <returns>返回连接的结果</returns>
        public ConnectResponseContract RequestConnect(string anotherUserID, MultimediaDeviceType deviceType)
        {
            // Everything below runs inside the try. Failures come back as result codes instead of
            // exceptions.
            try
            {
                if (anotherUserID == this.currentUserID)
                {
                    // A connect to oneself goes straight to localManager with the local ID as
                    // requester, with no online check and no network traffic.
                    return this.localManager.HandleConnectRequest(this.currentUserID, deviceType);
                }

                bool targetUserOnline = true;
                if (anotherUserID != this.currentUserID)
                {
                    // The target's online status comes from the client's user manager.
                    targetUserOnline = this.localCallResponser.GetUserManager().IsUserOnline(anotherUserID);
                }

                if (!targetUserOnline)
                {
                    // An offline target is reported without sending anything.
                    return new ConnectResponseContract(ConnectResult.TargetUserOffline);
                }

                // A P2P channel is attempted before the query, except in ByServer mode or for the
                // WhiteBoard device. The outcome of TryBuildP2PChannel is not checked, and the
                // connect proceeds regardless.
                if (anotherUserID != this.currentUserID && this.channelMode != ChannelMode.ByServer && deviceType != MultimediaDeviceType.WhiteBoard)
                {
                    this.localCallResponser.GetP2PManager().TryBuildP2PChannel(anotherUserID);
                }

                byte[] request = Serializer.GetInstance().Serialize<DeviceTypeContract>(new DeviceTypeContract(deviceType));
                // A blocking query to the target with the Connect code. On the receiving side, the
                // Connect branch of HandleQuery answers it by asking its own localManager.
                byte[] response = this.localCallResponser.GetSender().Query(anotherUserID, this.soltadexInfoType.Connect, request);
                ConnectResponseContract result = Serializer.GetInstance().Deserialize<ConnectResponseContract>(response, 0);

                // Only a Succeed result triggers the SessionBuilt notice.
                if (result.Result == ConnectResult.Succeed)
                {
                    SessionBuiltContract sessionBuilt = new SessionBuiltContract(anotherUserID);
                    // SessionBuilt is sent with no destination user, unlike the query above, and
                    // names the peer in its contract.
                    this.localCallResponser.GetSender().Send(this.soltadexInfoType.SessionBuilt, Serializer.GetInstance().Serialize<SessionBuiltContract>(sessionBuilt));
                }

                return result;                
            }
            catch (Exception ee)
            {
                // Logs the target user and device type along with the exception.
                this.logger.Log(ee, string.Format(ResourceCipher.ReadEmbeddedString(7538), anotherUserID, deviceType), ErrorLevel.Standard);
                
                // The is test also matches subclasses of TimeoutException. Any other exception
                // maps to ExceptionOccured.
                if (ee is TimeoutException)
                {
                    return new ConnectResponseContract(ConnectResult.Timeout);
                }

                return new ConnectResponseContract(ConnectResult.ExceptionOccured);
            }
        }

        /// <summary>
        /// 断开设备连接
        /// </summary>
        public void RequestDisconnect(string anotherUserID, MultimediaDeviceType deviceType)
        {
            // A self-directed disconnect runs NotifyLocalDisconnect on the thread pool and returns
            // at once, so the caller does not wait for localManager.
            if (anotherUserID == this.currentUserID)
            {
                Task.Run(() => this.NotifyLocalDisconnect(deviceType));
                return;
            }

            byte[] request = Serializer.GetInstance().Serialize<DeviceTypeContract>(new DeviceTypeContract(deviceType));
            // A one-way send with the Disconnect code. The receiver's HandleInformation turns it
            // into localManager.OnDisconnect, naming this user as the sender.
            this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.Disconnect, request, true, ActionTypeOnChannelIsBusy.Continue);
        }

        private void NotifyLocalDisconnect(MultimediaDeviceType deviceType)
        {
            // Runs on a pool thread when started from RequestDisconnect; the local ID stands as
            // both source and target.
            this.localManager.OnDisconnect(this.currentUserID, deviceType);
        }

        #endregion

        #region 向设备发送数据或发送命令
        /// <summary>
        /// 向设备发送命令，不用在此观察成功和失败
        /// </summary>
        public void SendCommand(string anotherUserID, MultimediaDeviceType deviceType, int commandType, byte[] command)
        {
            // Local commands bypass serialization and pass the local ID as the sender.
            if (anotherUserID == this.currentUserID)//本地
            {
                this.localManager.HandleDeviceCommand(this.currentUserID, deviceType, commandType, command);
                return;
            }
            // commandType travels in the contract's command-type slot, and the receiver's
            // Command2Device branch unpacks it.
            CommandOrQueryContract request = new CommandOrQueryContract(deviceType, commandType, command);
            byte[] requestBuf = Serializer.GetInstance().Serialize<CommandOrQueryContract>(request);
            // Fire-and-forget: no reply or delivery result is checked here.
            this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.Command2Device, requestBuf, true, ActionTypeOnChannelIsBusy.Continue);
        }
    
        /// <summary>
        /// 向设备发送查询，并获得返回值
        /// </summary>
        public byte[] QueryDevice(string anotherUserID, MultimediaDeviceType deviceType, int queryType, byte[] query)
        {            
            if (anotherUserID == this.currentUserID)//本地
            {
                // The local path returns localManager's answer directly.
                byte[] response = this.localManager.HandleDeviceQuery(this.currentUserID, deviceType, queryType, query);
                return response;
            }

            // The query type is carried in the same contract slot that commands use. HandleQuery
            // on the peer reads it back as CommandType.
            CommandOrQueryContract request = new CommandOrQueryContract(deviceType, queryType, query);                
            byte[] queryBuf = Serializer.GetInstance().Serialize<CommandOrQueryContract>(request);
            // Unlike RequestConnect, there is no try/catch, so timeouts and other failures reach
            // the caller. The reply bytes are returned raw.
            byte[] responseBuf = this.localCallResponser.GetSender().Query(anotherUserID, this.soltadexInfoType.QueryDeviceInfo, queryBuf);
            return responseBuf;
        }

        /// <summary>
        /// 广播消息到其他本会议的客户端
        /// </summary>
        public void BroadcastNotify(string anotherUserID, MultimediaDeviceType deviceType, int broadcastType, byte[] broadcastData, bool raiseEventOnSelf)
        {
            // Packs the device type, broadcast type and data into a NotifyContract. Peers receive
            // it in OnBroadcastReceived.
            NotifyContract response = new NotifyContract(deviceType, broadcastType, broadcastData);
            byte[] responseBuf = Serializer.GetInstance().Serialize<NotifyContract>(response);

            // anotherUserID is passed through to the group broadcast unchanged, tagged with the
            // BroadcastNotify code.
            this.groupManager.Broadcast(anotherUserID, this.soltadexInfoType.BroadcastNotify, responseBuf, ActionTypeOnChannelIsBusy.Continue);

            // Only when raiseEventOnSelf is true do local subscribers also see the broadcast, with
            // the local ID as source and the original unserialized data.
            if (raiseEventOnSelf && this.broadcastNotifyHandler != null)
            {
                this.broadcastNotifyHandler(this.currentUserID, deviceType, broadcastType, broadcastData);
            }
        }

        /// <summary>
        /// 组装视频帧，发送视频帧数据，以当前时间作为标签
        /// </summary>
        public void HandleVideoFrame(MultimediaDeviceType deviceType, string anotherUserID, short index, byte quality, byte[] videoData)
        {
            // Stamps the frame with local DateTime.Now and delegates to SendVideoFrame.
            this.SendVideoFrame(deviceType, anotherUserID, index, quality, videoData, DateTime.Now);
        }

        /// <summary>
        /// 组装视频帧，发送视频帧数据，不返回发送成功或失败
        /// </summary>
        public void SendVideoFrame(MultimediaDeviceType deviceType, string anotherUserID, short index, byte quality, byte[] videoData, DateTime tag)
        {
            // For the local user, the frame goes to video subscribers without serialization, and
            // the method returns even when nobody is subscribed.
            if (anotherUserID == this.currentUserID)//本地
            {
                // The handler is copied to a local before the null check, so a concurrent removal
                // cannot make the call hit null.
                CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime> handler = this.videoFrameArrivedHandler;
                if (handler != null)
                {
                    handler(this.currentUserID, deviceType, index, quality, videoData, tag);
                }
                return;
            }

            // The tag is not part of the contract. Remote receivers stamp their own arrival time
            // in HandleInformation.
            VideoFrameContract response = new VideoFrameContract(deviceType, index, quality, videoData);
            byte[] responseBuf = Serializer.GetInstance().Serialize<VideoFrameContract>(response);

            // With a P2P channel, the contract goes directly to the peer under VideoFrameData.
            if (this.localCallResponser.GetP2PManager().IsP2PChannelExist(anotherUserID))
            {
                this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.VideoFrameData, responseBuf, true, ActionTypeOnChannelIsBusy.Continue);
                return;
            }

            // Without P2P, Camera frames use VideoFrameData2 and every other device type uses
            // VideoFrameData3. Example: a Desktop frame for peer B goes out as VideoFrameData3
            // wrapping the frame bytes and B.
            int id = deviceType == MultimediaDeviceType.Camera ? this.soltadexInfoType.VideoFrameData2 : this.soltadexInfoType.VideoFrameData3;
            SOLTADEX.Communication.Plus.Application.BlobAndTagContract response1 = new SOLTADEX.Communication.Plus.Application.BlobAndTagContract(responseBuf, anotherUserID);
            byte[] responseBuf1 = Serializer.GetInstance().Serialize<SOLTADEX.Communication.Plus.Application.BlobAndTagContract>(response1);
            // The null destination routes the wrapped frame to the server, which holds the target
            // ID inside the BlobAndTagContract.
            this.localCallResponser.GetSender().Send((string)null, id, responseBuf1, true, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 发送语音帧数据
        /// </summary>
        public void SendAudioFrame(string anotherUserID, byte[] audioFrameData)
        {
            // The local shortcut requires an audio subscriber. With none, a self-addressed frame
            // continues to the network path below.
            if (anotherUserID == this.currentUserID && this.audioFrameArrivedHandler != null)//本地
            {
                this.audioFrameArrivedHandler(this.currentUserID, audioFrameData);
                return;
            }

            if (this.localCallResponser.GetP2PManager().IsP2PChannelExist(anotherUserID))
            {
                // Over P2P the raw audio bytes are sent without a wrapper. HandleInformation hands
                // them to subscribers as they are.
                this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.AudioFrameData, audioFrameData, true, ActionTypeOnChannelIsBusy.Continue);
                return;
            }
            // Without P2P, the bytes are wrapped with the target ID and sent to the server under
            // AudioFrameData2.
            SOLTADEX.Communication.Plus.Application.BlobAndTagContract response = new SOLTADEX.Communication.Plus.Application.BlobAndTagContract(audioFrameData, anotherUserID);
            byte[] responseBuf = Serializer.GetInstance().Serialize<SOLTADEX.Communication.Plus.Application.BlobAndTagContract>(response);
            this.localCallResponser.GetSender().Send((string)null, this.soltadexInfoType.AudioFrameData2, responseBuf, true, ActionTypeOnChannelIsBusy.Continue);           
        }

        /// <summary>
        /// 组装视频帧，发送视频帧数据, 采用服务器广播方式
        /// </summary>
        public void BroadcastVideoFrame(MultimediaDeviceType deviceType, string anotherUserID, short index, byte quality, byte[] videoData)
        {
            // No local or P2P branch here: the target ID rides inside the contract and the frame
            // always goes to the server.
            BroadcastVideoFrameContract response0 = new BroadcastVideoFrameContract(anotherUserID, index, quality, videoData);
            byte[] responseBuf0 = Serializer.GetInstance().Serialize<BroadcastVideoFrameContract>(response0);

            // Camera selects VideoFrameData2Broadcast, and any other device type selects
            // VideoFrameData3Broadcast.
            int id = (deviceType == MultimediaDeviceType.Camera) ? this.soltadexInfoType.VideoFrameData2Broadcast : this.soltadexInfoType.VideoFrameData3Broadcast;
            this.localCallResponser.GetSender().Send((string)null, id, responseBuf0, true, ActionTypeOnChannelIsBusy.Continue);               
        }

        /// <summary>
        /// 组装语音帧，发送语音帧数据, 服务器广播方式
        /// </summary>
        public void BroadcastAudioFrame(string anotherUserID, byte[] audioFrameData)
        {
            // Wraps the audio with the target ID and always sends it to the server under
            // AudioFrameData2Broadcast.
            SOLTADEX.Communication.Plus.Application.BlobAndTagContract response = new SOLTADEX.Communication.Plus.Application.BlobAndTagContract(audioFrameData, anotherUserID);
            byte[] responseBuf = Serializer.GetInstance().Serialize<SOLTADEX.Communication.Plus.Application.BlobAndTagContract>(response);

            this.localCallResponser.GetSender().Send((string)null, this.soltadexInfoType.AudioFrameData2Broadcast, responseBuf, true, ActionTypeOnChannelIsBusy.Continue);            
        }
        #endregion

        #region Notify 处理
        /// <summary>
        /// 对方断开的通知
        /// </summary>
        public void RaiseDisconnectNotified(string anotherUserID, MultimediaDeviceType deviceType)
        {
            // A self-directed notice raises DisconnectNotified locally through localTrigger, using
            // the same embedded name as the DisconnectNotify branch of HandleInformation.
            if (anotherUserID == this.currentUserID)//本地
            {
                this.localTrigger.Action<string, MultimediaDeviceType>(ResourceCipher.ReadEmbeddedString(7696), this.deviceDisconnectNotifiedHandler, anotherUserID, deviceType);
                return;
            }

            byte[] responseBuf = Serializer.GetInstance().Serialize<DeviceTypeContract>(new DeviceTypeContract(deviceType));
            // Remote targets get a DeviceTypeContract under DisconnectNotify, which their
            // HandleInformation turns into the same event.
            this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.DisconnectNotify, responseBuf, true, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion

        #region 发送语音插话消息
        public void HandleAudioMessage(string anotherUserID, AudioMessage audioMessage)
        {
            // As with audio frames, local delivery needs a subscriber; otherwise the message is
            // serialized and sent even to oneself.
            if (anotherUserID == this.currentUserID && this.audioMessageArrivedHandler != null)//本地
            {
                this.audioMessageArrivedHandler(audioMessage);
                return;
            }

            byte[] requestBuf = Serializer.GetInstance().Serialize<AudioMessage>(audioMessage);
            // The AudioMessage is serialized whole and sent to the peer under the AudioMessage
            // code.
            this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.AudioMessage, requestBuf, true, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion

        #region 文字聊天群

        /// <summary>
        /// 加入群
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="chatType"></param>
        /// <returns></returns>
        public List<string> RequestJoinChatGroup(string groupID, ChatType chatType)
        {
            // Group ID and chat type form the request sent to the server.
            ChatGroupContract contract = new ChatGroupContract(groupID, chatType);
            byte[] load = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);

            // Blocks until the server replies. The reply is the group's member list, deserialized
            // from offset 0.
            byte[] buf = this.localCallResponser.GetSender().Query((string)null, this.soltadexInfoType.RequestJoinChatGroup, load);
            List<string> membersInGroup = Serializer.GetInstance().Deserialize<List<string>>(buf, 0);

            return membersInGroup;
        }

        /// <summary>
        /// 退出群
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="chatType"></param>
        public void ExitChatGroup(string groupID, ChatType chatType)
        {
            ChatGroupContract contract = new ChatGroupContract(groupID, chatType);
            byte[] load = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);
            // A one-way notice to the server; no member list is returned.
            this.localCallResponser.GetSender().Send(this.soltadexInfoType.ExitChatGroup, load);
        }

        public List<string> GetChatGroupMembers(string groupID, ChatType chatType)
        {
            ChatGroupContract contract = new ChatGroupContract(groupID, chatType);
            byte[] load = Serializer.GetInstance().Serialize<ChatGroupContract>(contract);
            // Same request shape as RequestJoinChatGroup but with the GetChatGroupMembers code.
            // The server replies with the current member list.
            byte[] buf = this.localCallResponser.GetSender().Query((string)null, this.soltadexInfoType.GetChatGroupMembers, load);

            List<string> membersInGroup = Serializer.GetInstance().Deserialize<List<string>>(buf, 0);

            return membersInGroup;
        }
        #endregion

        #region 发送自定义消息
        /// <summary>
        /// 发送消息到指定的对方；若对方是自己，则直接交给本地处理
        /// </summary>
        /// <param name="anotherUserID">指定的对方UserID</param>
        /// <param name="msgType">消息类型</param>
        /// <param name="msg">消息</param>
        /// <param name="tag">标签，一般用来鉴别返回的消息</param>
        /// <returns></returns>
        public void SendCustomMessage(string anotherUserID, int msgType, byte[] msg, string tag)
        {
            if (anotherUserID == this.currentUserID)
            {
                // The local path passes anotherUserID, which equals the local ID here, as the
                // sender.
                this.localManager.HandleCustomMessage(anotherUserID, msgType, msg, tag);
                return;
            }

            // Message type, payload and tag are packed together. The receiver's CumtomMessage
            // branch unpacks all three.
            CumtomMessageContract request = new CumtomMessageContract()
            {
                MsgType = msgType,
                Msg = msg,
                Tag = tag
            };

            byte[] requestBuf = Serializer.GetInstance().Serialize<CumtomMessageContract>(request);

            // Fire-and-forget send to the named peer.
            this.localCallResponser.GetSender().Send(anotherUserID, this.soltadexInfoType.CumtomMessage, requestBuf, true, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion

        #region 内部使用的功能
        public void OnCommandIgnored(string anotherUserID,string misc,int eventType,byte[] eventData)
        {
        }

        public void OnDataIgnored(string anotherUserID, int eventType, byte[] eventData)
        {
        }

        /// <summary>
        /// Tests the incoming code against each known type in turn and returns after the first
        /// match. A code matching none of them is ignored.
        /// </summary>
        public void HandleInformation(string anotherUserID, int eventType, byte[] data)
        {
            //处理VideoFrame
            if (this.soltadexInfoType.VideoFrameData == eventType)
            {
                // Frames with no subscriber are not deserialized.
                if (this.videoFrameArrivedHandler != null)
                {
                    VideoFrameContract contract = Serializer.GetInstance().Deserialize<VideoFrameContract>(data, 0);
                    // The timestamp is the arrival time here, not the sender's capture time.
                    this.videoFrameArrivedHandler(anotherUserID, contract.MultimediaDeviceType, contract.FrameIndex, contract.VideoQuality, contract.FrameData, DateTime.Now);
                }
                return;
            }

            //处理AudioFrame
            if (this.soltadexInfoType.AudioFrameData == eventType)
            {
                if (this.audioFrameArrivedHandler != null)
                {
                    // Audio arrives as raw bytes, matching the unwrapped P2P send in
                    // SendAudioFrame.
                    this.audioFrameArrivedHandler(anotherUserID, data);
                }
                return;
            }

            //处理Disconnect
            if (this.soltadexInfoType.Disconnect == eventType)
            {
                DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(data, 0);
                // The sender's ID and the device type go to localManager, the same call a
                // self-directed RequestDisconnect ends in.
                this.localManager.OnDisconnect(anotherUserID, contract.MultimediaDeviceType);
                return;
            }

            //处理设备命令
            if (this.soltadexInfoType.Command2Device == eventType)
            {
                CommandOrQueryContract contract = Serializer.GetInstance().Deserialize<CommandOrQueryContract>(data, 0);
                // Applies the peer's command to the local device through localManager.
                this.localManager.HandleDeviceCommand(anotherUserID, contract.MultimediaDeviceType, contract.CommandType, contract.Command);
                return;
            }

            //处理DisconnectNotifed
            if (this.soltadexInfoType.DisconnectNotify == eventType)
            {
                DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(data, 0);
                // Raises DisconnectNotified with the sending peer as the user ID.
                this.localTrigger.Action<string, MultimediaDeviceType>(ResourceCipher.ReadEmbeddedString(7696), this.deviceDisconnectNotifiedHandler, anotherUserID, contract.MultimediaDeviceType);
                return;
            }

            //处理VoiceMsg
            if (this.soltadexInfoType.AudioMessage == eventType)
            {
                if (this.audioMessageArrivedHandler != null)
                {
                    // Deserialized only when someone listens.
                    AudioMessage jumpMessage = Serializer.GetInstance().Deserialize<AudioMessage>(data, 0);
                    this.audioMessageArrivedHandler(jumpMessage);
                }
                return;
            }

            //处理聊天群新成员消息
            if (this.soltadexInfoType.JoinChatGroupNotify == eventType)
            {
                ChatGroupNotifyContract contract = Serializer.GetInstance().Deserialize<ChatGroupNotifyContract>(data, 0);
                // The joining user comes from the contract, not from anotherUserID. The sender of
                // the notice and the member who joined can differ.
                this.localManager.OnChatGroupMemberJoined(contract.UserID, contract.GroupID, contract.ChatType);                
                return;
            }

            //处理聊天群成员退出消息
            if (this.soltadexInfoType.ExitChatGroupNotify == eventType)
            {
                ChatGroupNotifyContract contract = Serializer.GetInstance().Deserialize<ChatGroupNotifyContract>(data, 0);
                // As with joins, the exiting member's ID is read from the contract.
                this.localManager.OnChatGroupMemberExited(contract.UserID, contract.GroupID, contract.ChatType);
                return;
            }

            //处理自定义消息
            if (this.soltadexInfoType.CumtomMessage == eventType)
            {
                CumtomMessageContract contract = Serializer.GetInstance().Deserialize<CumtomMessageContract>(data, 0);
                // The peer's ID is passed as sender, alongside the unpacked type, payload and tag.
                this.localManager.HandleCustomMessage(anotherUserID, contract.MsgType, contract.Msg, contract.Tag);
                return;
            }

            //处理强制关键帧的通知
            if (this.soltadexInfoType.ForceIFrameNotify == eventType)
            {
                // Reads the first four bytes in the machine's byte order. A payload shorter than
                // four bytes makes BitConverter throw ArgumentException, and the cast to the enum
                // is not range-checked.
                int deviceType = BitConverter.ToInt32(data, 0);
                this.localManager.ForceIFrame((MultimediaDeviceType)deviceType);
            }
        }

        /// <summary>
        /// 处理查询
        /// </summary>
        public byte[] HandleQuery(string anotherUserID, int queryType, byte[] data)
        {
            // Stays null when the query type matches no branch.
            byte[] results = null;
            if (this.soltadexInfoType.Connect == queryType)//查询当前设备能否连接
            {                
                DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(data, 0);
                // localManager decides whether the requester may connect to this device, and its
                // verdict is serialized back to the caller.
                ConnectResponseContract response = this.localManager.HandleConnectRequest(anotherUserID, contract.MultimediaDeviceType);
                results = Serializer.GetInstance().Serialize<ConnectResponseContract>(response);              
            }
            else if (this.soltadexInfoType.QueryDeviceInfo == queryType)
            {
                CommandOrQueryContract contract = Serializer.GetInstance().Deserialize<CommandOrQueryContract>(data, 0);
                // The CommandType slot carries the query type set by QueryDevice on the caller's
                // side.
                results = this.localManager.HandleDeviceQuery(anotherUserID, contract.MultimediaDeviceType, contract.CommandType, contract.Command);
            }
            else if (this.soltadexInfoType.QueryInitializeFinished == queryType)
            {
                bool result = true;
                // Always answers true; BitConverter.GetBytes(bool) yields a single byte.
                results = BitConverter.GetBytes(result);
            }
            return results;
        }

        public byte[] GetNullPayload(int queryType, byte[] data)
        {
            // Ignores both arguments and returns null for every call.
            return null;
        }
        #endregion
    }
}
