/*
 * Answers online-user lookups from two indexes: contacts come from the keyed index, while session
 * members and user removal go through the relation index.
 */
using System.Collections.Generic;
using SOLTADEX.Contracts;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic.Server;

namespace Chat.Delivery
{
    internal class OnlineUserService : ServiceContracts.IOnlineUserService
    {
        private Indexing.KeyedIndex contactIndex;
        private Indexing.RelationIndex sessionIndex;

        public void RemoveUser(string userID)
        {
            this.sessionIndex.RemoveEverywhere(userID);
        }

        public List<string> GetSessionMembers(string localID)
        {
            // Passes null as the second argument to GetValuesFor and returns its list unchanged.
            return this.sessionIndex.GetValuesFor(localID, null);
        }

        public List<string> GetContacts(string localID)
        {
            return this.contactIndex.GetEntries(localID);
        }
    }
}
