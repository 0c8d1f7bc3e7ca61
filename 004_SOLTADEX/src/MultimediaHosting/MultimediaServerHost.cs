/*
 * Exposes a multimedia server by forwarding each public member to a small set of collaborators
 * held in private fields: a core server, a chat group handler, a paint work manager and a
 * courseware path provider. Outgoing messages are serialized with the shared Serializer instance
 * and handed to the object returned by coreServer.JrGGqgkFEsJ(). Online-user queries go through
 * coreServer.PqdGq5VEmWZ(). Private On… methods relay callbacks to the public events and skip the
 * call when no handler is attached. Stream relaying starts only after a non-null capture device
 * gateway is supplied.
 */
using System.Collections.Generic;

using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Contracts;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using ESBasic;
using SOLTADEX;
using SOLTADEX.Server;
using SOLTADEX.Server.ExDeviceInput;
using SOLTADEX.Paint;
using Chat.Gateway;
using CoursewareSync;
using CoursewareTransferHandling;
using DeviceStreaming;
using PropertySerialization;
using xEtCQkERK59ACfQFXrf;
using jwquhdNga4nhY1lcJiG;
using KFW5LsESMVW70DwSYJG;
using JJpBNMUabshSZ8OfgT2;
using fXw1Z1K7Bb7IERwxswF;

namespace MultimediaHosting
{
    /// <summary>
    /// Every public member reads one of the private fields, so those fields must be set before any
    /// member is used.
    /// </summary>
    internal class MultimediaServerHost : IMultimediaServer
    {
        private ServerContext serverContext;
        private ChatGroupHandler chatGroupHandler;
        private PaintWorkManager paintWorkManager;
        private CoursewarePathProvider coursewarePathProvider;
        private ISink coreServer;
        private SOLTADEXInfoTypes infoTypes;
        private WBBroadcastTypes broadcastTypes;// 白板广播消息类型

        internal ISink GetCoreServer()
        {
            return coreServer;
        }

        internal SOLTADEXInfoTypes GetInfoTypes()
        {
            return infoTypes;
        }

        internal WBBroadcastTypes GetBroadcastTypes()
        {
            return broadcastTypes;
        }

        //
        // 摘要:
        //     服务器的高级选项。
        public ServerAdvancedOptions Advanced => ServerAdvancedOptions.Singleton;

        // 摘要:
        //     课件物理路径。
        public string CoursewaresRootPath
        {
            // The courseware root is stored only in the path provider, so reads and writes here go
            // straight through with no local copy.
            get { return coursewarePathProvider.TargetDirectory; }

            set { coursewarePathProvider.TargetDirectory = value; }
        }

        // 摘要:
        //     访客过滤器
        public IGuestFilter GuestFilter
        {
            // The filter is kept by the chat group handler, so a filter set here applies to
            // whatever group logic that handler runs.
            get { return chatGroupHandler.GetGuestFilter(); }

            set { chatGroupHandler.SetGuestFilter(value); }
        }

        // 摘要:
        //     该值始终为true。
        public bool AgileChannelBusyGuesserEnabled
        {
            get
            {
                return true;
            }
            // Any assigned value is discarded, so the getter returns true whatever a caller sets.
            set
            {
            }
        }

        // 摘要:
        //     WebRtc消息回调。参数:人员ID,消息类型,消息内容。
        public event CbGeneric<string, int, byte[]> WebrtcMessageReceived;

        // 摘要:
        //     自定义消息回调。参数:人员ID,自定义类型,消息内容,标签
        public event CbGeneric<string, int, byte[], string> CustomizedMessageReceived;

        // 摘要:
        //     语音消息发送失败回调。参数:接受者ID,失败的地址列表类型,语音消息内容
        public event CbGeneric<string, string, AudioMessage> AudioMessagePostFailed;

        // 摘要:
        //     音频或视频设备的帧被丢弃的回调。
        public event CbGeneric<MultimediaDeviceType, string, string> FrameDiscarded;

        // 摘要:
        //     群组发生新加入成员的事件回调。参数：群聊类型，群聊标签，新加入的用户ID。
        public event CbGeneric<ChatType, string, string> SomeoneJoinChatGroup;

        // 摘要:
        //     群组发生离开成员的事件回调。参数：群聊类型，群聊标签，离开的用户ID。
        public event CbGeneric<ChatType, string, string> SomeoneQuitChatGroup;

        /// <summary>
        /// The null-conditional call lets a message arrive with no subscriber without throwing; the
        /// other On… relays below follow the same pattern.
        /// </summary>
        private void OnWebrtcMessageReceived(string userId, int msgType, byte[] msg)
        {
            WebrtcMessageReceived?.Invoke(userId, msgType, msg);
        }

        private void OnCustomizedMessageReceived(string userId, int msgType, byte[] msg, string tag)
        {
            CustomizedMessageReceived?.Invoke(userId, msgType, msg, tag);
        }

        private void OnSomeoneQuitChatGroup(ChatType chatType, string groupTag, string someone)
        {
            SomeoneQuitChatGroup?.Invoke(chatType, groupTag, someone);
        }

        private void OnSomeoneJoinChatGroup(ChatType chatType, string groupTag, string someone)
        {
            SomeoneJoinChatGroup?.Invoke(chatType, groupTag, someone);
        }

        private void OnFrameDiscarded(MultimediaDeviceType deviceType, string tag, string id)
        {
            FrameDiscarded?.Invoke(deviceType, tag, id);
        }

