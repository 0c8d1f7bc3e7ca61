/*
 * Implements IUserRegistry with no data: both lookups return a fresh empty list for any argument,
 * and RegisterUser does nothing.
 */
namespace NullContacts
{
    using System.Collections.Generic;
    using SOLTADEX.Communication.Plus.Application.Contacts;
    using UserRegistry;

    class EmptyContactsProvider : IUserRegistry
    {
        public List<string> FindUsers(string channelID)
        {
            return new List<string>();
        }

        public List<string> GetOnlineUsers(string contractID)
        {
            return new List<string>();
        }

        public void RegisterUser(string contractID)
        {
            
        }
    }
}
