/*
 * Group member contracts: Groupmates holds online and offline member name lists, and
 * GroupmatesContract fills both through its constructor.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Contacts {
    public class GroupContract
    {
        //群标记名称
        public string GroupID { get; set; }
    }


    /// <summary>
    /// 组队项
    /// </summary>
    public class Groupmates
    {
        //不在线的成员名称（用户名）
        public List<string> OfflineGroupmates { get; set; }
        //在线的成员名称（用户名）
        public List<string> OnlineGroupmates { get; set; }
    }

    public class GroupmatesContract : Groupmates {
        public GroupmatesContract() { }

        /// <summary>
        /// Online comes first; both lists are assigned by reference, without copying.
        /// </summary>
        public GroupmatesContract(List<string> online, List<string> offline)
        {
            this.OnlineGroupmates = online;
            this.OfflineGroupmates = offline;
        }
    }

}
