/*
 * Answers online-user queries by delegating to an injected user manager. SetUserSource must be
 * called first, since both queries dereference it. Configure ignores its value.
 */
using System.Collections.Generic;

namespace UserProviders
{
    /// <summary>
    /// 通过应用客户端获取在线用户的实现
    /// </summary>
    class OnlineUserProvider : ServiceContracts.IOnlineUserService
    {

        #region 内部变量区

        private SOLTADEX.Communication.Basic.Server.UserManagement.IUserManager appClient;

        #endregion 内部变量区

        #region 构造函数区

        public OnlineUserProvider()
        {
        }

        #endregion 构造函数区

        #region 外观属性区

        public void SetUserSource(SOLTADEX.Communication.Basic.Server.UserManagement.IUserManager appClient)
        {
            this.appClient = appClient;
        }

        public void Configure(string value)
        {

        }

        #region get List
        /// <summary>
        /// 获取所有在线用户
        /// </summary>
        public List<string> GetOnlineUsers(string key)
        {
            // The key argument is not used; every call returns the manager's full online list.
            return appClient.GetOnlineUserList();
        }

        /// <summary>
        ///  获取某类型的在线用户列表
        /// </summary>
        /// <param name="contractName">契约名称，即用户类型描述</param>
        public List<string> GetUsersForKey(string contractName)
        {
            // Only a contract name equal to this one resource string gets the full online list.
            // Any other name, including null, gets a new empty list.
            if (contractName == Resources.ResourceStringDecoder.DecodeResourceString(22788))
                return appClient.GetOnlineUserList();
            else
                return new List<string>();

        }

        #endregion get List
        #endregion 外观属性区    
    }
}
