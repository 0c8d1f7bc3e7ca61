/*
 * Pairs a group ID with one user ID so group members can be told about a single user; both strings
 * stay null until set, since nothing here assigns them.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupNotifyContract //通知成员谁上线了/下线了
    {
      

        string _GroupID;
        /// <summary>
        /// 群ID        
        /// </summary>
        public string GroupID { get => _GroupID; set => _GroupID = value; }

        string _UserID;
        /// <summary>
        /// 用户ID       
        /// </summary>
        public string UserID { get => _UserID; set => _UserID = value; }

    }
}
