namespace SOLTADEX.Service4Web 
{
    /// <summary>
    /// 群组成员成员状态变化
    /// </summary>
    public class GroupMemberChangedContract : IBaseContract
    {

        /// <summary>
        /// 组创建者ID
        /// </summary>
        public string GroupID{get;set;}
        /// <summary>
        /// 改变状态的成员ID
        /// </summary>
        public string MemberID { get; set; }
        /// <summary>
        /// 参与还是退出
        /// </summary>
        public bool IsJoin { get; set; }
    }
}
