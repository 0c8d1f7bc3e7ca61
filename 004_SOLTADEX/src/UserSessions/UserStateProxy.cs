/*
 * Wraps another online-user registry behind the same interface. BindSource must run before any
 * other member, because both fields start unset. It forwards the wrapped registry's connect and
 * disconnect events. Every query except the online check goes straight to the wrapped registry.
 */
using System.Collections.Generic;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace UserSessions
{
    internal class UserStateProxy : ServerClients.IOnlineUserRegistry
    {
        private ServerClients.IOnlineUserRegistry source;
        private IUserManager userManager;

        public event ESBasic.CbGeneric<string, string> UserDisconnected;
        public event ESBasic.CbGeneric<string, string> UserConnected;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="userManager"></param>
        public void BindSource(ServerClients.IOnlineUserRegistry source, IUserManager userManager)
        {
            this.source = source;
            this.userManager = userManager;
            // These subscriptions are what make this proxy raise its own events. Calling
            // BindSource again adds further handlers, so each event would be relayed once per
            // call.
            this.source.UserConnected += new ESBasic.CbGeneric<string, string>(source_UserConnected);
            this.source.UserDisconnected += new ESBasic.CbGeneric<string, string>(source_UserDisconnected);
        }

        void source_UserDisconnected(string arg1, string arg2)
        {
            // Skipping the call when nobody has subscribed avoids invoking a null delegate. Both
            // arguments pass through unchanged.
            if (this.UserDisconnected != null)
            {
                this.UserDisconnected(arg1, arg2);
            }
        }

        void source_UserConnected(string arg1, string arg2)
        {
            if (this.UserConnected != null)
            {
                this.UserConnected(arg1, arg2);
            }
        }

        public int UserCount
        {
            get
            {
                return this.source.UserCount;
            }
        }

        public bool IsUserOnLine(string userAccount)
        {
            // The user manager is asked first, and the wrapped registry is checked only when the
            // manager says offline. For example, manager false and registry true gives true.
            bool online = this.userManager.IsUserOnLine(userAccount);
            if (!online)
            {
                online = this.source.IsUserOnLine(userAccount);
            }
            return online;
        }

        public List<string> GetOnlineUserList()
        {
            return this.source.GetOnlineUserList();
        }

        public UserData GetUserData(string userAccount)
        {
            return this.source.GetUserData(userAccount);
        }

        public List<string> FilterOnlineUsers(IEnumerable<string> idList)
        {
            return this.source.FilterOnlineUsers(idList);
        }
    }
}