        /// <summary>
        /// Only failures whose info type equals infoTypes.AudioMessage raise
        /// AudioMessagePostFailed; failures of any other type are dropped here.
        /// </summary>
        private void OnMessagePostFailed(BlobFragmentResult result)
        {
            if (result.WydS75VnIt() == infoTypes.AudioMessage)
            {
                if (AudioMessagePostFailed != null)
                {
                    // Deserialization happens only when a handler is attached, so a failure with
                    // no listener costs no decoding; the payload is read from offset 0.
                    AudioMessage audioMessage = Serializer.GetInstance().Deserialize<AudioMessage>(result.Rb4SkguNI7(), 0);
                    AudioMessagePostFailed(result.DestID, result.Ig5Svhw3pO(), audioMessage);
                }
            }
        }

        // 摘要:
        //     发送语音消息。一次性最大发送内容限制是10*1024字节。
        public void SendAudioMessage(string id, AudioMessage message)
        {
            byte[] array = Serializer.GetInstance().Serialize<AudioMessage>(message);
            // The audio message uses infoTypes.AudioMessage, and 10240 is passed along with the
            // serialized bytes; custom and WebRTC sends below use plain Send with no such
            // argument.
            coreServer.JrGGqgkFEsJ().G5uG76MRj6m(id, this.infoTypes.AudioMessage, array, 10240);
        }

        // 摘要:
        //     发送自定义消息
        public void SendCustomizedMessage(string id, int msgType, byte[] msg, string tag)
        {
            // The type, payload and tag are wrapped into one contract so the receiver gets all
            // three in a single serialized message under infoTypes.CumtomMessage.
            CumtomMessageContract obj = new CumtomMessageContract
            {
                MsgType = msgType,
                Msg = msg,
                Tag = tag
            };

            byte[] array = Serializer.GetInstance().Serialize<CumtomMessageContract>(obj);
            coreServer.JrGGqgkFEsJ().Send(id, infoTypes.CumtomMessage, array);
        }

        //
        // 摘要:
        //     向特定的WebRtc客户端发送消息
        public void SendToWebrtcClient(string id, int msgType, byte[] msg)
        {
            // The caller's msgType is used directly as the wire type and msg is sent unserialized,
            // unlike the two send methods above.
            this.coreServer.JrGGqgkFEsJ().Send(id, msgType, msg);
        }

        //
        // 摘要:
        //     刷新课件列表
        public void RefreshCoursewares(string coursewareType)
        {
            // The courseware type string is passed unchanged to NotifyNamed on the paint work
            // manager.
            this.paintWorkManager.NotifyNamed(coursewareType);
        }

        /// <summary>
        /// Only the user ID reaches subscribers; the connection context is not passed on.
        /// </summary>
        private void OnUserDisconnected(UserData userData, ConnectionContext connectionContext)
        {
            UserDisconnected?.Invoke(userData.UserID);
        }

        private void OnUserConnected(UserData userData)
        {
            UserConnected?.Invoke(userData.UserID);
        }

        // 摘要:
        //     服务器的端口号
        public int Port => this.coreServer.Port;

        // 摘要:
        //     实时在线的用户数
        public int UserCount => this.coreServer.PqdGq5VEmWZ().UserCount;

        // 摘要:
        //     检查某个用户是否在线。
        //
        // 参数:
        //   id:
        //     检查的用户ID
        //
        // 返回结果:
        //     是否在线
        public bool IsUserOnLine(string id)
        {
            // A user counts as online exactly when the user manager from PqdGq5VEmWZ() reports
            // them, the same source used by UserCount and GetOnlineUserList.
            return this.coreServer.PqdGq5VEmWZ().IsUserOnLine(id);
        }

        // 摘要:
        //     获取服务器实时用户列表
        //
        // 返回结果:
        //     在线用户列表
        public List<string> GetOnlineUserList()
        {
            return this.coreServer.PqdGq5VEmWZ().GetOnlineUserList();
        }

        // 摘要:
        //     获取聊天组用户列表。
        public List<string> GetMultiChatMembers(ChatType type, string tag)
        {
            return chatGroupHandler.GetGroupMembers(type, tag);
        }

        // 摘要:
        //     用户下线是的回调
        public event CbGeneric<string> UserDisconnected;

        // 摘要:
        //     用户上线时的回调
        public event CbGeneric<string> UserConnected;

        // 摘要:
        //     关闭服务器。
        public void Close()
        {
            // The core server is closed first, then the chat group handler is disposed.
            this.coreServer.Close();
            this.chatGroupHandler.Dispose();
        }

        // 摘要:
        //     设置音频和视频的采集设备。
        public void SetCaptureDeviceGateway(ICaptureDeviceGateway deviceGateway)
        {
            // A null gateway returns early, leaving any relay service created by an earlier call
            // in place.
            if ((deviceGateway == null))
            {
                return;
            }
            // Each non-null call builds a new relay from the shared info types, the user manager,
            // the media context from BRrGqlXlvoK() cast to MediaContext, and the chat group
            // handler, then replaces the stored one.
            this.streamRelayService = new StreamRelayService(this.infoTypes, this.coreServer.PqdGq5VEmWZ(), deviceGateway, (MediaContext)this.coreServer.BRrGqlXlvoK(), this.chatGroupHandler);
            // The same relay instance is passed as both arguments to P2HGo8aIs77.
            this.coreServer.P2HGo8aIs77(this.streamRelayService, this.streamRelayService);
        }

        /// <summary>
        /// Holds the relay built by the most recent non-null SetCaptureDeviceGateway call, and
        /// stays null until such a call.
        /// </summary>
        private StreamRelayService streamRelayService;
    }
}
