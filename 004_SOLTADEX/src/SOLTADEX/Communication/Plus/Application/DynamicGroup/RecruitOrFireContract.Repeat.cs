/*
 * Describes pulling users into, or removing users from, one group: the group ID, the affected
 * member IDs, and the operator's ID. Unlike the other types here it has no parameterless
 * constructor, so every instance gets all three values from the constructor's arguments; the
 * properties still allow later changes.
 */
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    //拉人or踢人之合约
    public class RecruitOrFireContract
    {
        /// <summary>
        /// 拉人or踢人之合约
        /// </summary>
        /// <param name="_groupID">要操作的群ID</param>
        /// <param name="_members">被拉人or被踢人的成员账户ID列表</param>
        /// <param name="_operatorID">操作人的ID</param>
        public RecruitOrFireContract(string _groupID,List<string> _members, string _operatorID)
        {
            this._OperatorID = "";
            this._GroupID = _groupID;
            // The list is stored by reference, not copied, so the caller's later edits to it
            // change Members.
            this._Members = _members;
            this._OperatorID = _operatorID;
        }



        string _GroupID;
        /// <summary>
        /// 群ID        
        /// </summary>
        public string GroupID { get => _GroupID; set => _GroupID = value; }

        List<string> _Members;
        /// <summary>
        /// 用户Id列表        
        /// </summary>
        public List<string> Members { get => _Members; set => _Members = value; }


        string _OperatorID;//是操作员的id
        /// <summary>
        /// 操作员的ID        
        /// </summary>
        public string OperatorID { get => _OperatorID; set => _OperatorID = value; }
    }
}
