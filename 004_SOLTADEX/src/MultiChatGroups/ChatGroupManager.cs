/*
 * Keeps the chat sessions this client has joined in two maps keyed by group id, one for audio
 * groups and one for video, and routes each call to the map chosen by its chat type. Join returns
 * a stored session, or asks the meeting client to join and stores a new session; when an advanced
 * option is on, a background task re-reads the member list later. Exit, AddMember, RefreshMembers
 * and CloseMemberUnit do nothing for a group that is not in the map. A connection interruption
 * disposes the connectors of every session and empties both maps.
 */
using Conferencing.Client;
using GroupChat;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ChatUnits;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Passive.Video;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using SOLTADEX.Passive.Core;
using SOLTADEX.Contracts;



namespace MultiChatGroups
{
    class ChatGroupManager : IChatGroupEntrance
    {
        #region

        /// <summary>
        /// Every chat type other than Audio selects videoGroups in the lookups below.
        /// </summary>
        SafeDictionary<string, ChatSession> audioGroups;
        SafeDictionary<string, ChatSession> videoGroups;
        MeetingClient meetingClient;
        #endregion

        /// <summary>
        /// The chat groups of one meeting client; a lost connection clears them, since the server
        /// drops a user who goes from its rooms.
        /// </summary>
        public ChatGroupManager(MeetingClient meetingClient)
        {
            this.meetingClient = meetingClient;
            this.audioGroups = new SafeDictionary<string, ChatSession>();
            this.videoGroups = new SafeDictionary<string, ChatSession>();
            // Subscribed here and not removed anywhere in this class, so each interruption of this
            // client clears the groups.
            this.meetingClient.ConnectionInterrupted += this.ClearAllGroups;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshMembers(ChatType chatType, string groupId)
        {
            // Waits one second on the calling thread before reading the list; Join runs this on a
            // pool task, so Join itself is not held up.
            Thread.Sleep(1000);
            SafeDictionary<string, ChatSession> groups = chatType == ChatType.Audio ? this.audioGroups : this.videoGroups;
            ChatSession session = groups.Get(groupId);
            // The group may have been exited or cleared during the wait, and then nothing is
            // synced.
            if (session == null)
            {
                return;
            }

            List<string> members = this.meetingClient.GetChatGroupMembers(groupId, chatType);
            session.SyncMembers(members);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearAllGroups(MeetingClient client)
        {
            // Connectors of every session are disposed before the maps are cleared; the server is
            // not sent an exit request here.
            foreach (ChatSession session in this.audioGroups.GetAllReadonly())
            {
                this.DisposeSession(session);
            }

            foreach (ChatSession session in this.videoGroups.GetAllReadonly())
            {
                this.DisposeSession(session);
            }

            this.audioGroups.Clear();
            this.videoGroups.Clear();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisposeSession(ChatSession session)
        {
            // Either connector may be null, for example a unit with no camera connector, so each
            // is checked before Dispose.
            if (session.MyChatUnit.DynamicCameraConnector != null)
            {
                session.MyChatUnit.DynamicCameraConnector.Dispose();
            }

            if (session.MyChatUnit.MicrophoneConnector != null)
            {
                session.MyChatUnit.MicrophoneConnector.Dispose();
            }

            foreach (IChatUnit unit in session.GetOtherMembers())
            {
                if (unit.DynamicCameraConnector != null)
                {
                    unit.DynamicCameraConnector.Dispose();
                }

                if (unit.MicrophoneConnector != null)
                {
                    unit.MicrophoneConnector.Dispose();
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public IChatGroup Join(ChatType chatType, string groupId)
        {
            JoinContext context = new JoinContext();
            context.Owner = this;
            context.GroupType = chatType;
            context.GroupName = groupId;

            SafeDictionary<string, ChatSession> groups = context.GroupType == ChatType.Audio ? this.audioGroups : this.videoGroups;
            // A repeated Join for the same type and id returns the stored session without
            // contacting the server, so its member list is not reloaded.
            if (groups.Contains(context.GroupName))
            {
                return groups.Get(context.GroupName);
            }

            // The member list the server returns at join time seeds the new session, with the
            // local user id passed alongside it.
            List<string> members = this.meetingClient.JoinChatGroup(context.GroupName, context.GroupType);
            ChatSession session = new ChatSession(this.meetingClient.GetLocalUserId(), context.GroupName, context.GroupType, members);
            groups.Add(context.GroupName, session);
            if (AdvancedOptions.GetInstance().RecheckMembersOfChatGroup)
            {
                // ProcessGroup calls RefreshMembers with the captured type and id, so the session
                // is resynced about one second after joining, off the caller's thread.
                Task.Run(new Action(context.ProcessGroup));
            }

            return session;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exit(ChatType chatType, string groupId)
        {
            SafeDictionary<string, ChatSession> groups = chatType == ChatType.Audio ? this.audioGroups : this.videoGroups;
            ChatSession session = groups.Get(groupId);
            if (session == null)
            {
                return;
            }

            // Local links close and the map entry is removed before the server is told, so the
            // session is already shut when the exit request is sent.
            session.CloseAll();
            groups.Remove(groupId);
            this.meetingClient.ExitChatGroup(groupId, chatType);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddMember(string memberId, string groupId, ChatType chatType)
        {
            SafeDictionary<string, ChatSession> groups = chatType == ChatType.Audio ? this.audioGroups : this.videoGroups;
            ChatSession session = groups.Get(groupId);
            if (session == null)
            {
                return;
            }

            session.AddMember(memberId);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseMemberUnit(string memberId, string groupId, ChatType chatType)
        {
            SafeDictionary<string, ChatSession> groups = chatType == ChatType.Audio ? this.audioGroups : this.videoGroups;
            ChatSession session = groups.Get(groupId);
            if (session == null)
            {
                return;
            }

            // The member may be unknown. Its links are closed only if a unit exists, but
            // RemoveMember runs either way.
            IChatUnit unit = session.GetMember(memberId);
            if (unit != null)
            {
                unit.Close();
            }

            // RemoveMember is called even when GetMember returned null.
            session.RemoveMember(memberId);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public IChatUnit CreateChatUnit(string memberId)
        {
            // Always builds a Video unit, so every unit made here gets a camera connector whatever
            // the type of group it is used in.
            return new VideoChatUnit(memberId, ChatType.Video);
        }


        /// <summary>
        /// Carries the join's owner, chat type and group id into the background task started by
        /// Join.
        /// </summary>
        private sealed class JoinContext
        {
            public ChatGroupManager Owner;
            public ChatType GroupType;
            public string GroupName;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ProcessGroup()
            {
                this.Owner.RefreshMembers(this.GroupType, this.GroupName);
            }
        }
    }
}
