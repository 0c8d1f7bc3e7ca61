namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// A message contract to add a member to a group or remove one from it.
    /// </summary>
    public class RecruitOrFireContract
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
