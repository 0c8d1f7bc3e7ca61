namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// The attached contract to notify a user that this group was changed.
    /// </summary>
    public class GroupNotifyContract
    {
        /// <summary>
        /// The ID of the group.
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// The ID of the member.
        /// </summary>
        public string MemberID { get; set; }
    }
}
