namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// A message contract that names a group.
    /// </summary>
    public class GroupContract
    {
        /// <summary>
        /// The ID of the group.
        /// </summary>
        public string GroupID { get; set; }
    }
}
