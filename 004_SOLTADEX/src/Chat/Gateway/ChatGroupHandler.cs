/*
 * Routes the information and queries that connected users send to a meeting server: chat-group
 * membership, custom messages, session setup and relaying audio and video frames. Initialize must
 * run before anything else, because it stores the sink, the info-type table, the configuration,
 * the relation index and the channel registry, and it subscribes to the membership tracker so that
 * joins and exits are pushed to the other group members. HandleInformation dispatches one-way
 * information by its type code, while HandleQuery answers request/response types with serialized
 * bytes, or null when it does not recognise the type. Frames go out through SendVideoFrame and
 * SendAudioFrame, which raise FrameDropped when transmission fails. An optional guest filter can
 * block point-to-point frames or trim broadcast recipient lists.
 */
using ChatMembership;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Security;
using Indexing;
using MediaMonitoring;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Contracts;
using SOLTADEX.Server;
using Policies;
using Resources;
using PropertySerialization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Chat.Gateway
{
    /// <summary>
    /// Serves several server-side roles through one instance; CanHandle decides which type codes it
    /// accepts.
    /// </summary>
    internal class ChatGroupHandler : IMeetingServer, IConnectionHost, MediaSender, IDisposable
    {
        private ISink sink;
        private SOLTADEXConfiguration configuration;
        private SOLTADEXInfoTypes infoTypes;
        private RelationIndex relationIndex;
        private ChatMembershipTracker membershipTracker;
        private ChannelRegistry channelRegistry;
        /// <summary>
        /// Created only in Initialize when DiscardFrameRecoverEnabled is set; otherwise it stays
        /// null and the null-conditional calls in SendVideoFrame and Dispose skip it.
        /// </summary>
        private MediaDeviceMonitor deviceMonitor;
        /// <summary>
        /// When null, no filtering happens: point-to-point frames are forwarded and broadcast lists
        /// are used unchanged.
        /// </summary>
        private IGuestFilter guestFilter;

        /// <summary>
        /// Each of these events is raised only when at least one handler is attached, and the
        /// Add/Remove methods below are the only way to attach one.
        /// </summary>
        private event CbGeneric<string, int, byte[]> InformationReceived;
        private event CbGeneric<string, int, byte[], string> MessageReceived;
        /// <summary>
        /// Raised with device type, source and destination after a failed transmit;
        /// AddFrameReceivedHandler and RemoveFrameReceivedHandler attach to this event.
        /// </summary>
        private event CbGeneric<MultimediaDeviceType, string, string> FrameDropped;
        private event CbGeneric<ChatType, string, string> GroupJoined;
        private event CbGeneric<ChatType, string, string> GroupExited;

        public IGuestFilter GetGuestFilter()
        {
            return this.guestFilter;
        }

        public void SetGuestFilter(IGuestFilter filter)
        {
            this.guestFilter = filter;
        }

        public void AddInformationReceivedHandler(CbGeneric<string, int, byte[]> handler)
        {
            this.InformationReceived += handler;
        }

        public void RemoveInformationReceivedHandler(CbGeneric<string, int, byte[]> handler)
        {
            this.InformationReceived -= handler;
        }

        public void AddMessageReceivedHandler(CbGeneric<string, int, byte[], string> handler)
        {
            this.MessageReceived += handler;
        }

        public void RemoveMessageReceivedHandler(CbGeneric<string, int, byte[], string> handler)
        {
            this.MessageReceived -= handler;
        }

        public void AddFrameReceivedHandler(CbGeneric<MultimediaDeviceType, string, string> handler)
        {
            this.FrameDropped += handler;
        }

        public void RemoveFrameReceivedHandler(CbGeneric<MultimediaDeviceType, string, string> handler)
        {
            this.FrameDropped -= handler;
        }

        public void AddGroupJoinedHandler(CbGeneric<ChatType, string, string> handler)
        {
            this.GroupJoined += handler;
        }

        public void RemoveGroupJoinedHandler(CbGeneric<ChatType, string, string> handler)
        {
            this.GroupJoined -= handler;
        }

        public void AddGroupExitedHandler(CbGeneric<ChatType, string, string> handler)
        {
            this.GroupExited += handler;
        }

        public void RemoveGroupExitedHandler(CbGeneric<ChatType, string, string> handler)
        {
            this.GroupExited -= handler;
        }

        /// <summary>
        /// Must be called before any Handle or Send method, since those dereference sink, infoTypes
        /// and the indexes stored here. Calling it twice subscribes OnMemberAdded and
        /// OnMemberRemoved twice, so each join or exit would be notified twice.
        /// </summary>
        public void Initialize(ISink sink, SOLTADEXInfoTypes infoTypes, SOLTADEXConfiguration configuration, RelationIndex relationIndex, ChannelRegistry channelRegistry, IAgileLogger logger)
        {
            this.sink = sink;
            this.infoTypes = infoTypes;
            this.configuration = configuration;
            this.relationIndex = relationIndex;
            this.channelRegistry = channelRegistry;
            // The tracker is bound to the sink before the handlers are attached, so the membership
            // events can fire only once the tracker has its client.
            this.membershipTracker.BindClient(this.sink);
            this.membershipTracker.MemberRemoved += new CbGeneric<string, string, List<string>, ChatType>(this.OnMemberRemoved);
            this.membershipTracker.MemberAdded += new CbGeneric<string, string, List<string>, ChatType>(this.OnMemberAdded);
            // The option is read once, here; changing it later has no effect on an instance that
            // is already initialized.
            if (ServerAdvancedOptions.Singleton.DiscardFrameRecoverEnabled)
            {
                this.deviceMonitor = new MediaDeviceMonitor(this.sink, this.infoTypes, logger);
            }
        }

        public List<string> GetGroupMembers(ChatType chatType, string groupId)
        {
            return this.membershipTracker.GetMembers(chatType, groupId);
        }

        /// <summary>
        /// Join handling lives entirely in SendJoinNotifications.
        /// </summary>
        private void OnMemberAdded(string userId, string groupId, List<string> memberIds, ChatType chatType)
        {
            this.SendJoinNotifications(userId, groupId, memberIds, chatType);
        }

        /// <summary>
        /// Raises the local GroupJoined event first, then serializes one ChatGroupNotifyContract
        /// and reuses those bytes for every recipient. For example, with members [a, b, c] and
        /// userId b, only a and c get JoinChatGroupNotify; the joining user is skipped.
        /// </summary>
        private void SendJoinNotifications(string userId, string groupId, List<string> memberIds, ChatType chatType)
        {
            if (this.GroupJoined != null)
            {
                this.GroupJoined(chatType, groupId, userId);
            }
            ChatGroupNotifyContract chatGroupNotifyContract = new ChatGroupNotifyContract(groupId, userId, chatType);
            byte[] bytes = Serializer.GetInstance().Serialize<ChatGroupNotifyContract>(chatGroupNotifyContract);
            foreach (string memberId in memberIds)
            {
                if (memberId != userId)
                {
                    this.sink.GetSocketWrapper().Send(memberId, this.infoTypes.JoinChatGroupNotify, bytes, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Mirrors the join path: raises GroupExited, then sends ExitChatGroupNotify to every
        /// listed member except the user who left.
        /// </summary>
        private void OnMemberRemoved(string userId, string groupId, List<string> memberIds, ChatType chatType)
        {
            if (this.GroupExited != null)
            {
                this.GroupExited(chatType, groupId, userId);
            }
            ChatGroupNotifyContract chatGroupNotifyContract = new ChatGroupNotifyContract(groupId, userId, chatType);
            byte[] bytes = Serializer.GetInstance().Serialize<ChatGroupNotifyContract>(chatGroupNotifyContract);
            foreach (string memberId in memberIds)
            {
                if (memberId != userId)
                {
                    this.sink.GetSocketWrapper().Send(memberId, this.infoTypes.ExitChatGroupNotify, bytes, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Checks in a fixed order: any code of 1000 or more goes to InformationReceived with the
        /// raw bytes before any infoTypes comparison. The remaining codes are matched one branch at
        /// a time, and a code that matches none of them is ignored.
        /// </summary>
        public void HandleInformation(string sourceUserId, int informationType, byte[] content)
        {
            // For example, type 1005 is passed unchanged to InformationReceived subscribers and
            // none of the later branches run, even when nobody is subscribed.
            if (informationType >= 1000)
            {
                if (this.InformationReceived != null)
                {
                    this.InformationReceived(sourceUserId, informationType, content);
                }
                return;
            }

            // The custom message is unpacked, and its MsgType, Msg and Tag are handed to
            // MessageReceived subscribers.
            if (informationType == this.infoTypes.CumtomMessage)
            {
                CumtomMessageContract cumtomMessageContract = Serializer.GetInstance().Deserialize<CumtomMessageContract>(content, 0);
                if (this.MessageReceived != null)
                {
                    this.MessageReceived(sourceUserId, cumtomMessageContract.MsgType, cumtomMessageContract.Msg, cumtomMessageContract.Tag);
                }
                return;
            }

            // The relation from source to destination is recorded in every case. The reverse
            // relation is added only when the destination user is online here. Otherwise the
            // contract is forwarded as a SessionBuiltContract2 (destination, source) through the
            // destination's session, if one can be found.
            if (informationType == this.infoTypes.SessionBuilt)
            {
                SessionBuiltContract sessionBuiltContract = Serializer.GetInstance().Deserialize<SessionBuiltContract>(content, 0);
                this.relationIndex.AddRelation(sourceUserId, sessionBuiltContract.DestUserID);
                if (this.sink.GetUserManager().IsUserOnLine(sessionBuiltContract.DestUserID))
                {
                    this.relationIndex.AddRelation(sessionBuiltContract.DestUserID, sourceUserId);
                    return;
                }
                // The cast yields null when the sink does not implement SessionInfo, and the
                // branch then ends with only the one-way relation recorded.
                SessionInfo session = this.sink as SessionInfo;
                if (session == null)
                {
                    return;
                }
                string sessionId = session.GetSessionId(sessionBuiltContract.DestUserID);
                if (sessionId == null)
                {
                    return;
                }
                SessionBuiltContract2 sessionBuiltContract2 = new SessionBuiltContract2(sessionBuiltContract.DestUserID, sourceUserId);
                session.SendToSession(sessionId, 0, Serializer.GetInstance().Serialize<SessionBuiltContract2>(sessionBuiltContract2));
                return;
            }

            // Only the tracker is updated here; any exit notification to other members is sent by
            // OnMemberRemoved when the tracker raises MemberRemoved.
            if (informationType == this.infoTypes.ExitChatGroup)
            {
                ChatGroupContract chatGroupContract = Serializer.GetInstance().Deserialize<ChatGroupContract>(content, 0);
                this.membershipTracker.UnregisterMember(sourceUserId, chatGroupContract.GroupID, chatGroupContract.ChatType);
                return;
            }

            // For point-to-point frames, Tag carries the destination user id. The frame is
            // forwarded when there is no filter or when the filter returns true for the
            // microphone.
            if (informationType == this.infoTypes.AudioFrameData2)
            {
                BlobAndTagContract blobAndTagContract = Serializer.GetInstance().Deserialize<BlobAndTagContract>(content, 0);
                string destUserId = blobAndTagContract.Tag;
                if (this.guestFilter == null || this.guestFilter.Filter(MultimediaDeviceType.Microphone, sourceUserId, destUserId))
                {
                    this.SendAudioFrame(sourceUserId, destUserId, blobAndTagContract.Message);
                }
                return;
            }

            // Passes a null key-frame flag, so SendVideoFrame deserializes Message as a
            // VideoFrameContract to find out whether its FrameIndex is 0.
            if (informationType == this.infoTypes.VideoFrameData2)
            {
                BlobAndTagContract blobAndTagContract = Serializer.GetInstance().Deserialize<BlobAndTagContract>(content, 0);
                string destUserId = blobAndTagContract.Tag;
                if (this.guestFilter == null || this.guestFilter.Filter(MultimediaDeviceType.Camera, sourceUserId, destUserId))
                {
                    this.SendVideoFrame(MultimediaDeviceType.Camera, sourceUserId, destUserId, default(bool?), blobAndTagContract.Message);
                }
                return;
            }

            // Same as the camera case, but for desktop frames, which use the desktop discard
            // threshold in SendVideoFrame.
            if (informationType == this.infoTypes.VideoFrameData3)
            {
                BlobAndTagContract blobAndTagContract = Serializer.GetInstance().Deserialize<BlobAndTagContract>(content, 0);
                string destUserId = blobAndTagContract.Tag;
                if (this.guestFilter == null || this.guestFilter.Filter(MultimediaDeviceType.Desktop, sourceUserId, destUserId))
                {
                    this.SendVideoFrame(MultimediaDeviceType.Desktop, sourceUserId, destUserId, default(bool?), blobAndTagContract.Message);
                }
                return;
            }

            // Here Tag is a group id looked up in the channel registry, and the sender is skipped.
            // For example, group [a, b, c] sent by a relays to b and c.
            if (informationType == this.infoTypes.AudioFrameData2Broadcast)
            {
                BlobAndTagContract blobAndTagContract = Serializer.GetInstance().Deserialize<BlobAndTagContract>(content, 0);
                List<string> list = this.channelRegistry.GetGroupMembers(blobAndTagContract.Tag);
                if (this.guestFilter != null)
                {
                    list = this.guestFilter.Filter4Broadcast(MultimediaDeviceType.Microphone, sourceUserId, list);
                }
                foreach (string text in list)
                {
                    if (text == sourceUserId)
                    {
                        continue;
                    }
                    this.SendAudioFrame(sourceUserId, text, blobAndTagContract.Message);
                }
                return;
            }

            // The broadcast contract is rebuilt into a VideoFrameContract and serialized once, and
            // those bytes are shared by every recipient. The key-frame flag is computed here from
            // FrameIndex == 0, so SendVideoFrame does not deserialize the frame again for each
            // member.
            if (informationType == this.infoTypes.VideoFrameData2Broadcast)
            {
                BroadcastVideoFrameContract broadcastContract = Serializer.GetInstance().Deserialize<BroadcastVideoFrameContract>(content, 0);
                VideoFrameContract videoFrameContract = new VideoFrameContract(MultimediaDeviceType.Camera, broadcastContract.FrameIndex, broadcastContract.VideoQuality, broadcastContract.FrameData);
                byte[] frameBytes = Serializer.GetInstance().Serialize<VideoFrameContract>(videoFrameContract);
                List<string> list = this.channelRegistry.GetGroupMembers(broadcastContract.GroupID);
                if (this.guestFilter != null)
                {
                    list = this.guestFilter.Filter4Broadcast(MultimediaDeviceType.Camera, sourceUserId, list);
                }
                foreach (string text in list)
                {
                    if (text == sourceUserId)
                    {
                        continue;
                    }
                    this.SendVideoFrame(MultimediaDeviceType.Camera, sourceUserId, text, new bool?(videoFrameContract.FrameIndex == 0), frameBytes);
                }
                return;
            }

            // The desktop counterpart of the camera broadcast; as the last branch it needs no
            // return.
            if (informationType == this.infoTypes.VideoFrameData3Broadcast)
            {
                BroadcastVideoFrameContract broadcastContract = Serializer.GetInstance().Deserialize<BroadcastVideoFrameContract>(content, 0);
                VideoFrameContract videoFrameContract = new VideoFrameContract(MultimediaDeviceType.Desktop, broadcastContract.FrameIndex, broadcastContract.VideoQuality, broadcastContract.FrameData);
                byte[] frameBytes = Serializer.GetInstance().Serialize<VideoFrameContract>(videoFrameContract);
                List<string> list = this.channelRegistry.GetGroupMembers(broadcastContract.GroupID);
                if (this.guestFilter != null)
                {
                    list = this.guestFilter.Filter4Broadcast(MultimediaDeviceType.Desktop, sourceUserId, list);
                }
                foreach (string text in list)
                {
                    if (text == sourceUserId)
                    {
                        continue;
                    }
                    this.SendVideoFrame(MultimediaDeviceType.Desktop, sourceUserId, text, new bool?(videoFrameContract.FrameIndex == 0), frameBytes);
                }
            }
        }

        /// <summary>
        /// Chooses the resource string and the unfinished-frame threshold by device type. Camera
        /// gets its own values and every other device type gets the desktop ones. The last argument
        /// to TransmitFrameData is true for non-key frames and false for key frames.
        /// </summary>
        public void SendVideoFrame(MultimediaDeviceType deviceType, string sourceUserId, string destUserId, bool? isKeyFrame, byte[] frameBytes)
        {
            string text = (deviceType == MultimediaDeviceType.Camera) ? ResourceStringDecoder.DecodeResourceString(20316) : ResourceStringDecoder.DecodeResourceString(20280);
            int num = (deviceType == MultimediaDeviceType.Camera) ? ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardVideoFrame : ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardDesktopFrame;
            // A null flag comes from the point-to-point paths, where the frame must be
            // deserialized to learn its index; broadcast callers supply the flag.
            if (!isKeyFrame.HasValue)
            {
                VideoFrameContract videoFrameContract = Serializer.GetInstance().Deserialize<VideoFrameContract>(frameBytes, 0);
                isKeyFrame = new bool?(videoFrameContract.FrameIndex == 0);
            }
            // A false result means the frame was not sent to this destination.
            bool transmitted = this.sink.GetSocketWrapper().TransmitFrameData(destUserId, this.infoTypes.VideoFrameData, frameBytes, text, sourceUserId, num, !isKeyFrame.Value);
            if (!transmitted)
            {
                // The device monitor is told first, if one exists; the FrameDropped event follows.
                this.deviceMonitor?.SelectDevice(deviceType, sourceUserId, destUserId);
                if (this.FrameDropped != null)
                {
                    this.FrameDropped(deviceType, sourceUserId, destUserId);
                }
            }
        }

        /// <summary>
        /// Audio uses its own discard threshold and passes false as the final argument for every
        /// frame. A failed send only raises FrameDropped and does not involve the device monitor.
        /// </summary>
        public void SendAudioFrame(string sourceUserId, string destUserId, byte[] frameBytes)
        {
            bool transmitted = this.sink.GetSocketWrapper().TransmitFrameData(destUserId, this.infoTypes.AudioFrameData, frameBytes, ResourceStringDecoder.DecodeResourceString(20348), sourceUserId, ServerAdvancedOptions.Singleton.UnCompletedCount4DiscardAudioFrame, false);
            if (!transmitted && this.FrameDropped != null)
            {
                this.FrameDropped(MultimediaDeviceType.Microphone, sourceUserId, destUserId);
            }
        }

        /// <summary>
        /// Answers the request types with a serialized reply; unrecognised types return null.
        /// </summary>
        public byte[] HandleQuery(string sourceUserId, int informationType, byte[] content)
        {
            if (informationType == this.infoTypes.GetConfiguration)
            {
                SOLTADEXConfigurationContract omcsconfigurationContract = new SOLTADEXConfigurationContract(this.configuration);
                // Code is set to the MD5 string of the requesting user id, so each user receives a
                // different value.
                omcsconfigurationContract.Code = SecurityHelper.MD5String(sourceUserId);
                byte[] result = Serializer.GetInstance().Serialize<SOLTADEXConfigurationContract>(omcsconfigurationContract);
                return result;
            }
            if (informationType == this.infoTypes.GetAuthorization)
            {
                // The reply carries whatever BuildAllPermissions returns, and it is the same for
                // every caller.
                AuthorizationContract authorizationContract = new AuthorizationContract(DeviceAccessGate.BuildAllPermissions());
                byte[] result2 = Serializer.GetInstance().Serialize<AuthorizationContract>(authorizationContract);
                return result2;
            }
            if (informationType == this.infoTypes.RequestJoinChatGroup)
            {
                ChatGroupContract chatGroupContract = Serializer.GetInstance().Deserialize<ChatGroupContract>(content, 0);
                // The requester gets back the member list returned by RegisterMember; the other
                // members are notified through the MemberAdded subscription when the tracker
                // raises it.
                List<string> list = this.membershipTracker.RegisterMember(sourceUserId, chatGroupContract.GroupID, chatGroupContract.ChatType);
                byte[] result3 = Serializer.GetInstance().Serialize<List<string>>(list);
                return result3;
            }
            // A read-only lookup that does not change membership.
            if (informationType == this.infoTypes.GetChatGroupMembers)
            {
                ChatGroupContract chatGroupContract2 = Serializer.GetInstance().Deserialize<ChatGroupContract>(content, 0);
                List<string> list2 = this.membershipTracker.GetMembers(chatGroupContract2.ChatType, chatGroupContract2.GroupID);
                byte[] result4 = Serializer.GetInstance().Serialize<List<string>>(list2);
                return result4;
            }
            return null;
        }

        /// <summary>
        /// Accepts every code contained in infoTypes except GetWhiteboardWork.
        /// </summary>
        public bool CanHandle(int informationType)
        {
            return this.infoTypes.Contains(informationType) && informationType != this.infoTypes.GetWhiteboardWork;
        }

        /// <summary>
        /// Releases only the device monitor, when one exists; the subscriptions on the membership
        /// tracker stay attached.
        /// </summary>
        public void Dispose()
        {
            this.deviceMonitor?.Dispose();
        }
    }
}
