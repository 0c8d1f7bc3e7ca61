using Abstractions;
using App.Relations;
using BroadcastGroups;
using Chat.Membership;
using ESBasic;
using ESBasic.Loggers;
using InformationHandling;
using Media.Devices;
using PropertySerialization;
using SOLTADEX;
using SOLTADEX.Communication;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Contracts;
using SOLTADEX.Server;
using Policies;
using RemoteSessions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Soltadex.Server.Chat
{
    internal class ChatSessionHandler : IRequestHandler, IConnectionHost, MediaSender, IDisposable
    {
        private ChatHost _server;
        private SOLTADEXConfiguration _soltadexConfiguration;
        private SOLTADEXInfoTypes _infoTypes;
        private RelationIndex _clientSessionManager;
        private ChatMembershipManager _chatGroupManager;
        private IBroadcastHub _broadcasterManager;
        private DeviceDetectionEngine _frameController;
        private IGuestFilter iGuestFilter;
        public IGuestFilter GuestFilter
        {
            get { return this.iGuestFilter; }
            set { this.iGuestFilter = value; }
        }


        /// <summary>
        /// 收到类型编号不小于1000的消息（媒体转发的类型除外）时发生该事件--参数为发送者编号、消息类型、消息体
        /// </summary>
        public event CbGeneric<string, int, byte[]> InformationReceived;
        /// <summary>
        /// 收到自定义消息时发生该事件--参数为发送者编号、消息类型、消息体以及Tag
        /// </summary>
        public event CbGeneric<string, int, byte[], string> CustomMessageReceived;

        #region 帧发送失败
        /// <summary>
        /// 音视频帧未能发送给接收者时发生该事件
        /// 参数：设备类型，发送者编号，接收者编号
        /// </summary>
        public event CbGeneric<MultimediaDeviceType, string, string> FrameDiscarded;
        #endregion

        #region 聊天事件

        /// <summary>
        /// 加入聊天群（参数分别是：类型，加入者ID，群主ID）
        /// </summary>
        public event CbGeneric<ChatType, string, string> ChatGroupJoined;

        /// <summary>
        /// 退出聊天群（参数分别是：类型，退出者ID，群主ID）
        /// </summary>
        public event CbGeneric<ChatType, string, string> ChatGroupExited;
        #endregion

        public void Initialize(ChatHost server, SOLTADEXInfoTypes infoTypes, SOLTADEXConfiguration soltadexConfiguration, RelationIndex sessionManager, IBroadcastHub broadcasterManager, ESBasic.Loggers.IAgileLogger logger)
        {
            this._server = server;
            this._soltadexConfiguration = soltadexConfiguration;
            this._infoTypes = infoTypes;
            this._clientSessionManager = sessionManager;
            this._broadcasterManager = broadcasterManager;
            this._chatGroupManager = new ChatMembershipManager();

            this._chatGroupManager.AttachServer(this._server);
            this._chatGroupManager.AddLeftHandler(this.ExitChatUpdateInternal);
            this._chatGroupManager.AddJoinedHandler(this.ChatUpdate);

            if (SOLTADEX.Server.ServerAdvancedOptions.Singleton.DiscardFrameRecoverEnabled)
            {
                this._frameController = new DeviceDetectionEngine(this._server, this._infoTypes, logger);  //启动视频控制器
            }
        }

        public List<string> GetChatGroupMembers(ChatType chatType, string groupID)
        {
            return this._chatGroupManager.GetGroupMembers(chatType, groupID);
        }

        private void ChatUpdate(string ownerID, string byWhom, List<string> memberIDs, ChatType chatType)
        {
            this.ChatUpdateInternal(ownerID, byWhom, memberIDs, chatType);

        }

        /// <summary>
        /// 有成员加入聊天群--通知群内其他成员
        /// </summary>
        /// <param name="memberIDs"></param>
        private void ChatUpdateInternal(string ownerID, string byWhom, List<string> memberIDs, ChatType chatType)
        {
            if (ChatGroupJoined != null)
            {
                ChatGroupJoined(chatType, byWhom, ownerID);
            }

            ChatGroupNotifyContract contract = new ChatGroupNotifyContract(byWhom, ownerID, chatType);
            byte[] infoBytes = Serializer.GetInstance().Serialize<ChatGroupNotifyContract>(contract);
            foreach (string memberID in memberIDs)
            {
                if (memberID != byWhom)
                {
                    this._server.GetProtocolHandler().Send(memberID, _infoTypes.JoinChatGroupNotify, infoBytes, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// 有成员退出聊天群--通知群内其他成员
        /// </summary>
        /// <param name="memberIDs"></param>
        private void ExitChatUpdateInternal(string ownerID, string byWhom, List<string> memberIDs, ChatType chatType)
        {
            if (ChatGroupExited != null)
            {
                ChatGroupExited(chatType, byWhom, ownerID);
            }

            ChatGroupNotifyContract contract = new ChatGroupNotifyContract(byWhom, ownerID, chatType);
            byte[] infoBytes = Serializer.GetInstance().Serialize<ChatGroupNotifyContract>(contract);
            foreach (string memberID in memberIDs)
            {
                if (memberID != byWhom)
                {
                    this._server.GetProtocolHandler().Send(memberID, _infoTypes.ExitChatGroupNotify, infoBytes, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        public void HandleInformation(string id, int infoType, byte[]? body)
        {
            if (infoType == _infoTypes.CumtomMessage)
            {
                CumtomMessageContract ctm = Serializer.GetInstance().Deserialize<CumtomMessageContract>(body, 0);
                if (CustomMessageReceived != null)
                {
                    CustomMessageReceived(id, ctm.MsgType, ctm.Msg, ctm.Tag);
                }
                return;
            }

            if (infoType == _infoTypes.ExitChatGroup)
            {

                var contract = Serializer.GetInstance().Deserialize<SOLTADEX.Contracts.ChatGroupContract>(body, 0);
                this._chatGroupManager.LeaveGroup(id, contract.GroupID, contract.ChatType);
                return;
            }

            if (infoType == _infoTypes.SessionBuilt)
            {

                SessionBuiltContract sbc = Serializer.GetInstance().Deserialize<SessionBuiltContract>(body, 0);
                this._clientSessionManager.AddRelation(id, sbc.DestUserID);

                bool destIsOnline = this._server.GetConnectionInfo().IsUserOnLine(sbc.DestUserID);
                if (destIsOnline)
                {
                    this._clientSessionManager.AddRelation(sbc.DestUserID, id);
                    return;
                }
                IRemoteSession connection = this._server as IRemoteSession;
                if (connection == null)
                {
                    return;
                }
                string remote = connection.GetSessionToken(sbc.DestUserID);
                if (remote != null)
                {

                    SessionBuiltContract2 sbc2 = new SessionBuiltContract2(sbc.DestUserID, id);
                    connection.SendSessionData(remote, 0, Serializer.GetInstance().Serialize<SessionBuiltContract2>(sbc2));
                }
                return;
            }

            if (infoType == _infoTypes.AudioFrameData2)
            {
                BlobAndTagContract ctm = Serializer.GetInstance().Deserialize<BlobAndTagContract>(body, 0);
                string destUserID = ctm.Tag;
                if (this.iGuestFilter != null && !this.iGuestFilter.Filter(MultimediaDeviceType.Microphone, id, destUserID))
                {
                    return;
                }
                this.SendAudioFrame(id, destUserID, ctm.Message);
                return;
            }

            if (infoType == _infoTypes.VideoFrameData2)
            {
                BlobAndTagContract ctm = Serializer.GetInstance().Deserialize<BlobAndTagContract>(body, 0);
                string destUserID = ctm.Tag;
                if (this.iGuestFilter != null && !this.iGuestFilter.Filter(MultimediaDeviceType.Camera, id, destUserID))
                {
                    return;
                }
                this.SendVideoFrame(MultimediaDeviceType.Camera, id, destUserID, null, ctm.Message);
                return;
            }

            if (infoType == _infoTypes.VideoFrameData3)
            {
                BlobAndTagContract ctm = Serializer.GetInstance().Deserialize<BlobAndTagContract>(body, 0);
                string destUserID = ctm.Tag;
                if (this.iGuestFilter != null && !this.iGuestFilter.Filter(MultimediaDeviceType.Desktop, id, destUserID))
                {
                    return;
                }
                this.SendVideoFrame(MultimediaDeviceType.Desktop, id, destUserID, null, ctm.Message);
                return;
            }

            if (infoType == _infoTypes.VideoFrameData2Broadcast)
            {
                BroadcastVideoFrameContract bvfc = Serializer.GetInstance().Deserialize<BroadcastVideoFrameContract>(body, 0);
                VideoFrameContract vfc = new VideoFrameContract(MultimediaDeviceType.Camera, bvfc.FrameIndex, bvfc.VideoQuality, bvfc.FrameData);
                byte[] dataBytes = Serializer.GetInstance().Serialize<VideoFrameContract>(vfc);
                List<string> idList = this._broadcasterManager.GetGroupMembers(bvfc.GroupID);

                if (this.iGuestFilter != null)
                {
                    idList = this.iGuestFilter.Filter4Broadcast(MultimediaDeviceType.Camera, id, idList);
                }

                foreach (string destUserID in idList)
                {
                    if (destUserID == id)
                    {
                       continue;
                    }
                    this.SendVideoFrame(MultimediaDeviceType.Camera, id, destUserID, vfc.FrameIndex == 0, dataBytes);
                }
                return; 
            }



            if (infoType == _infoTypes.VideoFrameData3Broadcast)
            {
                BroadcastVideoFrameContract bvfc = Serializer.GetInstance().Deserialize<BroadcastVideoFrameContract>(body, 0);
                VideoFrameContract vfc = new VideoFrameContract(MultimediaDeviceType.Desktop, bvfc.FrameIndex, bvfc.VideoQuality, bvfc.FrameData);
                byte[] dataBytes = Serializer.GetInstance().Serialize<VideoFrameContract>(vfc);
                List<string> idList = this._broadcasterManager.GetGroupMembers(bvfc.GroupID);

                if (this.iGuestFilter != null)
                {
                    idList = this.iGuestFilter.Filter4Broadcast(MultimediaDeviceType.Desktop, id, idList);
                }

                foreach (string destUserID in idList)
                {
                    if (destUserID == id)
                    {
                        continue;
                    }
                    this.SendVideoFrame(MultimediaDeviceType.Desktop, id, destUserID, vfc.FrameIndex == 0, dataBytes);
                }
                return;
            }



            //音频广播
            if (infoType == _infoTypes.AudioFrameData2Broadcast)
            {
                BlobAndTagContract ctm = Serializer.GetInstance().Deserialize<BlobAndTagContract>(body, 0);
                string chatGroupID = ctm.Tag;
                List<string> idList = this._broadcasterManager.GetGroupMembers(chatGroupID);
                if (this.iGuestFilter != null)
                {
                    idList = this.iGuestFilter.Filter4Broadcast(MultimediaDeviceType.Microphone, id, idList);
                }

                foreach (string destUserID in idList)
                {
                    if (destUserID == id)
                    {
                        continue;
                    }
                    this.SendAudioFrame(id, destUserID, ctm.Message);
                }
                return;
            }

            // The frame relays above take their types (1002 to 1007) first; the other types from
            // 1000 up are the application's.
            if (infoType >= 1000)
            {
                if (InformationReceived != null)
                {
                    InformationReceived(id, infoType, body);
                }
                return;
            }
        }

        public void SendVideoFrame(MultimediaDeviceType mdt, string fromUserID, string toUserID, bool? first, byte[] frameDataBytes)
        {
            string tag = mdt == MultimediaDeviceType.Camera ? Localization.ResourceCipher.ReadEmbeddedString(20316) : Localization.ResourceCipher.ReadEmbeddedString(20280);
            int unCompletedCount4Discard = mdt == MultimediaDeviceType.Camera ? ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardVideoFrame : ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardDesktopFrame;
            if (!first.HasValue)
            {
                VideoFrameContract frame = Serializer.GetInstance().Deserialize<VideoFrameContract>(frameDataBytes, 0);
                first = frame.FrameIndex == 0;
            }
            
            bool hasSent = this._server.GetProtocolHandler().SendInformation(toUserID, _infoTypes.VideoFrameData, frameDataBytes, tag, fromUserID, unCompletedCount4Discard, !first.Value);

            if (!hasSent)
            {
               this._frameController?.RegisterDevice(mdt, fromUserID, toUserID);
               if (this.FrameDiscarded != null)
               {
                   this.FrameDiscarded(mdt, fromUserID, toUserID);
               }
            }

        }

        public void SendAudioFrame(string fromUserID, string toUserID, byte[] micInfoBytes)
        {
           bool hasSent=this._server.GetProtocolHandler().SendInformation(toUserID, _infoTypes.AudioFrameData, micInfoBytes, Localization.ResourceCipher.ReadEmbeddedString(20348), fromUserID, SOLTADEX.Server.ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardAudioFrame, false);
           if(!hasSent)
           {
            if (this.FrameDiscarded != null)
            {
                        this.FrameDiscarded(MultimediaDeviceType.Microphone, fromUserID, toUserID);
            }
           }

        }

        public byte[] HandleQuery(string id, int infoType, byte[]? body)
        {
            byte[] responseData = null;
            if (infoType == _infoTypes.GetConfiguration)
            {
                SOLTADEXConfigurationContract configurationContract = new SOLTADEXConfigurationContract(_soltadexConfiguration);
                configurationContract.Code = ESBasic.Security.SecurityHelper.MD5String(id);

                responseData = Serializer.GetInstance().Serialize<SOLTADEXConfigurationContract>(configurationContract);
                return responseData;
            }

            if (infoType == _infoTypes.GetAuthorization)
            {

                AuthorizationContract auth = new AuthorizationContract(DeviceAccessGate.BuildAllPermissions());
                responseData = Serializer.GetInstance().Serialize<AuthorizationContract>(auth);

                return responseData;
            }

            if (infoType == _infoTypes.RequestJoinChatGroup)
            {
                var contract = Serializer.GetInstance().Deserialize<SOLTADEX.Contracts.ChatGroupContract>(body, 0);
                List<string> members = this._chatGroupManager.JoinGroup(id, contract.GroupID, contract.ChatType);

                responseData = Serializer.GetInstance().Serialize<List<string>>(members);

                return responseData;
            }

            if (infoType == _infoTypes.GetChatGroupMembers)
            {
                var contract = Serializer.GetInstance().Deserialize<SOLTADEX.Contracts.ChatGroupContract>(body, 0);
                List<string> members = this._chatGroupManager.GetGroupMembers(contract.ChatType, contract.GroupID);

                responseData = Serializer.GetInstance().Serialize<List<string>>(members);

                return responseData;
            }

            return responseData;
        }

        /// <summary>
        /// 是否能处理某个请求
        /// </summary>
        /// <param name="infoType"></param>
        /// <returns></returns>
        public bool CanHandle(int infoType)
        {
            return _infoTypes.Contains(infoType) && infoType != _infoTypes.GetWhiteboardWork;
        }

        public void Dispose()
        {
            this._frameController?.Dispose();
        }
    }
}
