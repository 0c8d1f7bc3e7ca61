/*
 * Holds one user ID and a flag saying whether that user should also leave every group on going
 * offline. QuitGroupWhenOffline defaults to false, so it must be set to true explicitly for the
 * timeout and active-disconnect cases.
 */
using Message;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupmateOfflineContract //联系人心跳发出“下线”指令
    {
       

        string _UserID;
        /// <summary>
        /// 用户ID        
        /// </summary>
        public string UserID { get => _UserID; set => _UserID = value; }


        bool _QuitGroupWhenOffline;
        /// <summary>
        /// 退出所有群——当超时退出时与主动断开时设为True
        /// </summary>
        public bool QuitGroupWhenOffline { get => _QuitGroupWhenOffline; set => _QuitGroupWhenOffline = value; }
    }
}
