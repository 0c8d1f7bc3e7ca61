/*
 * Carries a user's groupmates split into online and offline name lists. It is built either empty
 * or from two supplied lists.
 */
using SOLTADEX.Communication.Plus.Application.Contacts;
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 契约类
    /// </summary>
    public class GroupmatesContract : Groupmates
    {
        /// <summary>
        /// 无参的默认构造方法
        /// </summary>
        public GroupmatesContract() : base() { }

        /// <summary>
        /// 有参的构造方法
        /// </summary>
        public GroupmatesContract(List<string> p_onlineGroupmates, List<string> p_offlineGroupmates)
        {
            // The base parameterless constructor has already run before these assignments.
            this.OnlineGroupmates = p_onlineGroupmates;
            this.OfflineGroupmates = p_offlineGroupmates;
        }
    }
}
