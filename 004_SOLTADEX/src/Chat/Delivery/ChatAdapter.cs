/*
 * Serves IUserRegistry lookups from two collaborators. Related users come from the RelationIndex,
 * and online users are the broadcast hub's members of the group named by the key. RegisterUser
 * passes the id to the relation index's RemoveItem.
 */
using System.Collections.Generic;
using UserRegistry;
using BroadcastGroups;
using App.Relations;

namespace Chat.Delivery
{
    /// <summary>
    /// 用户查询适配。
    /// </summary>
    internal class ChatAdapter : IUserRegistry
    {
        private IBroadcastHub onlineUserCache;

        private RelationIndex relationIndex;

        public ChatAdapter(IBroadcastHub onlineUserCache, RelationIndex relationIndex)
        {
            this.onlineUserCache = onlineUserCache;
            this.relationIndex = relationIndex;
        }

        public void RegisterUser(string userID)
        {
            this.relationIndex.RemoveItem(userID);
        }

        public List<string> FindUsers(string userID)
        {
            return this.relationIndex.GetRelated(userID, null);
        }

        public List<string> GetOnlineUsers(string key)
        {
            return this.onlineUserCache.GetGroupMembers(key);
        }
    }
}
