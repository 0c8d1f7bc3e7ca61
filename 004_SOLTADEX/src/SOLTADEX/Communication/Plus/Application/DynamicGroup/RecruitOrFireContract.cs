/*
 * Carries one pull-in or removal request: a group ID, the IDs of the members being added or
 * removed, and the ID of the user doing it. The serializer makes it with the parameterless
 * constructor and fills the properties.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 拉入或者踢出群组的协议。
    /// </summary>
    public class RecruitOrFireContract
    {
        public RecruitOrFireContract() { }

        /// <summary>
        /// 构造器。
        /// </summary>
        /// <param name="_groupID"></param>
        /// <param name="_members"></param>
        public RecruitOrFireContract(string _groupID, List<string> _members,string _operatorID)
        {
            OperatorID = "";
            GroupID = _groupID;
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show up here.
            Members = _members;
            OperatorID = _operatorID;
        }

        /// <summary>
        /// 群组ID。
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// 成员列表。
        /// </summary>
        public List<string> Members { get; set; }

        /// <summary>
        /// 操作者ID。
        /// </summary>
        public string OperatorID { get; set; }
    }
}
