/*
 * Runs the server side of dynamic groups: members join, quit, are pulled in, removed or invited,
 * groups get tags and broadcasts, clients query groups, and groupmates learn when a user connects
 * or disconnects. The setters must supply the codec, channel, online registry, message-type table
 * and membership store before any message is handled. ProcessMessage checks the message type,
 * changes membership through the store, then sends one message object to each affected user,
 * overwriting its destination before each send. It then raises the matching private events, which
 * outside code hooks through the Add/Remove methods. The public Notify, Remove and Broadcast
 * methods reuse the same private paths with a null operator.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using ESBasic.Loggers;

using SOLTADEX.Communication;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using App.Caching;
using Broadcasting;
using Channels3;
using Messages;
using ServerClients;

namespace DynamicGroupService
{
    //动态群组消息处理器
    internal class DynamicGroupMessageHandler : IMessageHandler, IBroadcaster
    {
        /// <summary>
        /// Raised for each Broadcast request before it is forwarded, with sender, group,
        /// information type, content and tag in that order.
        /// </summary>
        public event CbGeneric<string, string, int, byte[], string> BroadcastReceived;

        /// <summary>
        /// Each private event is hooked only through its Add/Remove pair below. Each is raised only
        /// after the members have been sent their notifications, and only if a handler is attached.
        /// </summary>
        private event CbGeneric<string> GroupCreated;
        private event CbGeneric<string> GroupEmptied;
        private event CbGeneric<string, string> MemberJoined;
        private event CbGeneric<string, string> MemberLeft;
        private event CbGeneric<string, List<string>, string> MembersAdded;
        private event CbGeneric<string, List<string>, string> MembersRemoved;
        private event CbGeneric<string, string, string> TagChanged;

        /// <summary>
        /// Membership store behind every group query and change in this class. Group membership
        /// lives only here.
        /// </summary>
        PageCache groupPersistence;

        /// <summary>
        /// Table of message-type codes. CanProcess and ProcessMessage match incoming types against
        /// it, and every outgoing notification takes its type from it.
        /// </summary>
        DynamicGroupMessageTypeRoom roomConfig;
        public void SetMessageTypes(DynamicGroupMessageTypeRoom value)
        {
            this.roomConfig = value;
        }

        /// <summary>
        /// Codec that parses request bodies and builds both notifications and response messages.
        /// </summary>
        MessageCodec sender;
        public void SetMessageCodec(MessageCodec value)
        {
            this.sender = value;
        }

        SOLTADEX.Communication.Basic.Server.UserManagement.IUserManager userStatusNotifier;
        public void SetUserStatusNotifier(SOLTADEX.Communication.Basic.Server.UserManagement.IUserManager value)
        {
            this.userStatusNotifier = value;
        }

        /// <summary>
        /// Online registry. It supplies the connect and disconnect events and filters user lists
        /// down to those online.
        /// </summary>
        private IOnlineUserRegistry commuServer;
        public void SetConnectionHub(IOnlineUserRegistry value)
        {
            this.commuServer = value;
        }

        /// <summary>
        /// Channel through which every outgoing notification and broadcast is sent.
        /// </summary>
        IChannel starter;
        public IChannel GetChannelSender()
        {
            return this.starter;
        }

        public void SetChannelSender(IChannel value)
        {
            this.starter = value;
        }

        /// <summary>
        /// Optional second source of a user's groups. GetMyGroups adds its results only when it has
        /// been set.
        /// </summary>
        UserManagement2.IUserManager memberRegistry;
        public void SetMemberRegistry(UserManagement2.IUserManager value)
        {
            this.memberRegistry = value;
        }

        IAgileLogger logger;
        public void SetLogger(IAgileLogger log)
        {
            // A null logger is replaced with an EmptyAgileLogger, so the field holds a logger
            // object after this call, even when null is passed.
            this.logger = log == null ? new EmptyAgileLogger() : log;
        }

        public void AddGroupCreatedHandler(CbGeneric<string> handler)
        {
            this.GroupCreated += handler;
        }

        public void RemoveGroupCreatedHandler(CbGeneric<string> handler)
        {
            this.GroupCreated -= handler;
        }

        public void AddGroupEmptiedHandler(CbGeneric<string> handler)
        {
            this.GroupEmptied += handler;
        }

        public void RemoveGroupEmptiedHandler(CbGeneric<string> handler)
        {
            this.GroupEmptied -= handler;
        }

        public void AddMemberJoinedHandler(CbGeneric<string, string> handler)
        {
            this.MemberJoined += handler;
        }

        public void RemoveMemberJoinedHandler(CbGeneric<string, string> handler)
        {
            this.MemberJoined -= handler;
        }

        public void AddMemberLeftHandler(CbGeneric<string, string> handler)
        {
            this.MemberLeft += handler;
        }

        public void RemoveMemberLeftHandler(CbGeneric<string, string> handler)
        {
            this.MemberLeft -= handler;
        }

        public void AddMembersAddedHandler(CbGeneric<string, List<string>, string> handler)
        {
            this.MembersAdded += handler;
        }

        public void RemoveMembersAddedHandler(CbGeneric<string, List<string>, string> handler)
        {
            this.MembersAdded -= handler;
        }

        public void AddMembersRemovedHandler(CbGeneric<string, List<string>, string> handler)
        {
            this.MembersRemoved += handler;
        }

        public void RemoveMembersRemovedHandler(CbGeneric<string, List<string>, string> handler)
        {
            this.MembersRemoved -= handler;
        }

        public void AddTagChangedHandler(CbGeneric<string, string, string> handler)
        {
            this.TagChanged += handler;
        }

        public void RemoveTagChangedHandler(CbGeneric<string, string, string> handler)
        {
            this.TagChanged -= handler;
        }

        /// <summary>
        /// Call this only after SetConnectionHub. It reads commuServer at once, and a null field
        /// would throw here.
        /// </summary>
        public void SubscribeConnectionEvents()
        {
            this.commuServer.UserDisconnected += new CbGeneric<string, string>(this.commuServer_UserDisconnected);
            this.commuServer.UserConnected += new CbGeneric<string, string>(this.commuServer_UserConnected);
        }

        /// <summary>
        /// Each ID that GetGroupsContaining returns for the user is used as a destination, and the
        /// user's own ID is skipped. One GroupmateOnlineNotify message is built once and
        /// re-addressed for each recipient.
        /// </summary>
        void commuServer_UserConnected(string userID, string device)
        {
            List<string> groupIDs = this.groupPersistence.GetGroupsContaining(userID);
            Message gSomeoneOnlineMsg = this.sender.CreateMessage<UserContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.GroupmateOnlineNotify, new UserContract(userID));
            foreach (string groupID in groupIDs)
            {
                if (groupID != userID)
                {
                    // The destination must be set before each send because the same message object
                    // is reused for every recipient.
                    gSomeoneOnlineMsg.Header.DestUserID = groupID;
                    this.starter.SendMessage(true, gSomeoneOnlineMsg, groupID, ActionTypeOnChannelIsBusy.Continue);
                }
            }
        }

        /// <summary>
        /// Works in two passes. First, everyone related to the user gets an offline notice. Then,
        /// in each group the user belongs to that is enabled, the user is removed and the remaining
        /// members get a quit notice. Unlike a QuitGroup request, this path raises neither
        /// MemberLeft nor GroupEmptied.
        /// </summary>
        void commuServer_UserDisconnected(string userID, string device)
        {
            List<string> groupIDs = this.groupPersistence.GetGroupsContaining(userID);
            Message gSomeoneOfflineMsg = this.sender.CreateMessage<UserContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.GroupmateOfflineNotify, new UserContract(userID));
            foreach (string groupID in groupIDs)
            {
                if (groupID != userID) //自己离线了，不用通知自己。
                {
                    gSomeoneOfflineMsg.Header.DestUserID = groupID;
                    this.starter.SendMessage(true, gSomeoneOfflineMsg, groupID, ActionTypeOnChannelIsBusy.Continue);
                }
            }

            // Group names come from a different store query than the notification list above. This
            // is the list used for membership removal.
            List<string> joinedGroupIDs = this.groupPersistence.GetGroupNamesContaining(userID);
            foreach (string groupID in joinedGroupIDs)
            {
                // Groups that are not enabled keep the disconnected user as a member, and no quit
                // notice is sent for them.
                bool enabled = this.groupPersistence.IsGroupEnabled(groupID);
                if (enabled)
                {
                    this.groupPersistence.TryRemoveMember(groupID, userID);
                    Message msg = this.sender.CreateMessage<GroupNotifyContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.SomeoneQuitGroupNotify, new GroupNotifyContract(groupID, userID));
                    // The member list is read after the removal. For example, if the members were
                    // A, B and C and B disconnects, only A and C are listed and notified. The m !=
                    // userID check also covers the user if the store still returns them.
                    List<string> members = this.groupPersistence.GetMembers(groupID);   //发送退群消息给群成员。
                    // The group is gone once its last member has left.
                    if (members != null)
                    {
                        foreach (string m in members)
                        {
                            if (m != userID)
                            {
                                msg.Header.DestUserID = m;
                                this.starter.SendMessage(true, msg, m, ActionTypeOnChannelIsBusy.Continue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The dispatcher calls this to decide whether ProcessMessage should receive a message, so
        /// every type handled below must be in roomConfig.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return this.roomConfig.Contains(messageType);
        }

        /// <summary>
        /// Each request type is handled in its own block and returns at once. Only the three query
        /// types return a response. The others return null, as do types that match no block.
        /// </summary>
        public Message ProcessMessage(Message recvMsg)
        {
            #region 请求加入一个群
            if (recvMsg.Header.MessageType == this.roomConfig.JoinGroup)
            {
                GroupContract group = this.sender.ParseBody<GroupContract>(recvMsg);
                // The member list is read before the add, so existing members are the ones told
                // about the join. The joiner is skipped in the loop anyway, in case the list
                // already contains them.
                List<string> members = this.groupPersistence.GetMembers(group.GroupID);
                // A true result is taken to mean this join created the group, and it triggers
                // GroupCreated below.
                bool bNewOne = this.groupPersistence.TryAddMember(group.GroupID, recvMsg.Header.UserID);
                Message msg = this.sender.CreateMessage<GroupNotifyContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.SomeoneJoinGroupNotify, new GroupNotifyContract(group.GroupID, recvMsg.Header.UserID));
                if (members != null)
                {
                    foreach (string m in members)
                    {
                        if (m == recvMsg.Header.UserID)
                        {
                            continue;
                        }
                        msg.Header.DestUserID = m;
                        this.starter.SendMessage(true, msg, m, ActionTypeOnChannelIsBusy.Continue);
                    }
                }

                // GroupCreated is raised before MemberJoined, so handlers see the group appear
                // before they see its first member.
                if (bNewOne)
                {
                    if (this.GroupCreated != null)
                    {
                        this.GroupCreated(group.GroupID);
                    }
                }
                if (this.MemberJoined != null)
                {
                    this.MemberJoined(group.GroupID, recvMsg.Header.UserID);
                }
                return null;
            }
            #endregion

            #region 退出一个群
            if (recvMsg.Header.MessageType == this.roomConfig.QuitGroup)
            {
                GroupContract group = this.sender.ParseBody<GroupContract>(recvMsg);
                // Groupmates are read before the removal, so the list includes everyone who was in
                // the group. The leaver is skipped when notices are sent.
                List<string> gmates = this.groupPersistence.GetMembers(group.GroupID);
                bool res = this.groupPersistence.TryRemoveMember(group.GroupID, recvMsg.Header.UserID);
                Message msgRemovedFromGroup = this.sender.CreateMessage<GroupNotifyContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.SomeoneQuitGroupNotify, new GroupNotifyContract(group.GroupID, recvMsg.Header.UserID));
                if (gmates != null)
                {
                    foreach (string u in gmates)
                    {
                        if (u == recvMsg.Header.UserID)
                        {
                            continue;
                        }
                        msgRemovedFromGroup.Header.DestUserID = u;
                        this.starter.SendMessage(true, msgRemovedFromGroup, u, ActionTypeOnChannelIsBusy.Continue);
                    }
                }

                // MemberLeft is raised even if the user was not a member. GroupEmptied follows
                // only when TryRemoveMember returned true.
                if (this.MemberLeft != null)
                {
                    this.MemberLeft(group.GroupID, recvMsg.Header.UserID);
                }
                if (res)
                {
                    if (this.GroupEmptied != null)
                    {
                        this.GroupEmptied(group.GroupID);
                    }
                }
                return null;
            }
            #endregion

            #region 拉人出群
            if (recvMsg.Header.MessageType == this.roomConfig.RemoveFromGroup)
            {
                // The operator passed on is the sender's user ID from the header, not a field of
                // the body.
                RecruitOrFireContract recruit = this.sender.ParseBody<RecruitOrFireContract>(recvMsg);
                this.RemoveMembersFromGroup(recruit.GroupID, recruit.Members, recvMsg.Header.UserID);
                return null;
            }
            #endregion

            #region 拖人进入群
            if (recvMsg.Header.MessageType == this.roomConfig.PullIntoGroup)
            {
                RecruitOrFireContract recruit = this.sender.ParseBody<RecruitOrFireContract>(recvMsg);
                this.PullMembersInGroup(recruit.GroupID, recruit.Members, recvMsg.Header.UserID);
                return null;
            }
            #endregion

            #region 邀请入群
            if (recvMsg.Header.MessageType == this.roomConfig.InviteJoinGroup)
            {
                // An invitation changes no membership. It only sends the group's information to
                // each listed member, along with the OperatorID taken from the body. If the group
                // is unknown, nothing is sent.
                RecruitOrFireContract recruit = this.sender.ParseBody<RecruitOrFireContract>(recvMsg);
                var group = this.groupPersistence.GetGroup(recruit.GroupID);
                if (group == null)
                {
                    return null;
                }

                Message invitedJoinMsg = this.sender.CreateMessage<GroupNotifyContract2>(CommunicationConstant.defaultReceiveKey, this.roomConfig.InvitedJoinGroupNotify, new GroupNotifyContract2(group.ToGroupInformation(), recruit.OperatorID));
                foreach (string m in recruit.Members)
                {
                    invitedJoinMsg.Header.DestUserID = m;
                    this.starter.SendMessage(true, invitedJoinMsg, m, ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }
            #endregion

            #region 获取群组信息
            if (recvMsg.Header.MessageType == this.roomConfig.GetGroupInfomation)
            {
                GroupContract group = this.sender.ParseBody<GroupContract>(recvMsg);
                var groupInfomation = this.groupPersistence.GetGroup(group.GroupID);
                MessageHeader header = this.sender.CreateResponseHeader(recvMsg.Header);
                // An unknown group is answered with no information.
                return this.sender.CreateMessage<GroupInformation>(header, groupInfomation == null ? null : groupInfomation.ToGroupInformation());
            }
            #endregion

            #region 获取自己所在的群
            if (recvMsg.Header.MessageType == this.roomConfig.GetMyGroups)
            {
                // Names from the store come first and names from memberRegistry are appended. For
                // example, ["g1"] from the store and ["g2"] from the registry gives ["g1","g2"].
                // Duplicates are not removed.
                List<string> groups = this.groupPersistence.GetGroupNamesContaining(recvMsg.Header.UserID);
                if (this.memberRegistry != null)
                {
                    // AddRange grows the list the store returned for this call, before it is sent
                    // back.
                    groups.AddRange(this.memberRegistry.GetUserGroups(recvMsg.Header.UserID));
                }
                MessageHeader header = this.sender.CreateResponseHeader(recvMsg.Header);
                return this.sender.CreateMessage<List<string>>(header, groups);
            }
            #endregion

            #region 获取在线的群成员
            if (recvMsg.Header.MessageType == this.roomConfig.GetOnlineGroupmates)
            {
                // IDs related to the sender are reduced to those the registry reports as online,
                // and that reduced list is the response body.
                List<string> groupIDs = this.groupPersistence.GetGroupsContaining(recvMsg.Header.UserID);
                List<string> onlineOnes = this.commuServer.GetOnlineUsers(groupIDs);
                MessageHeader header = this.sender.CreateResponseHeader(recvMsg.Header);
                return this.sender.CreateMessage<List<string>>(header, onlineOnes);
            }
            #endregion

            #region 设置群的属性标签
            if (recvMsg.Header.MessageType == this.roomConfig.SetGroupTag)
            {
                SetGroupTagContract sgt = this.sender.ParseBody<SetGroupTagContract>(recvMsg);
                // The tag is passed along with the sender as the one who changed it, so the sender
                // is not notified of their own change.
                this.SetGroupTag(sgt.GroupID, sgt.Tag, recvMsg.Header.UserID);

                return null;
            }
            #endregion

            #region 广播
            if (recvMsg.Header.MessageType == this.roomConfig.Broadcast)
            {
                // BroadcastReceived is raised first. The received message itself is then
                // forwarded, not a rebuilt one, with its destination rewritten for each groupmate
                // except the sender.
                BroadcastContract2 bc = this.sender.ParseBody<BroadcastContract2>(recvMsg);
                if (this.BroadcastReceived != null)
                {
                    this.BroadcastReceived(recvMsg.Header.UserID, bc.GroupID, bc.InformationType, bc.Content, bc.Tag);
                }
                List<string> gmates = this.groupPersistence.GetMembers(bc.GroupID);
                if (gmates != null)
                {
                    foreach (string u in gmates)
                    {
                        if (u == recvMsg.Header.UserID)
                        {
                            continue;
                        }
                        recvMsg.Header.DestUserID = u;
                        this.starter.SendMessage(true, recvMsg, u, ActionTypeOnChannelIsBusy.Continue);
                    }
                }
                return null;
            }
            #endregion
            return null;
        }

        /// <summary>
        /// SDK使用者设置群的属性
        /// </summary>
        /// <param name="groupID">群ID</param>
        /// <param name="tag">修改的内容</param>
        public void NotifyGroupTagChanged(string groupID, string tag)
        {
            // Passing null as the changer means no member is skipped, so every member is notified.
            this.SetGroupTag(groupID, tag, null);
        }

        /// <summary>
        /// 修改Tag字段消息的处理
        /// </summary>
        /// <param name="groupID">群Id</param>
        /// <param name="tag">修改的内容</param>
        /// <param name="changedBy">修改者的Id</param>
        private void SetGroupTag(string groupID, string tag, string changedBy)
        {
            // The description is stored before the member check. A group with no member list still
            // gets the tag, but no one is notified and TagChanged is not raised.
            this.groupPersistence.SetDescription(groupID, tag);
            List<string> memberIDs = this.groupPersistence.GetMembers(groupID);
            if (memberIDs == null)
            {
                return;
            }

            Message msgTagChanged = this.sender.CreateMessage<GroupTagChangedNotifyContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.GroupTagChangedNotify, new GroupTagChangedNotifyContract(groupID, tag, changedBy));
            foreach (string m in memberIDs)
            {
                if (m == changedBy)
                {
                    continue;
                }
                msgTagChanged.Header.DestUserID = m;
                this.starter.SendMessage(true, msgTagChanged, m, ActionTypeOnChannelIsBusy.Continue);
            }

            if (this.TagChanged != null)
            {
                this.TagChanged(groupID, tag, changedBy);
            }
        }

        /// <summary>
        /// 将members拉入groupID群。
        /// </summary>
        /// <param name="groupID">群ID</param>
        /// <param name="members">拉入的人员ID</param>
        public void NotifyPulledIntoGroup(string groupID, List<string> members)
        {
            this.PullMembersInGroup(groupID, members, null);
        }

        /// <summary>
        /// 拖人入群
        /// </summary>
        /// <param name="groupID">群ID</param>
        /// <param name="members">拖入的人员ID</param>
        /// <param name="pulledBy">当前拉人进群的人的ID</param>
        private void PullMembersInGroup(string groupID, List<string> members, string pulledBy)
        {
            // The existing members are read before AddMembers, so this list holds only the members
            // who were already there, and they are the ones told who was pulled in.
            List<string> existOne = this.groupPersistence.GetMembers(groupID);
            bool bNewMem = this.groupPersistence.AddMembers(groupID, members);
            // The group is read after the add, so the information sent to the new members already
            // lists them.
            var group = this.groupPersistence.GetGroup(groupID);

            // Each pulled member gets the full group information and the puller's ID, which is
            // null when the call comes from NotifyPulledIntoGroup.
            Message msg = this.sender.CreateMessage<GroupNotifyContract2>(CommunicationConstant.defaultReceiveKey, this.roomConfig.PullIntoGroupNotify, new GroupNotifyContract2(group.ToGroupInformation(), pulledBy));
            foreach (string m in members)
            {
                msg.Header.DestUserID = m;
                this.starter.SendMessage(true, msg, m, ActionTypeOnChannelIsBusy.Continue);
            }

            Message msg2 = this.sender.CreateMessage<RecruitOrFireContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.SomeonePullIntoGroupNotify, new RecruitOrFireContract(groupID, members, pulledBy));
            // A group that had no members yet has no one to tell.
            if (existOne != null)
            {
                foreach (string m in existOne)
                {
                    msg2.Header.DestUserID = m;
                    this.starter.SendMessage(true, msg2, m, ActionTypeOnChannelIsBusy.Continue);
                }
            }

            // A true result from AddMembers is treated as group creation and raises GroupCreated.
            // MembersAdded is then raised in every case.
            if (bNewMem)
            {
                if (this.GroupCreated != null)
                {
                    this.GroupCreated(groupID);
                }
            }
            if (this.MembersAdded != null)
            {
                this.MembersAdded(groupID, members, pulledBy);
            }
        }

        /// <summary>
        /// 将members踢出群
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="members"></param>
        public void RemoveMembersFromGroup(string groupID, List<string> members)
        {
            // Public entry point with no operator, so the removal notices carry a null remover.
            this.RemoveMembersFromGroup(groupID, members, null);
        }

        /// <summary>
        /// 拉人出群的处理
        /// </summary>
        /// <param name="groupID">群Id</param>
        /// <param name="members">被拉出的人员ID</param>
        private void RemoveMembersFromGroup(string groupID, List<string> members, string removedBy)
        {
            // The removal happens first, so the member list read afterwards holds only those who
            // remain. The removed users get their own notice instead, with the remover's ID.
            bool bLostMembers = this.groupPersistence.RemoveMembers(groupID, members);

            Message msg = this.sender.CreateMessage<GroupNotifyContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.RemoveFromGroupNotify, new GroupNotifyContract(groupID, removedBy));
            foreach (string m in members)
            {
                msg.Header.DestUserID = m;
                this.starter.SendMessage(true, msg, m, ActionTypeOnChannelIsBusy.Continue);
            }
            List<string> existOne = this.groupPersistence.GetMembers(groupID);
            // Remaining members are told which users were removed and by whom. If the list comes
            // back null, because no members remain, this notice goes to no one.
            Message msg2 = this.sender.CreateMessage<RecruitOrFireContract>(CommunicationConstant.defaultReceiveKey, this.roomConfig.SomeoneRemoveFromGroupNotify, new RecruitOrFireContract(groupID, members, removedBy));
            if (existOne != null)
            {
                foreach (string m in existOne)
                {
                    msg2.Header.DestUserID = m;
                    this.starter.SendMessage(true, msg2, m, ActionTypeOnChannelIsBusy.Continue);
                }
            }

            if (this.MembersRemoved != null)
            {
                this.MembersRemoved(groupID, members, removedBy);
            }
            // MembersRemoved is raised first. GroupEmptied follows only when RemoveMembers
            // returned true.
            if (bLostMembers)
            {
                if (this.GroupEmptied != null)
                {
                    this.GroupEmptied(groupID);
                }
            }
        }

        /// <summary>
        /// 返回某个群里有那些成员
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public List<string> GetGroupMembers(string groupID)
        {
            // The store's list is returned as is, so null reaches the caller whenever the store
            // returns null.
            return this.groupPersistence.GetMembers(groupID);
        }

        /// <summary>
        /// 返回某人所在的所有群的群ID
        /// </summary>
        /// <returns></returns>
        public List<string> GetGroupmates(string userID)
        {
            // This is the same lookup that drives the online and offline notices and the
            // GetOnlineGroupmates response.
            return this.groupPersistence.GetGroupsContaining(userID);
        }

        /// <summary>
        /// 返回所有群的ID
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllGroups()
        {
            return this.groupPersistence.GetGroupNames();
        }

        /// <summary>
        /// The store is passed the group ID and the flag unchanged.
        /// </summary>
        public void SetUserOnlineState(string groupID, bool bActive)
        {
            this.groupPersistence.SetUserOnlineState(groupID, bActive);
        }

        public void SetGroupMembers(string groupID, List<string> members)
        {
            // Membership is set through the store's CreateGroup, with the given members.
            this.groupPersistence.CreateGroup(groupID, members);
        }

        public List<string> GetManagedGroups(string userID)
        {
            // This is the same name lookup that GetMyGroups uses, without the memberRegistry
            // additions.
            return this.groupPersistence.GetGroupNamesContaining(userID);
        }

        /// <summary>
        /// 向群成员发送广播。
        /// </summary>
        /// <param name="groupID">群ID</param>
        /// <param name="informationType">信息类型</param>
        /// <param name="content">信息内容</param>
        /// <param name="tag">一个标志信息</param>
        public void Broadcast(string groupID, int informationType, byte[] content, string tag)
        {
            List<string> gmates = this.groupPersistence.GetMembers(groupID);
            // Nothing is sent when the group has no member list or the list is empty.
            if (gmates == null || gmates.Count <= 0)
            {
                return;
            }
            BroadcastContract2 bc = new BroadcastContract2(groupID, informationType, content, tag);
            Message msg = this.sender.CreateMessage<BroadcastContract2>(CommunicationConstant.defaultReceiveKey, this.roomConfig.Broadcast, bc);
            // A single send carries the whole member list. Unlike the broadcast request path, no
            // one is skipped, because there is no sender here.
            this.starter.SendMessage(true, msg, gmates, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
