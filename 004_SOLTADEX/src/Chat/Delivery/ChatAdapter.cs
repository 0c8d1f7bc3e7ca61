using System.Collections.Generic;
using UserRegistry;
using Caching;
using App.Relations;

namespace Chat.Delivery
{
    /// <summary>
    /// 用户查询适配。
    /// </summary>
    internal class ChatAdapter : IUserRegistry
    {
        private KeyedValueCache onlineUserCache;

        private RelationIndex relationIndex;

        public void RegisterUser(string userID)
        {
            // Registering a user clears their existing relation entries in the index.
            this.relationIndex.RemoveItem(userID);
        }

        public List<string> FindUsers(string userID)
        {
            // Null is passed as the second argument to GetRelated.
            return this.relationIndex.GetRelated(userID, null);
        }

        public List<string> GetOnlineUsers(string key)
        {
            return this.onlineUserCache.GetValues(key);
        }
    }
}
