/*
 * Answers online-user queries by passing them to the IConnectionManager given to SetUserService,
 * which must be called before any query.
 */
using System.Collections.Generic;
using Localization;
using UserRegistry;

namespace UserListing
{
    /// <summary>
    /// 提供在线用户查询功能的类。
    /// </summary>
    internal class OnlineUserService : IUserRegistry
    {
        private IConnectionManager userService;

        public void SetUserService(IConnectionManager userService)
        {
            this.userService = userService;
        }

        /// <summary>
        /// 列出在线用户。
        /// </summary>
        /// <param name="serviceUserID">调用方的serviceUserID</param>
        /// <returns></returns>
        public List<string> FindUsers(string serviceUserID)
        {
            // The serviceUserID argument is not used; every caller gets the full online list.
            return this.userService.GetOnlineUserList();
        }
        /// <summary>
        /// 获取某个服务器所拥有的用户。
        /// 对于特定的ServiceUserID，返回所有在线用户，否则返回空列表。
        /// </summary>
        /// <param name="serverServiceUserID">特定服务器的ServiceUserID。第三方ServiceUserID</param>
        /// <returns></returns>
        public List<string> GetOnlineUsers(string serverServiceUserID)
        {
            // Only an ID equal to the embedded string looked up by number gets the full online
            // list; any other ID, including null, gets a new empty list.
            if (serverServiceUserID == ResourceCipher.ReadEmbeddedString(22788))
            {
                return this.userService.GetOnlineUserList();
            }
            return new List<string>();
        }

        public void RegisterUser(string serverServiceUserID)
        {
        }
    }
}
