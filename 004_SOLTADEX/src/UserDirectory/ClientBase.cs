/*
 * User directory client: callers add and remove parameterless user-event and user-status handlers,
 * look users up by name for ID, level, endpoint and online state, list online users, count users,
 * kick one and refresh.
 */
using System.Collections.Generic;
using System.Net;
using ESBasic;

namespace UserDirectory
{
    interface ClientBase
    {
        void AddUserEventHandler(ESBasic.CbGeneric handler);
        void RemoveUserEventHandler(ESBasic.CbGeneric handler);

        void AddUserStatusHandler(ESBasic.CbGeneric handler);
        void RemoveUserStatusHandler(ESBasic.CbGeneric handler);

        int GetUserId(string username);
        int GetUserLevel(string username);
        IPEndPoint GetServerEndPoint();
        IPEndPoint GetUserEndPoint(string username);
        List<string> GetOnlineUsers();
        bool IsUserOnline(string username);
        /// <summary>
        /// The batch overload returns the online state of each name in a dictionary.
        /// </summary>
        Dictionary<string, bool> IsUserOnline(List<string> usernames);

        int GetUserCount();

        void KickUser(string username);

        void Refresh();
    }
}
