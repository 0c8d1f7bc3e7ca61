/*
 * Satisfies the online-user service with no data: both queries return a new empty list whatever
 * their argument, and Configure ignores its value, so callers get no users and no error.
 */
using System.Collections.Generic;

namespace EmptyProviders
{

    /// <summary>
    /// 定义一个空实现，供对Contacts模块不感兴趣的平台使用
    /// </summary>
    class EmptyUserProvider : ServiceContracts.IOnlineUserService
    {

        #region get List
        /// <summary>
        /// 获取所有在线用户
        /// </summary>
        public List<string> GetOnlineUsers(string key)
        {
            return new List<string>();
        }

        public List<string> GetUsersForKey(string contractName)
        {
            return new List<string>();

        }

        #endregion get List
        #region 外观属性区

        public void Configure(string value)
        {
        }

        #endregion 外观属性区
    }
}
