/*
 * Wraps an IUserManager and passes online-user queries straight to it. It also relays the
 * manager's connect and disconnect notifications as its own UserConnected and UserDisconnected
 * events, keyed by user ID. Initialize must run first, because it stores the manager and
 * subscribes the handlers that every other member relies on.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using ESBasic;
using ESBasic.Collections;

namespace OnlineUsers
{
    internal class OnlineUserTracker : ServerClients.IOnlineUserRegistry
    {       
        private IUserManager userManager;

        /// <summary>
        /// Both events pass the user ID first and always pass null as the second argument.
        /// </summary>
        public event CbGeneric<string, string> UserDisconnected;
        public event CbGeneric<string, string> UserConnected;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OnlineUserTracker()
        {
        }      

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(IUserManager commService)
        {
            // Every query below dereferences userManager, so calling one before Initialize throws
            // a NullReferenceException.
            this.userManager = commService;
            userManager.SomeOneConnected += new ESBasic.CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData>(this.OnSomeOneConnected);
            userManager.SomeOneDisconnected += new ESBasic.CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData, Connections.ConnectionContext>(this.OnSomeOneDisconnected);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSomeOneDisconnected(UserData userData, Connections.ConnectionContext rsInfo)
        {
            // The break makes this loop run at most once, so it acts as an if. With no subscribers
            // nothing is raised, and the connection context is not forwarded.
            while (UserDisconnected != null)
            {
                UserDisconnected(userData.UserID, null);
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSomeOneConnected(UserData userData)
        {
            // Uses the same single-pass guard as the disconnect handler and raises UserConnected
            // with only the user ID.
            while (UserConnected != null)
            {
                UserConnected(userData.UserID, null);
                break;
            }
        }
        // return the user count of current online user
        public int UserCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The count is read from the manager on each access and is not cached here.
                return userManager.UserCount;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsUserOnLine(string userID)
        {
            return userManager.IsUserOnLine(userID);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserData GetUserData(string userID)
        {
            return userManager.GetUserData(userID);
        }

        // returns the user ID
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetOnlineUserList()
        {
            return userManager.GetOnlineUserList();
        }
        // bind userID with peerAddr
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateP2PAddress(string userID, P2PAddress peerAddr)
        {
            userManager.UpdateP2PAddress(userID, peerAddr);
        }      
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> FilterOnlineUsers(IEnumerable<string> userIDList)
        {
            // Null input yields an empty list rather than null.
            List<string> list = new List<string>();
            if (userIDList == null)
            {
                return list;
            }
            // Input order is kept and duplicates pass through: ["a","b","a"] with a and b online
            // gives ["a","b","a"].
            foreach (string userID in userIDList)
            {
                if (userManager.IsUserOnLine(userID))
                {
                    list.Add(userID);
                }
            }
            return list;
        }
    }
}
