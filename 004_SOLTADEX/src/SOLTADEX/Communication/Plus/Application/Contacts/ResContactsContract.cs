/*
 * Wraps a list of user ID strings as a contacts response, filled through the constructor or the
 * settable property.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// UserID集合合约类
    /// </summary>
    public class ResContactsContract
    {
        /// <summary>
        /// UserList stays null when this constructor is used.
        /// </summary>
        public ResContactsContract()
        {
        }

        /// <summary>
        /// 构造一个<see cref="ResContactsContract"/>实例
        /// </summary>
        public ResContactsContract(List<string> users)
        {
            this.UserList= new List<string>();
            // UserList ends up as the caller's own list object, or null when users is null.
            this.UserList = users;
        }
       
        /// <summary>
        /// UserID列表
        /// </summary>
        public List<string> UserList { set; get;}
    }
}
