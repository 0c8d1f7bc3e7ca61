namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群组通知协议。
    /// </summary>
    public class GroupNotifyContract
    {
        public GroupNotifyContract()
        {
        }

        public GroupNotifyContract(string groupID, string userID)
        {
            this.GroupID = groupID;
            this.UserID = userID;
        }


        /// <summary>
        ///  群组ID。
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// 群友ID。
        /// </summary>
        public string UserID { get; set; }
    }
}
