namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群组协议。
    /// </summary>
    public class GroupContract
    {
        /// <summary>
        /// 构造器。
        /// </summary>
        public GroupContract() { }

        public GroupContract(string groupID)
        {
            this.GroupID = groupID;
        }

        /// <summary>
        /// 群组ID。
        /// </summary>
        public string GroupID { get; set; }
    }
}
