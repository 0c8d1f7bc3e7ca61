namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群组通知协议2，主要用于被拉进某个群组的时候
    /// </summary>
    public class GroupNotifyContract2
    {
        public GroupNotifyContract2()
        {
        }

        public GroupNotifyContract2(GroupInformation groupInformation, string userID)
        {
            this.GroupInformation = groupInformation;
            this.UserID = userID;
        }


        /// <summary>
        ///  群组信息。
        /// </summary>
        public GroupInformation GroupInformation { get; set; }

        /// <summary>
        /// 邀请人
        /// </summary>
        public string UserID { get; set; }
    }
}
