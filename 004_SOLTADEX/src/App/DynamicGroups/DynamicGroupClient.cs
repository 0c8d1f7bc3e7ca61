/*
 * Keeps a client-side view of dynamic groups. Its public methods build requests with the codec,
 * stamp them with the current user ID and send them through the channel, while its internal
 * methods apply incoming group changes to a shared cache and then raise the matching events. The
 * cache maps group IDs to GroupInformation. Lookups and joins fill it, quitting and dismissal
 * remove entries, and a connection interruption empties it. The four setters must run first:
 * Initialize needs the connection, and every request needs the room, codec and channel.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;

namespace App.DynamicGroups
{
    class DynamicGroupClient : DynamicGroupServiceBase
    {
        /// <summary>
        /// Shared by the public request methods and the internal notice handlers, which read and
        /// change the same GroupInformation instances, so member lists edited here are the ones
        /// later lookups return.
        /// </summary>
        ESBasic.ObjectManagement.Managers.SafeDictionary<string, GroupInformation> groupCache;
        /// <summary>
        /// Per-group flag kept by EnsureGroupJoined and MarkGroupJoining. False is stored when the
        /// enter event is raised and true when the exit event is raised, so a repeated notice for
        /// the same state raises nothing.
        /// </summary>
        ESBasic.ObjectManagement.Managers.ObjectManager<string, bool> joinStates;
        DynamicGroupMessageTypeRoom messageTypeRoom;
        ClientSocket connection;
        ChannelManager channel;
        MessageCodec codec;
        bool initialized;
        string currentUserID;

        public DynamicGroupClient()
        {
            groupCache = new ESBasic.ObjectManagement.Managers.SafeDictionary<string, GroupInformation>();
            joinStates = new ESBasic.ObjectManagement.Managers.ObjectManager<string, bool>();
        }

        public void SetRoomMessageType(DynamicGroupMessageTypeRoom room) { messageTypeRoom = room; }

        public void SetConnection(ClientSocket clientConnection) { connection = clientConnection; }

        public void SetChannel(ChannelManager messageChannel) { channel = messageChannel; }

        public void SetRequestFactory(MessageCodec messageCodec) { codec = messageCodec; }

        /// <summary>
        /// The only public event. The other events are private and can be reached only through the
        /// Add/Remove handler methods below.
        /// </summary>
        public event CbGeneric<string, string, int, byte[], string> BroadcastReceived;

        event CbGeneric<string> EnterGroup;
        event CbGeneric<string> ExitGroup;
        event CbGeneric<string, string> GroupmateEnter;
        event CbGeneric<string, string> GroupmateExit;
        event CbGeneric<string, List<string>, string> GroupmateAdd;
        event CbGeneric<string, List<string>, string> GroupmateRemove;
        event CbGeneric<GroupInformation, string> GroupCreate;
        event CbGeneric<string, string> GroupDisolve;
        event CbGeneric<GroupInformation, string> GroupModify;
        event CbGeneric<string, string, string> GroupmateChange;

        public void AddGroupEnteredHandler(CbGeneric<string> handler) { EnterGroup += handler; }

        public void RemoveGroupEnteredHandler(CbGeneric<string> handler) { EnterGroup -= handler; }

        public void AddGroupExitedHandler(CbGeneric<string> handler) { ExitGroup += handler; }

        public void RemoveGroupExitedHandler(CbGeneric<string> handler) { ExitGroup -= handler; }

        public void AddMemberJoinedHandler(CbGeneric<string, string> handler) { GroupmateEnter += handler; }

        public void RemoveMemberJoinedHandler(CbGeneric<string, string> handler) { GroupmateEnter -= handler; }

        public void AddMemberRemovedHandler(CbGeneric<string, string> handler) { GroupmateExit += handler; }

        public void RemoveMemberRemovedHandler(CbGeneric<string, string> handler) { GroupmateExit -= handler; }

        public void AddMembersAddedHandler(CbGeneric<string, List<string>, string> handler) { GroupmateAdd += handler; }

        public void RemoveMembersAddedHandler(CbGeneric<string, List<string>, string> handler) { GroupmateAdd -= handler; }

        public void AddMembersRemovedHandler(CbGeneric<string, List<string>, string> handler) { GroupmateRemove += handler; }

        public void RemoveMembersRemovedHandler(CbGeneric<string, List<string>, string> handler) { GroupmateRemove -= handler; }

        public void AddGroupAddedHandler(CbGeneric<GroupInformation, string> handler) { GroupCreate += handler; }

        public void RemoveGroupAddedHandler(CbGeneric<GroupInformation, string> handler) { GroupCreate -= handler; }

        public void AddGroupDismissedHandler(CbGeneric<string, string> handler) { GroupDisolve += handler; }

        public void RemoveGroupDismissedHandler(CbGeneric<string, string> handler) { GroupDisolve -= handler; }

        public void AddGroupUpdatedHandler(CbGeneric<GroupInformation, string> handler) { GroupModify += handler; }

        public void RemoveGroupUpdatedHandler(CbGeneric<GroupInformation, string> handler) { GroupModify -= handler; }

        public void AddGroupMessageHandler(CbGeneric<string, string, string> handler) { GroupmateChange += handler; }

        public void RemoveGroupMessageHandler(CbGeneric<string, string, string> handler) { GroupmateChange -= handler; }

        /// <summary>
        /// Raises BroadcastReceived once, with all five values passed through unchanged, when at
        /// least one handler is attached. Otherwise it does nothing.
        /// </summary>
        internal void OnBroadcastReceived(string groupID, string sourceUserID, int dataType, byte[] data, string tag)
        {
            while(BroadcastReceived != null)
            {
                BroadcastReceived(groupID, sourceUserID, dataType, data, tag);
                return;
            }
        }

        /// <summary>
        /// The tag is written to the cached group if there is one. GroupmateChange, which callers
        /// attach through AddGroupMessageHandler, is raised either way, so handlers also hear about
        /// groups this client has not cached.
        /// </summary>
        internal void UpdateGroupTag(string groupID, string tag, string operatorID)
        {
            GroupInformation group = groupCache.Get(groupID);
            if(group != null)
            {
                group.Tag = tag;
            }
            if(GroupmateChange != null)
            {
                GroupmateChange(groupID, tag, operatorID);
            }
        }

        /// <summary>
        /// Stores the given instance under its own ID and then raises GroupModify, the event
        /// reached through AddGroupUpdatedHandler.
        /// </summary>
        internal void CacheGroupInfo(GroupInformation group, string operatorID)
        {
            groupCache.Add(group.ID, group);
            if(GroupModify != null)
            {
                GroupModify(group, operatorID);
            }
        }

        /// <summary>
        /// The member is appended only when the group is cached, but GroupmateEnter fires in every
        /// case.
        /// </summary>
        internal void AddMemberLocal(string groupID, string memberID)
        {
            GroupInformation group = groupCache.Get(groupID);
            if(group != null)
            {
                group.Members.Add(memberID);
            }
            if(GroupmateEnter != null)
            {
                GroupmateEnter(groupID, memberID);
            }
        }

        internal void RemoveMemberLocal(string groupID, string memberID)
        {
            GroupInformation group = groupCache.Get(groupID);
            if(group != null)
            {
                group.Members.Remove(memberID);
            }
            if(GroupmateExit != null)
            {
                GroupmateExit(groupID, memberID);
            }
        }

        /// <summary>
        /// Same pattern for several members at once: the whole list is appended to a cached group,
        /// then GroupmateAdd receives the same list object along with the operator.
        /// </summary>
        internal void AddMembersToCache(string groupID, List<string> members, string operatorID)
        {
            GroupInformation group = groupCache.Get(groupID);
            while(group != null)
            {
                group.Members.AddRange(members);
                break;
            }
            if(GroupmateAdd != null)
            {
                GroupmateAdd(groupID, members, operatorID);
            }
        }

        /// <summary>
        /// Each listed member is removed from a cached group one by one. A member who is not in the
        /// list is simply skipped by List.Remove. GroupmateRemove is then raised with the original
        /// list.
        /// </summary>
        internal void RemoveMembersFromCache(string groupID, List<string> members, string operatorID)
        {
            GroupInformation group = groupCache.Get(groupID);
            while(group != null)
            {
                foreach(string member in members)
                {
                    group.Members.Remove(member);
                }
                break;
            }
            while(GroupmateRemove != null)
            {
                GroupmateRemove(groupID, members, operatorID);
                break;
            }
        }

        /// <summary>
        /// Differs from CacheGroupInfo only in the event it raises: GroupCreate, which is reached
        /// through AddGroupAddedHandler.
        /// </summary>
        internal void CacheGroup(GroupInformation group, string operatorID)
        {
            groupCache.Add(group.ID, group);
            if(GroupCreate != null)
            {
                GroupCreate(group, operatorID);
            }
        }

        /// <summary>
        /// The group is dropped from the cache before GroupDisolve fires, so a handler that looks
        /// it up in the cache will not find it.
        /// </summary>
        internal void RemoveGroupLocal(string groupID, string operatorID)
        {
            groupCache.Remove(groupID);
            if(GroupDisolve != null)
            {
                GroupDisolve(groupID, operatorID);
            }
        }

        /// <summary>
        /// Example: the first call for "g1" stores false and raises EnterGroup. A second call
        /// returns early because the stored flag is already false. After MarkGroupJoining has
        /// stored true, a call raises EnterGroup again.
        /// </summary>
        internal void EnsureGroupJoined(string groupID)
        {
            if(joinStates.Contains(groupID) && !joinStates.Get(groupID))
            {
                return;
            }
            joinStates.Add(groupID, false);
            if(EnterGroup != null)
            {
                EnterGroup(groupID);
            }
        }

        /// <summary>
        /// Mirror of EnsureGroupJoined: returns early when true is already stored, otherwise stores
        /// true and raises ExitGroup.
        /// </summary>
        internal void MarkGroupJoining(string groupID)
        {
            if(joinStates.Contains(groupID) && joinStates.Get(groupID))
            {
                return;
            }
            joinStates.Add(groupID, true);
            if(ExitGroup != null)
            {
                ExitGroup(groupID);
            }
        }

        /// <summary>
        /// Reports only whether Initialize has run. Nothing shown resets the flag, and it does not
        /// reflect the socket's state.
        /// </summary>
        public bool IsConnected() { return initialized; }

        /// <summary>
        /// SetConnection must have been called first, because the interruption handler is attached
        /// to the connection here. Calling this twice attaches the handler twice.
        /// </summary>
        public void Initialize(string userID)
        {
            currentUserID = userID;
            connection.ConnectionInterrupted += OnConnectionInterrupted;
            initialized = true;
        }

        /// <summary>
        /// Cached groups may be stale after an interruption, so the whole cache is discarded and
        /// later lookups go back to the server.
        /// </summary>
        void OnConnectionInterrupted() { groupCache.Clear(); }

        /// <summary>
        /// The join request is sent first. Then, if the group is not cached, FetchGroupInfo
        /// requests its information and the result is stored under the requested ID.
        /// </summary>
        public void JoinGroup(string groupID)
        {
            while(true)
            {
                string prefix = Naming.PathUtil.PrependSeparator(groupID);
                var request = codec.CreateMessage<GroupContract>(currentUserID, messageTypeRoom.JoinGroup, new GroupContract(groupID), prefix);
                channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
                while(!groupCache.Contains(groupID))
                {
                    GroupInformation group = FetchGroupInfo(groupID);
                    groupCache.Add(groupID, group);
                    break;
                }
                break;
            }
        }

        public void QuitGroup(string groupID)
        {
            while(true)
            {
                // The cache entry is removed before the quit request is sent, so lookups made
                // afterwards no longer see the group.
                groupCache.Remove(groupID);
                string prefix = Naming.PathUtil.PrependSeparator(groupID);
                var request = codec.CreateMessage<GroupContract>(currentUserID, messageTypeRoom.QuitGroup, new GroupContract(groupID), prefix);
                channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
                break;
            }
        }

        /// <summary>
        /// After the request is sent, a cached group gets the new members appended straight away,
        /// without waiting for a server notice. An uncached group is left alone.
        /// </summary>
        public void RecruitMembers(string groupID, List<string> members)
        {
            string prefix = Naming.PathUtil.PrependSeparator(groupID);
            var request = codec.CreateMessage<RecruitOrFireContract>(currentUserID, messageTypeRoom.PullIntoGroup, new RecruitOrFireContract(groupID, members, currentUserID), prefix);
            channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
            GroupInformation group = groupCache.Get(groupID);
            while(group != null)
            {
                group.Members.AddRange(members);
                break;
            }
        }

        /// <summary>
        /// After the removal request, each listed member is removed from a cached group right away.
        /// </summary>
        public void FireMembers(string groupID, List<string> members)
        {
            string prefix = Naming.PathUtil.PrependSeparator(groupID);
            var request = codec.CreateMessage<RecruitOrFireContract>(currentUserID, messageTypeRoom.RemoveFromGroup, new RecruitOrFireContract(groupID, members, currentUserID), prefix);
            channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
            GroupInformation group = groupCache.Get(groupID);
            while(group != null)
            {
                foreach(string member in members)
                {
                    group.Members.Remove(member);
                }
                break;
            }
        }

        /// <summary>
        /// Unlike recruiting, inviting leaves the cache untouched, because invitees are not members
        /// yet.
        /// </summary>
        public void InviteMembers(string groupID, List<string> members)
        {
            string prefix = Naming.PathUtil.PrependSeparator(groupID);
            var request = codec.CreateMessage<RecruitOrFireContract>(currentUserID, messageTypeRoom.InviteJoinGroup, new RecruitOrFireContract(groupID, members, currentUserID), prefix);
            channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// With store false the cache is skipped and the server is always asked. With store true a
        /// cached entry is returned without any request. Example: store true and "g1" cached
        /// returns the cached instance; store true and "g1" absent falls through to FetchGroupInfo.
        /// </summary>
        public GroupInformation GetGroupInfo(string groupID, bool store)
        {
            while(true)
            {
                GroupInformation group;
                while(true)
                {
                    bool cached;
                    if(store)
                    {
                        cached = groupCache.Contains(groupID);
                    }
                    else
                    {
                        cached = false;
                    }
                    while(!cached)
                    {
                        return FetchGroupInfo(groupID);
                    }
                    group = groupCache.Get(groupID);
                    break;
                }
                return group;
            }
        }

        /// <summary>
        /// Sends a GetGroupInfomation request, waits for the reply of the same message type and
        /// decodes its body into GroupInformation. Any result that is not null is cached, so even
        /// store-false lookups in GetGroupInfo refresh the cache.
        /// </summary>
        GroupInformation FetchGroupInfo(string groupID)
        {
            while(true)
            {
                string prefix = Naming.PathUtil.PrependSeparator(groupID);
                var request = codec.CreateMessage<GroupContract>(currentUserID, messageTypeRoom.GetGroupInfomation, new GroupContract(groupID), prefix);
                var reply = channel.SendAndAwaitReply(request, messageTypeRoom.GetGroupInfomation);
                var group = codec.ParseBody<GroupInformation>(reply);
                // The server answers an unknown group with no information, which is not cached.
                if(group != null)
                {
                    groupCache.Add(group.ID, group);
                }
                return group;
            }
        }

        /// <summary>
        /// Unlike the group requests, this one carries a null body and no prefix. The reply body
        /// decodes to a list of group IDs.
        /// </summary>
        public List<string> GetMyGroups()
        {
            var request = codec.CreateMessage<ContactMessage>(currentUserID, messageTypeRoom.GetMyGroups, null);
            var reply = channel.SendAndAwaitReply(request, messageTypeRoom.GetMyGroups);
            var groups = codec.ParseBody<List<string>>(reply);
            return groups;
        }

        /// <summary>
        /// Same request shape as GetMyGroups, with a different message type, and the reply decodes
        /// to a list of user IDs.
        /// </summary>
        public List<string> GetOnlineGroupmates()
        {
            var request = codec.CreateMessage<ContactMessage>(currentUserID, messageTypeRoom.GetOnlineGroupmates, null);
            var reply = channel.SendAndAwaitReply(request, messageTypeRoom.GetOnlineGroupmates);
            var groupmates = codec.ParseBody<List<string>>(reply);
            return groupmates;
        }

        /// <summary>
        /// Only sends the request. The cached tag changes when UpdateGroupTag handles the resulting
        /// notice.
        /// </summary>
        public void SetGroupTag(string groupID, string tag)
        {
            while(true)
            {
                string prefix = Naming.PathUtil.PrependSeparator(groupID);
                var request = codec.CreateMessage<SetGroupTagContract>(currentUserID, messageTypeRoom.SetGroupTag, new SetGroupTagContract(groupID, tag), prefix);
                channel.Send(request, true, ActionTypeOnChannelIsBusy.Continue);
                break;
            }
        }

        public void ClearGroupCache() { groupCache.Clear(); }

        /// <summary>
        /// The type, data and custom string are wrapped in one BroadcastContract2. Unlike every
        /// other request here, it goes out through SendP2P rather than Send.
        /// </summary>
        public void Broadcast(string groupID, int dataType, byte[] data, string customString)
        {
            while(true)
            {
                string prefix = Naming.PathUtil.PrependSeparator(groupID);
                var contract = new BroadcastContract2(groupID, dataType, data, customString);
                var request = codec.CreateMessage<BroadcastContract2>(currentUserID, messageTypeRoom.Broadcast, contract, prefix);
                while(true)
                {
                    channel.SendP2P(request, true, ActionTypeOnChannelIsBusy.Continue);
                    break;
                }
                break;
            }
        }
    }
}
