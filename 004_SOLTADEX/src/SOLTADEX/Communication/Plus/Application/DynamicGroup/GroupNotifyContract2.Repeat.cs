/*
 * Pairs a whole GroupInformation with one user ID, so a receiver gets the group's member list
 * together with the user the notice concerns. The group object is held by reference, not copied.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupNotifyContract2  //通知群成员某人加入了群，或退出了群，包含GroupInformation
    {
        

        GroupInformation _GroupInformation;
        /// <summary>
        /// 群信息        
        /// </summary>
        public GroupInformation GroupInformation { get => _GroupInformation; set => _GroupInformation = value; }

        string _UserID;
        /// <summary>
        /// 用户ID       
        /// </summary>
        public string UserID { get => _UserID; set => _UserID = value; }

       
    }
}
