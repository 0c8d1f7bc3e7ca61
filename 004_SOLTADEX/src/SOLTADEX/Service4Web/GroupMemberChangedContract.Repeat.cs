/*
 * Reports a member change in a group; IsJoin tells whether it was a join.
 */
using SOLTADEX.Contracts;

namespace SOLTADEX.Service4Web
{
    public class GroupMemberChangedContract : IBaseContract
    {
        public string GroupID { get; set; } = null!; 
        public string MemberID { get; set; } = null!; 
        public bool IsJoin { get; set; } 
    }
}
