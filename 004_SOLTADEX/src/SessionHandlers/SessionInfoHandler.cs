/*
 * Records session relations from incoming information messages. A message of type 0 is
 * deserialized from offset 0 as a session-built contract, and its owner and guest IDs are added to
 * the relation index. Notifications and queries are not handled.
 */
using Pjb72xxzr2N1T6RXThx;
using SOLTADEX.Contracts;

namespace SessionHandlers
{
    internal class SessionInfoHandler : IInformationHandler
    {
        private Indexing.RelationIndex relationIndex;

        public void HandleNotification(string token, int query, byte[] cs)
        {
        }
        
        public void HandleInformation(string token, int session, byte[] cs)
        {
            if (session == 0)
            {
                SessionBuiltContract2 SessionBuiltContract = PropertySerialization.Serializer.GetInstance().Deserialize<SessionBuiltContract2>(cs, 0);
                relationIndex.AddRelation(SessionBuiltContract.OwnerUserID, SessionBuiltContract.GuestUserID);
            }
        }

        /// <summary>
        /// Returns null for every query.
        /// </summary>
        public byte[] HandleQuery(string token, int query, byte[] cs)
        {
            return null;
        }        
    }
}
