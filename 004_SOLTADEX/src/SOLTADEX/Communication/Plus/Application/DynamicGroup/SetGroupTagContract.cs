namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 设置群标签的协议。
    /// </summary>
    public class SetGroupTagContract
    {
        public SetGroupTagContract()
        {
        }

        public SetGroupTagContract(string groupID, string tag)
        {
            this.GroupID = groupID;
            this.Tag = tag;
        }

        /// <summary>
        /// 群ID。
        /// </summary>
        public string GroupID { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }
    }
}
