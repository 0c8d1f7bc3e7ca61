/*
 * Puts a connection manager and a user manager behind one connection-manager interface.
 * SetManagers must be called first: it stores both managers and subscribes to the connection
 * manager's connect and disconnect events, which the facade raises again to its own subscribers.
 * Most queries go straight to the connection manager, and only the online check asks both.
 */
using ESBasic;
using h9mBUkCKSCEAEGC4Fu8;
using pmgaHvCHZxjucPnNI1b;
using UserData = SOLTADEX.Communication.Basic.Server.UserManagement.UserData;

namespace Network.Users
{
    class UserManagerFacade : IConnectionManager
    {
        #region Fields

        IConnectionManager connectionManager;
        IUserManager userManager;
        #endregion

        public event CbGeneric<string, string> UserDisconnected;

        public event CbGeneric<string, string> UserConnected;

        /// <summary>
        /// Until this runs, both fields are null, so every member that reads a manager would throw.
        /// </summary>
        public void SetManagers(IConnectionManager serverDataService, IUserManager clientDataManager)
        {
            #region u [others]

            connectionManager = serverDataService;
            userManager = clientDataManager;

            connectionManager.UserConnected += OnUserConnected;
            connectionManager.UserDisconnected += OnUserDisconnected;


            #endregion
        }

        private void OnUserDisconnected(string a, string b)
        {
            #region u [others]


            // Copying the event to a local first means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = UserDisconnected;
            if (handler != null)
            {
                handler(a, b);
            }
            #endregion
        }

        private void OnUserConnected(string a, string b)
        {
            #region u [others]


            var handler = UserConnected;
            if (handler != null)
            {
                handler(a, b);
            }
            #endregion
        }

        public int UserCount => connectionManager.UserCount;

        public bool IsUserOnLine(string a)
        {
            // A user counts as online if either manager reports it, and the connection manager is
            // asked only when the user manager says no.
            var online = userManager.IsUserOnLine(a);
            if (!online)
            {
                online = connectionManager.IsUserOnLine(a);
            }

            return online;
        }


        public System.Collections.Generic.List<string> GetOnlineUserList()
        {
            return connectionManager.GetOnlineUserList();
        }

        public UserData GetUserData(string a)
        {
            return connectionManager.GetUserData(a);
        }

        public System.Collections.Generic.List<string> FilterOnlineUsers(System.Collections.Generic.IEnumerable<string> a)
        {
            return connectionManager.FilterOnlineUsers(a);
        }

    }
}
