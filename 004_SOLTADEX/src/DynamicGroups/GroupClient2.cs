/*
 * Maintains a local cache of group information for the current user and turns group operations
 * into messages sent to the server, keeping the cache in step both with its own requests and with
 * server notifications. The Set methods must supply the message types, connection, sender and
 * serializer before StartSession records the user ID that every outgoing message carries. Outgoing
 * calls either send without waiting or make a request/response round trip through the channel
 * manager. Incoming notifications reach the internal handlers, which update the cache first and
 * then raise the matching private event registered through the Add/Remove handler methods.
 */
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using Naming;
using System;
using System.Linq;
using System.Collections.Generic;

namespace DynamicGroups
{
    // DynamicGroups service client
    internal class GroupClient2 : ClientBase
    {
        /// <summary>
        /// Cache of group information keyed by group ID, read and written by the public operations,
        /// the notification handlers and GetFromServer, and emptied when the connection is
        /// interrupted or ClearGroups is called.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.SafeDictionary<String, GroupInformation> groupDict; //groupID=>GroupInformation
        /// <summary>
        /// Per-group flag used only by EnsureGroupTracked (stores false) and MarkGroupLeft (stores
        /// true), so that each of them fires its event only when the stored flag does not already
        /// match.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, bool> recruitingGroup;
        private DynamicGroupMessageTypeRoom serviceRoom;
        private ClientSocket client;
        private ChannelManager channelManager;
        private MessageCodec serializer;
        /// <summary>
        /// Set only by StartSession; nothing in this class checks it before sending, it is only
        /// reported by IsSessionStarted.
        /// </summary>
        private bool sessionStarted;
        /// <summary>
        /// Sender ID placed on every request built by this client; it stays unset until
        /// StartSession runs, so requests made before then carry no sender ID.
        /// </summary>
        private string selfID;

        #region 编程接口

        /// <summary>
        /// Holds the message type codes used to tag each request (JoinGroup, QuitGroup, Broadcast
        /// and so on); it must be set before any request is built.
        /// </summary>
        public void SetMessageTypeRoom(DynamicGroupMessageTypeRoom serviceRoom)
        {
            this.serviceRoom = serviceRoom;
        }

        public void SetConnection(ClientSocket client)
        {
            this.client = client;
        }

        public void SetMessageSender(ChannelManager channelManager)
        {
            this.channelManager = channelManager;
        }

        public void SetContractSerializer(MessageCodec serializer)
        {
            this.serializer = serializer;
        }

        //广播
        public event ESBasic.CbGeneric<string, string, int, byte[], string> BroadcastReceived;
        #endregion

        #region 事件
        /// <summary>
        /// These events are private, so outside code can subscribe only through the paired
        /// Add/Remove methods below, and only the internal notification handlers raise them.
        /// </summary>
        private event ESBasic.CbGeneric<string> GroupCreated;
        private event ESBasic.CbGeneric<string> GroupLeft;
        private event ESBasic.CbGeneric<string, string> MemberAdded;
        private event ESBasic.CbGeneric<string, string> MemberRemoved;
        private event ESBasic.CbGeneric<string, List<string>, string> MembersAdded;
        private event ESBasic.CbGeneric<string, List<string>, string> MembersRemoved;
        private event ESBasic.CbGeneric<GroupInformation, string> GroupInfoAdded;
        private event ESBasic.CbGeneric<string, string> GroupRemoved;
        private event ESBasic.CbGeneric<GroupInformation, string> GroupAdded;
        private event ESBasic.CbGeneric<string, string, string> GroupMessage;

        public void AddGroupCreatedHandler(ESBasic.CbGeneric<string> handler)
        {
            this.GroupCreated += handler;
        }

        public void RemoveGroupCreatedHandler(ESBasic.CbGeneric<string> handler)
        {
            this.GroupCreated -= handler;
        }

        public void AddGroupLeftHandler(ESBasic.CbGeneric<string> handler)
        {
            this.GroupLeft += handler;
        }

