/*
 * Keeps per-group meeting state and relays custom messages between group members. Initialize must
 * run first, because it creates the group store and subscribes to three server events. A group
 * record is created when its first member joins, with that member as moderator. When a user
 * disconnects, each group still listing them drops them as desktop sharer and, if they are
 * moderator, turns the whiteboard flag off. Incoming messages are dispatched by type, update the
 * group record where needed, and go to the other members or to one target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GALREDEX.LinuxCore;
using Newtonsoft.Json;
using SOLTADEX.Contracts;
using SOLTADEX.Server;
using ESBasic.ObjectManagement.Managers;

namespace GALREDEX.ServerLinux
{
    class CustomizeInfoHandler
    {
        IMultimediaServer multimediaServer= null;
        /// <summary>
        /// Chat type passed to every member lookup in GetMembers.
        /// </summary>
        private ChatType chatType = (ChatType)1;      

        /// <summary>
        /// Group records keyed by group ID, added only by AddChatGroup.
        /// </summary>
        ObjectManager<string, ChatGroup> chatGroupManager = null;
        /// <summary>
        /// Call once before events arrive, since the handlers read both fields; a second call
        /// replaces the store and subscribes each handler again.
        /// </summary>
        public void Initialize(IMultimediaServer server)
        {
            chatGroupManager = new ObjectManager<string, ChatGroup>();

            multimediaServer = server;
            multimediaServer.CustomizedMessageReceived += new ESBasic.CbGeneric<string, int, byte[], string>(MultimediaServer_CustomizedMessageReceived);
            multimediaServer.UserDisconnected += new ESBasic.CbGeneric<string>(MultimediaServer_UserDisconnected);
            multimediaServer.SomeoneJoinChatGroup += new ESBasic.CbGeneric<ChatType, string, string>(MultimediaServer_SomeoneJoinChatGroup);
        }

        /// <summary>
        /// A record is made only when the joiner is the sole member, so the first arrival becomes
        /// moderator. Example: members [A] after A joins gives ModeratorID A, while [A, B] after B
        /// joins adds nothing.
        /// </summary>
        private void MultimediaServer_SomeoneJoinChatGroup(ChatType chatType, string destID, string groupID)
        {
            List<string> members = GetMembers(groupID);
            if (members.Count == 1 && members.Contains(destID))
            {
                this.AddChatGroup(destID, groupID);
            }
        }

        /// <summary>
        /// ModeratorID is kept, so a returning moderator still holds the role in a group that was
        /// never emptied.
        /// </summary>
        private void MultimediaServer_UserDisconnected(string destID)
        {
            List<ChatGroup> groups = chatGroupManager.GetAll();
            if (groups != null && groups.Any())
            {
                foreach (ChatGroup group in groups)
                {
                    List<string> members = GetMembers(group.ID);
                    GroupExtension extension = group.Extension;
                    if (members != null && members.Contains(destID) && extension != null)
                    {
                        if (extension.DesktopSharedUserID == destID)
                        {
                            extension.DesktopSharedUserID = null;
                        }
                        if (extension.ModeratorID == destID && extension.IsModeratorWhiteBoardNow)
                        {
                            extension.IsModeratorWhiteBoardNow = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// destID is the sender. Each broadcast branch removes the sender from a copied member
        /// list, so nobody receives their own message. Unmatched types are ignored.
        /// </summary>
        private void MultimediaServer_CustomizedMessageReceived(string destID, int chatType, byte[] data, string tag)
        {
            // 群聊
            if (chatType == InformationTypes.BroadcastChat)
            {
                ChatGroup group = chatGroupManager.Get(tag);
                List<string> members = GetMembers(tag);
                members.Remove(destID);
                foreach (string id in members)
                {
                    multimediaServer.SendCustomizedMessage(id, chatType, data, tag);
                }
            }
            // share desktop
            else if (chatType == InformationTypes.BroadcastShareDesk)
            {
                bool flag = BitConverter.ToBoolean(data, 0);
                ChatGroup group = chatGroupManager.Get(tag);
                List<string> members = GetMembers(group.ID);
                members.Remove(destID);
                group.Extension.DesktopSharedUserID = flag ? destID : null;
                // Receivers get the tag as group-sender, so group G1 shared by U7 is sent as
                // G1-U7.
                tag = string.Format("{0}-{1}", tag, destID);
                foreach (string id in members)
                {
                    multimediaServer.SendCustomizedMessage(id, chatType, data, tag);
                }
            }
            // white board
            else if (chatType == InformationTypes.BroadcastWhiteBoard)
            {
                bool flag = BitConverter.ToBoolean(data, 0);
                ChatGroup group = chatGroupManager.Get(tag);
                // Only the moderator may change or broadcast the whiteboard flag. Messages from
                // other members are dropped.
                if (destID == group.Extension.ModeratorID)
                {
                    List<string> members = GetMembers(group.ID);
                    members.Remove(destID);
                    group.Extension.IsModeratorWhiteBoardNow = flag;
                    foreach (string id in members)
                    {
                        multimediaServer.SendCustomizedMessage(id, chatType, data, tag);
                    }
                }
            }
            // video
            else if (chatType == InformationTypes.GetGroupExtension)
            {
                ChatGroup group = chatGroupManager.Get(tag);

                // Replies only to the requester, with the group's extension as UTF-8 JSON.
                string extension = JsonConvert.SerializeObject(group.Extension);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(extension);
                multimediaServer.SendCustomizedMessage(destID, chatType, buffer, tag);
            }
            else if (chatType == InformationTypes.ControlDesktop)
            {
                // The tag arrives as groupID-targetID and is rewritten to groupID-senderID.
                // Example: G1-U2 from U5 goes only to U2, tagged G1-U5.
                string[] infos = tag.Split('-');
                ChatGroup group = chatGroupManager.Get(infos[0]);

                string tag1 = String.Format("{0}-{1}", infos[0], destID);
                multimediaServer.SendCustomizedMessage(infos[1], chatType, data, tag1);
            }
            else if (chatType == InformationTypes.CameraIndexChanged)
            {
                // Gathers the union of members from every group the sender shares with someone
                // else. Except skips IDs already collected, so a user in two such groups is
                // messaged once.
                List<string> members = new List<string>();
                List<ChatGroup> groups = chatGroupManager.GetAll();
                for (int i = 0; i < groups.Count; i++)
                {
                    List<string> ms = GetMembers(groups[i].ID);
                    if (ms.Contains(destID) && ms.Count>1)
                    {
                        members.AddRange(ms.Except(members).ToList());
                    }                   
                }
                members.Remove(destID);
                tag = tag + "-" + destID;
                foreach (string id in members)
                {
                    multimediaServer.SendCustomizedMessage(id, chatType, data, tag);
                }
               
            }
        }

        /// <summary>
        /// Returns a fresh list so callers can remove the sender without touching the server's
        /// list. A null result becomes an empty list.
        /// </summary>
        private List<string> GetMembers(string groupID)
        {
            List<string> copy = multimediaServer.GetMultiChatMembers(this.chatType, groupID);
            List<string> members = new List<string>();
            if (copy != null)
            {
                members = new List<string>(copy);
            }
            return members;
        }


        /// <summary>
        /// New groups start with the joiner as moderator, no desktop sharer and the whiteboard flag
        /// off.
        /// </summary>
        private ChatGroup AddChatGroup(string destID, string groupID)
        {
            GroupExtension extension = new GroupExtension();
            extension.ModeratorID = destID;
            extension.DesktopSharedUserID = null;
            extension.IsModeratorWhiteBoardNow = false;

            ChatGroup group = new ChatGroup(groupID, extension);
            this.chatGroupManager.Add(groupID, group);

            return group;
        }
    }

    /// <summary>
    /// Pairs a group ID with its extension, which the handlers change in place.
    /// </summary>
    class ChatGroup
    {
        internal ChatGroup(string id,GroupExtension extension)
        {
            this.ID = id;
            this.Extension = extension;
        }
        internal string ID { get; set; }
        internal GroupExtension Extension { get; set; }
    }

}
