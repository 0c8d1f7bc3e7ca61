using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Basic;
using App.DynamicGroups;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// The meeting client's broadcast groups (a device's viewers, a whiteboard's members) over the
    /// client's dynamic-group client: the server keeps each group's members and relays a broadcast
    /// to them; the server creates a group on its first join.
    /// </summary>
    internal class BroadcastHub
    {
        private DynamicGroupClient groups;

        public BroadcastHub(DynamicGroupClient groups)
        {
            this.groups = groups;
            this.groups.BroadcastReceived += this.OnBroadcastReceived;
        }

        /// <summary>
        /// A broadcast from another member: the sender, the group, the broadcast type and the content.
        /// </summary>
        public event CbGeneric<string, string, int, byte[]> BroadcastReceived;

        // The group client raises the sender first, then the group (as its message handler hands them on).
        private void OnBroadcastReceived(string sourceUserID, string groupID, int broadcastType, byte[] content, string tag)
        {
            CbGeneric<string, string, int, byte[]> handler = this.BroadcastReceived;
            if (handler != null)
            {
                handler(sourceUserID, groupID, broadcastType, content);
            }
        }

        /// <summary>
        /// A new group has no details yet, so the join that follows fetches them afresh.
        /// </summary>
        public void CreateGroup(string groupID)
        {
            this.groups.ClearGroupCache();
        }

        public void JoinGroup(string groupID)
        {
            this.groups.JoinGroup(groupID);
        }

        public void QuitGroup(string groupID)
        {
            this.groups.QuitGroup(groupID);
        }

        public void AddMember(string groupID, string userID)
        {
            this.groups.RecruitMembers(groupID, new List<string> { userID });
        }

        public void RemoveMember(string groupID, string userID)
        {
            this.groups.FireMembers(groupID, new List<string> { userID });
        }

        public void Broadcast(string groupID, int broadcastType, byte[] content, ActionTypeOnChannelIsBusy action)
        {
            this.groups.Broadcast(groupID, broadcastType, content, null);
        }
    }
}