        public void RemoveGroupLeftHandler(ESBasic.CbGeneric<string> handler)
        {
            this.GroupLeft -= handler;
        }

        public void AddMemberAddedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.MemberAdded += handler;
        }

        public void RemoveMemberAddedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.MemberAdded -= handler;
        }

        public void AddMemberRemovedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.MemberRemoved += handler;
        }

        public void RemoveMemberRemovedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.MemberRemoved -= handler;
        }

        public void AddMembersAddedHandler(ESBasic.CbGeneric<string, List<string>, string> handler)
        {
            this.MembersAdded += handler;
        }

        public void RemoveMembersAddedHandler(ESBasic.CbGeneric<string, List<string>, string> handler)
        {
            this.MembersAdded -= handler;
        }

        public void AddMembersRemovedHandler(ESBasic.CbGeneric<string, List<string>, string> handler)
        {
            this.MembersRemoved += handler;
        }

        public void RemoveMembersRemovedHandler(ESBasic.CbGeneric<string, List<string>, string> handler)
        {
            this.MembersRemoved -= handler;
        }

        public void AddGroupInfoAddedHandler(ESBasic.CbGeneric<GroupInformation, string> handler)
        {
            this.GroupInfoAdded += handler;
        }

        public void RemoveGroupInfoAddedHandler(ESBasic.CbGeneric<GroupInformation, string> handler)
        {
            this.GroupInfoAdded -= handler;
        }

        public void AddGroupRemovedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.GroupRemoved += handler;
        }

        public void RemoveGroupRemovedHandler(ESBasic.CbGeneric<string, string> handler)
        {
            this.GroupRemoved -= handler;
        }

        public void AddGroupAddedHandler(ESBasic.CbGeneric<GroupInformation, string> handler)
        {
            this.GroupAdded += handler;
        }

        public void RemoveGroupAddedHandler(ESBasic.CbGeneric<GroupInformation, string> handler)
        {
            this.GroupAdded -= handler;
        }

        public void AddGroupMessageHandler(ESBasic.CbGeneric<string, string, string> handler)
        {
            this.GroupMessage += handler;
        }

        public void RemoveGroupMessageHandler(ESBasic.CbGeneric<string, string, string> handler)
        {
            this.GroupMessage -= handler;
        }
        #endregion

        #region 通知处理
        /// <summary>
        /// Forwards a received broadcast unchanged to BroadcastReceived subscribers; unlike the
        /// other handlers it does not touch the cache.
        /// </summary>
        internal void RaiseBroadcastReceived(string broadcasterID, string groupID, int intent, byte[] data, string tag)
        {
            if (this.BroadcastReceived != null)
            {
                this.BroadcastReceived(broadcasterID, groupID, intent, data, tag);
            }
        }

        /// <summary>
        /// Stores the new tag on the cached group if one exists, then raises GroupMessage; the
        /// event fires even when the group is not cached, so subscribers must not assume a cached
        /// entry.
        /// </summary>
        internal void HandleGroupMessage(string groupID, string tag, string operatorID)
        {
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                groupInformation.Tag = tag;
            }
            if (this.GroupMessage != null)
            {
                this.GroupMessage(groupID, tag, operatorID);
            }
        }

        /// <summary>
        /// Identical to CacheGroupInfo in its cache update and differs only in raising GroupAdded
        /// instead of GroupInfoAdded.
        /// </summary>
        internal void AddGroupInfo(GroupInformation groupInformation, string operatorID)
        {
            this.groupDict.Add(groupInformation.ID, groupInformation);
            if (this.GroupAdded != null)
            {
                this.GroupAdded(groupInformation, operatorID);
            }
        }

        /// <summary>
        /// Updates the cached member list when the group is cached, and raises MemberAdded in every
        /// case.
        /// </summary>
        internal void AddMemberToGroup(string groupID, string memberID)
        {
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                groupInformation.Members.Add(memberID);
            }
            if (this.MemberAdded != null)
            {
                this.MemberAdded(groupID, memberID);
            }
        }

        internal void RemoveMemberFromGroup(string groupID, string memberID)
        {
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                groupInformation.Members.Remove(memberID);
            }
            if (this.MemberRemoved != null)
            {
                this.MemberRemoved(groupID, memberID);
            }
        }

        /// <summary>
        /// Appends the whole list to the cached members without checking for duplicates, then
        /// raises MembersAdded with the same list and operator.
        /// </summary>
        internal void AddMembersToGroup(string groupID, List<string> members, string operatorID)
        {
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                groupInformation.Members.AddRange(members);
            }
            if (this.MembersAdded != null)
            {
                this.MembersAdded(groupID, members, operatorID);
            }
        }

        /// <summary>
        /// Removes each listed member from the cached group one by one; the MembersRemoved event is
        /// raised with the list as received, whether or not the group was cached.
        /// </summary>
        internal void RemoveMembersFromGroup(string groupID, List<string> members, string operatorID)
        {
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                foreach (string member in members)
                {
                    groupInformation.Members.Remove(member);
                }
            }
            if (this.MembersRemoved != null)
            {
                this.MembersRemoved(groupID, members, operatorID);
            }
        }

        /// <summary>
        /// Caches the group under its own ID and raises GroupInfoAdded; a null groupInformation
        /// would fail when its ID is read.
        /// </summary>
        internal void CacheGroupInfo(GroupInformation groupInformation, string operatorID)
        {
            this.groupDict.Add(groupInformation.ID, groupInformation);
            if (this.GroupInfoAdded != null)
            {
                this.GroupInfoAdded(groupInformation, operatorID);
            }
        }

        /// <summary>
        /// Drops the group from the cache before notifying, so GroupRemoved handlers already see it
        /// gone.
        /// </summary>
        internal void RemoveGroup(string groupID, string operatorID)
        {
            this.groupDict.Remove(groupID);
            if (this.GroupRemoved != null)
            {
                this.GroupRemoved(groupID, operatorID);
            }
        }

        /// <summary>
        /// Raises GroupCreated unless the group's flag is already false. Example: two calls for "g"
        /// raise the event once; a MarkGroupLeft("g") in between sets the flag to true, so the next
        /// call here raises it again.
        /// </summary>
        internal void EnsureGroupTracked(string groupID)
        {
            // Both checks are needed: a missing entry and an entry flagged true each fall through
            // to the event.
            if (this.recruitingGroup.Contains(groupID) && !this.recruitingGroup.Get(groupID))
            {
                return;
            }
            // The flag is written before the event is raised, so a handler that calls back in with
            // the same ID returns early.
            this.recruitingGroup.Add(groupID, false);
            if (this.GroupCreated != null)
            {
                this.GroupCreated(groupID);
            }
        }

        /// <summary>
        /// Mirror of EnsureGroupTracked: it stores true and raises GroupLeft unless the flag is
        /// already true, so repeated calls for the same group raise the event only once until
        /// EnsureGroupTracked sets it back.
        /// </summary>
        internal void MarkGroupLeft(string groupID)
        {
            if (this.recruitingGroup.Contains(groupID) && this.recruitingGroup.Get(groupID))
            {
                return;
            }
            this.recruitingGroup.Add(groupID, true);
            if (this.GroupLeft != null)
            {
                this.GroupLeft(groupID);
            }
        }
        #endregion

        #region 本地组管理

        /// <summary>
        /// Reports whether StartSession has run; it never returns to false within this class.
        /// </summary>
        public bool IsSessionStarted()
        {
            return this.sessionStarted;
        }

        /// <summary>
        /// Must run after SetConnection, because it subscribes to the connection's interruption
        /// event.
        /// </summary>
        public void StartSession(string selfID)
        {
            this.selfID = selfID;
            // On interruption the group cache is emptied, so later GetGroupInfo calls with
            // considerCachedList true go back to the server.
            this.client.ConnectionInterrupted += this.ClearAll;
            this.sessionStarted = true;
        }

        /// <summary>
        /// Same effect as ClearGroups; it exists as a handler with the shape the connection event
        /// needs.
        /// </summary>
        private void ClearAll()
        {
            this.groupDict.Clear();
        }

        /// <summary>
        /// 加入群
        /// </summary>
        public void JoinGroup(string groupID)
        {
            // The transfer ID is built from the group ID by PathUtil.PrependSeparator, in the same
            // way as in every group-specific request here.
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            Message request = this.serializer.CreateMessage<GroupContract>(this.selfID, serviceRoom.JoinGroup, new GroupContract(groupID), transIDForLightClient);
            // The join notification is sent without waiting for a reply, so the server fetch below
            // may run before the join has been processed.
            this.channelManager.Send(request, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知

            // Only groups not yet cached are fetched; the fetch is a blocking round trip, and its
            // result is stored under the requested ID even if it is null.
            if (!this.groupDict.Contains(groupID))
            {
                GroupInformation groupInformation = this.GetFromServer(groupID);
                this.groupDict.Add(groupID, groupInformation);
            }
        }

        /// <summary>
        /// 退出群
        /// </summary>
        public void QuitGroup(string groupID)
        {
            // The cache entry is removed before the quit notification goes out, so local reads
            // stop seeing the group at once regardless of the server's reply.
            this.groupDict.Remove(groupID);
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            Message request = this.serializer.CreateMessage<GroupContract>(this.selfID, serviceRoom.QuitGroup, new GroupContract(groupID), transIDForLightClient);
            this.channelManager.Send(request, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知
        }

        /// <summary>
        /// 拉入群
        /// </summary>
        public void PullIntoGroup(string groupID, List<string> newMembers)
        {
            // Sends the recruit request and then adds the new members to the cached copy straight
            // away, without waiting for the server to confirm.
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            RecruitOrFireContract recruitOrFireContract = new RecruitOrFireContract(groupID, newMembers, this.selfID);

            Message reqeust = this.serializer.CreateMessage<RecruitOrFireContract>(this.selfID, serviceRoom.PullIntoGroup, recruitOrFireContract, transIDForLightClient);
            this.channelManager.Send(reqeust, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知

            //更改内存数据
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            // If the group is not cached, only the request is sent and nothing local changes.
            if (groupInformation != null)
            {
                groupInformation.Members.AddRange(newMembers);
            }
        }
        /// <summary>
        /// 驱出群
        /// </summary>
        public void RemoveFromGroup(string groupID, List<string> newMembers)
        {
            // Removes the listed members locally right after sending, in the same way as
            // PullIntoGroup adds them.
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            RecruitOrFireContract recruitOrFireContract = new RecruitOrFireContract(groupID, newMembers, this.selfID);

            Message reqeust = this.serializer.CreateMessage<RecruitOrFireContract>(this.selfID, serviceRoom.RemoveFromGroup, recruitOrFireContract, transIDForLightClient);
            this.channelManager.Send(reqeust, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知

            //更改内存数据
            GroupInformation groupInformation = this.groupDict.Get(groupID);
            if (groupInformation != null)
            {
                foreach (string member in newMembers)
                {
                    groupInformation.Members.Remove(member);
                }
            }
        }

        /// <summary>
        /// 邀请入群
        /// </summary>
        public void InviteJoinGroup(string groupID, List<string> inviteGroupmates)
        {
            // Only sends the invitation; unlike PullIntoGroup it leaves the cached member list
            // unchanged.
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            RecruitOrFireContract recruitOrFireContract = new RecruitOrFireContract(groupID, inviteGroupmates, this.selfID);

            Message reqeust = this.serializer.CreateMessage<RecruitOrFireContract>(this.selfID, serviceRoom.InviteJoinGroup, recruitOrFireContract, transIDForLightClient);
            this.channelManager.Send(reqeust, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知
        }

        /// <summary>
        /// 获取群信息，优先从本地取。
        /// </summary>
        public GroupInformation GetGroupInfo(string groupID, bool considerCachedList)
        {
            //检查本地缓存
                if (considerCachedList && this.groupDict.Contains(groupID))
                    return this.groupDict.Get(groupID);

            //如果本地没有，或者不考虑使用缓存
            return this.GetFromServer(groupID);
        }

        /// <summary>
        /// Blocking request/response fetch used by JoinGroup and by GetGroupInfo on a cache miss or
        /// a forced refresh.
        /// </summary>
        private GroupInformation GetFromServer(string groupID)
        {
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            GroupContract groupContract = new GroupContract(groupID);

            Message request = this.serializer.CreateMessage<GroupContract>(this.selfID, serviceRoom.GetGroupInfomation, groupContract, transIDForLightClient);
            // The reply is matched using the same message type as the request.
            Message response = this.channelManager.GetResponse(request, serviceRoom.GetGroupInfomation);
            GroupInformation groupInformation = this.serializer.Deserialize<GroupInformation>(response);
            // Every server fetch refreshes the cache, including calls from GetGroupInfo with
            // considerCachedList false, so a forced fetch also replaces the cached copy.
            // The server answers an unknown group with no information, which is not cached.
            if (groupInformation != null)
            {
                this.groupDict.Add(groupInformation.ID, groupInformation);
            }
            return groupInformation; 

        }

        /// <summary>
        /// 获取自己加的群
        /// </summary>
        public List<string> GetMyGroups()
        {
            // Built with no body and no transfer ID, so the server can only identify the caller by
            // selfID.
            Message request = this.serializer.CreateMessage<ContactMessage>(this.selfID, serviceRoom.GetMyGroups, null);
            Message response = this.channelManager.GetResponse(request, serviceRoom.GetMyGroups);
            return this.serializer.Deserialize<List<string>>(response);
        }

        /// <summary>
        /// 获取当前群内的在线人员
        /// </summary>
        public List<string> GetOnlineGroupmates()
        {
            // Takes no group ID; which groups the result covers is decided by the server from the
            // sender ID alone.
            Message request = this.serializer.CreateMessage<ContactMessage>(this.selfID, serviceRoom.GetOnlineGroupmates, null);
            Message response = this.channelManager.GetResponse(request, serviceRoom.GetOnlineGroupmates);
            return this.serializer.Deserialize<List<string>>(response);
        }

        /// <summary>
        /// 设置群标记
        /// </summary>
        public void SetGroupTag(string groupID, string tag)
        {
            // The cached tag is not updated here; it changes only when a group message
            // notification reaches HandleGroupMessage.
            string transIDForLightClient = PathUtil.PrependSeparator(groupID);
            SetGroupTagContract setGroupTagContract = new SetGroupTagContract(groupID,tag);
            Message request = this.serializer.CreateMessage<SetGroupTagContract>(this.selfID, serviceRoom.SetGroupTag, setGroupTagContract, transIDForLightClient);
            this.channelManager.Send(request, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知
        }

        /// <summary>
        /// Public counterpart of ClearAll; it empties the group cache but leaves the tracking flags
        /// in recruitingGroup unchanged.
        /// </summary>
        public void ClearGroups()
        {
            this.groupDict.Clear();
        }
    
        #endregion

        /// <summary>
        /// 广播
        /// </summary>
        /// <param name="groupID">目的组ID</param>
        /// <param name="intent">目的意图</param>
        /// <param name="data">广播数据</param>
        /// <param name="tag">数据标记</param>
        public void Broadcast(string groupID, int intent, byte[] data, string tag)
        {
            // The contract carries the group ID, intent, data and tag exactly as given, and
            // nothing is cached or raised locally.
            BroadcastContract2 broadcastContract2 = new BroadcastContract2(groupID, intent, data, tag);

            string transIDForLightClient = PathUtil.PrependSeparator(groupID);

            //发请求
            Message request = this.serializer.CreateMessage<BroadcastContract2>(this.selfID, serviceRoom.Broadcast, broadcastContract2, transIDForLightClient);
            // Uses SendBroadcast rather than Send, unlike the other requests; the remaining
            // arguments are the same as those the notifications use.
            this.channelManager.SendBroadcast(request, true, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);//发送通知
        }
    }
}
