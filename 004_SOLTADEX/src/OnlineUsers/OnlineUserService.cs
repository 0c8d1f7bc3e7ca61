/*
 * Answers IUserRegistry lookups from an injected IUserManager's online-user list, so SetUserSource
 * must be called before any lookup.
 */
namespace OnlineUsers
{
    using System.Collections.Generic;

    using SOLTADEX.Communication.Basic.Server.UserManagement;

    using UserRegistry;
    class OnlineUserService : IUserRegistry
    {
        private IUserManager userManager;

        public void SetUserSource(IUserManager theClient)
        { 
            this.userManager = theClient; 
        }

        public void RegisterUser(string contractID)
        {
            
        }

        public List<string> FindUsers(string channelID)
        {
            // The channel ID is ignored, and each call returns whatever GetOnlineUserList gives.
            return this.userManager.GetOnlineUserList();
        }

        public List<string> GetOnlineUsers(string contractID)
        {
            // Only the contract ID "111" gets the online list; any other value, including null,
            // yields a new empty list.
            if (contractID == "111")
            {
                return this.userManager.GetOnlineUserList();
            }
            return new List<string>();
        }
    }
}
