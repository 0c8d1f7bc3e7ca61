/*
 * Keeps the local user's audio and video chat groups, one dictionary per chat type keyed by group
 * ID, and works through the multimedia session. Join asks the session for the member list and
 * registers a new ChatGroup, and it can also start a background member recheck. Exit,
 * RemoveMemberUnit and CloseMemberChat find the group in the dictionary for the given type and do
 * nothing when it is absent. ReleaseAll disposes every unit's connectors and then empties both
 * dictionaries.
 */
namespace App.MultiChat.Groups
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using App.MultiChat.Units;

    using ESBasic.ObjectManagement.Managers;
    using ConnectionCore;

    using SOLTADEX.Contracts;
    using SOLTADEX.Passive;
    using SOLTADEX.Passive.MultiChat;

    //提供群组聊天的功能
    internal class ChatGroupEntrance : IChatGroupEntrance
    {
        /// <summary>
        /// Holds groups joined as ChatType.Audio; every lookup below sends any other chat type, not
        /// only Video, to videoGroups.
        /// </summary>
        private SafeDictionary<string, ChatGroup> audioGroups;
        private SafeDictionary<string, ChatGroup> videoGroups;

        private MultimediaSession session;

        public void UpdateGroupMembers(ChatType t, string chatGroupID)
        {
            // When Join starts this through Task.Run, the one-second wait delays the recheck
            // without blocking the caller of Join.
            Thread.Sleep(1000);
            SafeDictionary<string, ChatGroup> l_sd;
            if (t == ChatType.Audio)
            {
                l_sd = this.audioGroups;
            }
            else
            {
                l_sd = this.videoGroups;
            }
            ChatGroup chatService = l_sd.Get(chatGroupID);
            // The group may have been exited during the wait; then the session is not asked for
            // members.
            if (chatService == null)
            {
                return;
            }

            List<string> otherMemberIDList = this.session.GetChatGroupMembers(chatGroupID, t);
            // Hands the group the member list the session reports at this moment.
            chatService.SyncMembers(otherMemberIDList);
        }

        private void ReleaseAll(MultimediaSession multimediaSession)
        {
            // Connectors are disposed before Clear, because the groups can no longer be reached
            // from here once the dictionaries are emptied.
            foreach (ChatGroup chatService in this.audioGroups.GetAllReadonly())
            {
                this.ReleaseConnectors(chatService);
            }
            foreach (ChatGroup chatService in this.videoGroups.GetAllReadonly())
            {
                this.ReleaseConnectors(chatService);
            }
            this.audioGroups.Clear();
            this.videoGroups.Clear();
        }

        private void ReleaseConnectors(ChatGroup chatService)
        {
            // The cast requires the group's local unit to be a ChatUnit, otherwise it throws
            // InvalidCastException, and the loop below casts each other member the same way. Each
            // connector is checked for null because a unit may lack either one.
            ChatUnit myUnit = (ChatUnit)chatService.MyChatUnit;
            if (myUnit.DynamicCameraConnector != null)
            {
                myUnit.DynamicCameraConnector.Dispose();
            }
            if (myUnit.MicrophoneConnector != null)
            {
                myUnit.MicrophoneConnector.Dispose();
            }
            foreach (ChatUnit item in chatService.GetOtherMembers())
            {
                if (item.DynamicCameraConnector != null)
                {
                    item.DynamicCameraConnector.Dispose();
                }
                if (item.MicrophoneConnector != null)
                {
                    item.MicrophoneConnector.Dispose();
                }
            }
        }

        public IChatGroup Join(ChatType t, string chatGroupID)
        {
            SafeDictionary<string, ChatGroup> l_sd;
            if (t == ChatType.Audio)
            {
                l_sd = this.audioGroups;
            }
            else
            {
                l_sd = this.videoGroups;
            }
            // A repeated Join for the same type and ID returns the existing group without asking
            // the session again.
            if (l_sd.Contains(chatGroupID))
            {
                return l_sd.Get(chatGroupID);
            }

            // The session's reply is the member list the new group starts with, together with the
            // local user ID.
            List<string> member = this.session.RequestJoinChatGroup(chatGroupID, t);
            ChatGroup chatService = new ChatGroup(this.session.GetLocalUserId(), chatGroupID, t, member);
            // The group is added before the recheck starts, so UpdateGroupMembers can find it.
            l_sd.Add(chatGroupID, chatService);
            if (AdvancedOptions.GetInstance().RecheckMembersOfChatGroup)
            {
                Task.Run(() => this.UpdateGroupMembers(t, chatGroupID));
            }
            return chatService;
        }

        public void Exit(ChatType t, string chatGroupID)
        {
            SafeDictionary<string, ChatGroup> l_sd;
            if (t == ChatType.Audio)
            {
                l_sd = this.audioGroups;
            }
            else
            {
                l_sd = this.videoGroups;
            }
            ChatGroup chatService = l_sd.Get(chatGroupID);
            // An unknown ID returns here, before the session is told anything.
            if (chatService == null)
            {
                return;
            }

            // Members are closed first, then the group is forgotten, then the session is told
            // about the exit.
            chatService.CloseAllMembers();
            l_sd.Remove(chatGroupID);
            this.session.ExitChatGroup(chatGroupID, t);
        }

        public void RemoveMemberUnit(string memberID, string chatGroupID, ChatType t)
        {
            SafeDictionary<string, ChatGroup> l_sd;
            if (t == ChatType.Audio)
            {
                l_sd = this.audioGroups;
            }
            else
            {
                l_sd = this.videoGroups;
            }
            ChatGroup chatService = l_sd.Get(chatGroupID);
            if (chatService == null)
            {
                return;
            }
            // Removes the member without closing it; CloseMemberChat also disconnects the member's
            // connectors.
            chatService.RemoveMember(memberID);
        }

        public void CloseMemberChat(string removedMemberID, string chatGroupID, ChatType t)
        {
            SafeDictionary<string, ChatGroup> l_sd;
            if (t == ChatType.Audio)
            {
                l_sd = this.audioGroups;
            }
            else
            {
                l_sd = this.videoGroups;
            }
            ChatGroup chatService = l_sd.Get(chatGroupID);
            if (chatService == null)
            {
                return;
            }
            // The member is closed before RemoveMember, while GetMember can still return it. A
            // member that is not found skips Close and is only passed to RemoveMember.
            IChatUnit member = chatService.GetMember(removedMemberID);
            if (member != null)
            {
                member.Close();
            }
            chatService.RemoveMember(removedMemberID);
        }

        public IChatUnit CreateChatUnit(string singaling)
        {
            // Every unit built here has ChatType.Video, so its Close disconnects both the
            // microphone and the camera.
            return new ChatUnit(singaling, ChatType.Video);
        }
    }
}
