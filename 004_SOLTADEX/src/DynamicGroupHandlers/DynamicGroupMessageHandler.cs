/*
 * Applies group notifications from incoming messages to the local group client. CanProcess claims
 * any message type found in the injected type room. ProcessMessage compares the header type
 * against each named notification code, decodes the body into that notification's contract and
 * passes its fields to the matching group client call. Every path returns null, so no reply
 * message is ever produced. All three setters must run before messages arrive, because both
 * methods dereference the fields without null checks and would otherwise throw
 * NullReferenceException.
 */
using DynamicGroupHandlers;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;

namespace DynamicGroupHandlers
{
    class DynamicGroupMessageHandler:SOLTADEX.Communication.Basic.IMessageHandler
    {
        /// <summary>
        /// Supplies both the set of accepted codes and the individual codes that ProcessMessage
        /// compares against.
        /// </summary>
        private  DynamicGroupMessageTypeRoom messageTypes;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  void SetMessageTypes(DynamicGroupMessageTypeRoom  a){messageTypes =  a;}
        private  SOLTADEX.Communication.Basic.MessageCodec decoder;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  void SetDecoder( SOLTADEX.Communication.Basic.MessageCodec  a){decoder =  a;}
        private  App.DynamicGroups.DynamicGroupClient groupService;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  void SetGroupService( App.DynamicGroups.DynamicGroupClient  a){groupService =  a;}
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanProcess(int a) => messageTypes.Contains(a);
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public  SOLTADEX.Communication.Basic.Message ProcessMessage(SOLTADEX.Communication.Basic.Message  a)
        {
        // Branches are tested in order and the first match wins, so if two names in the room share
        // a code, only the earlier branch runs.
        if(a.Header.MessageType == messageTypes.SomeoneJoinGroupNotify)
        {
            var p = decoder.ParseBody<GroupNotifyContract>(a);
            groupService.AddMemberLocal(p.GroupID, p.UserID);
            return null;
        }
        else if(a.Header.MessageType == messageTypes.SomeoneQuitGroupNotify)
        {
            var p = decoder.ParseBody<GroupNotifyContract>(a);
            groupService.RemoveMemberLocal(p.GroupID, p.UserID);
            return null;
        }
        else if (a.Header.MessageType == messageTypes.SomeonePullIntoGroupNotify)
        {
            // Pull and remove notices carry a member list and an operator ID, unlike the
            // single-user join and quit notices, so they decode RecruitOrFireContract instead of
            // GroupNotifyContract.
            var p = decoder.ParseBody<RecruitOrFireContract>(a);
            groupService.AddMembersToCache(p.GroupID, p.Members, p.OperatorID);
            return null;
        }
        else if (a.Header.MessageType == messageTypes.SomeoneRemoveFromGroupNotify)
        {
            var p = decoder.ParseBody<RecruitOrFireContract>(a);
            groupService.RemoveMembersFromCache(p.GroupID, p.Members, p.OperatorID);
            return null;
        }
        else if (a.Header.MessageType == messageTypes.PullIntoGroupNotify)
        {
            // This notice and the invitation notice below decode the same GroupNotifyContract2 but
            // call different cache methods.
            var p = decoder.ParseBody<GroupNotifyContract2>(a);
            groupService.CacheGroup(p.GroupInformation, p.UserID);
            return null;
        }
        else if (a.Header.MessageType == messageTypes.RemoveFromGroupNotify)
        {
            var p = decoder.ParseBody<GroupNotifyContract>(a);
            groupService.RemoveGroupLocal(p.GroupID, p.UserID);
            return null;
        }
        else if(a.Header.MessageType == messageTypes.GroupmateOfflineNotify)
        {
            var p = decoder.ParseBody<UserContract>(a);
            groupService.EnsureGroupJoined(p.UserID);
            return null;
        }
        else if(a.Header.MessageType == messageTypes.GroupmateOnlineNotify)
        {
            var p = decoder.ParseBody<UserContract>(a);
            groupService.MarkGroupJoining(p.UserID);
            return null;
        }
        else if (a.Header.MessageType == messageTypes.InvitedJoinGroupNotify)
        {
            var p = decoder.ParseBody<GroupNotifyContract2>(a);
            groupService.CacheGroupInfo(p.GroupInformation, p.UserID);
            return null;
        }
        else if(a.Header.MessageType == messageTypes.GroupTagChangedNotify)
        {
            var p = decoder.ParseBody<GroupTagChangedNotifyContract>(a);
            groupService.UpdateGroupTag(p.GroupID, p.Tag, p.OperatorID);
            return null;
        }
        else if(a.Header.MessageType == messageTypes.Broadcast)
        {
            // Passes the header's sender ID on as the operator unless it equals the decoded
            // resource string, in which case the operator is null.
            string operUid = a.Header.UserID != Resources.ResourceStringDecoder.DecodeResourceString(23612) ? a.Header.UserID : null;
            var p = decoder.ParseBody<BroadcastContract2>(a);
            groupService.OnBroadcastReceived(operUid, p.GroupID, p.InformationType, p.Content, p.Tag);
            return null;
        }
        // Reached only for codes in the room that match none of the branches above.
        return null;
        }
    }
}
