/*
 * Carries the list of user strings returned for a contacts request; the constructor and the
 * UserList property both store the list reference they are given.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 返回聊天室用户
    /// </summary>
    public class ResContactsContract
    {
        #region private members...

        private List<string> userList;

        #region public properties...
        /// <summary>
        /// 列表
        /// </summary>
        public List<string> UserList
        {
            get { return this.userList; }
            set { this.userList = value; }
        }
        #endregion
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="users"></param>
        public ResContactsContract(List<string> users)
        {
            this.userList = new List<string>();
            // Keeps the caller's list itself, not a copy, so a null argument leaves UserList null
            // and later changes through either reference are seen by both.
            this.userList = users;
        }
    }
}
