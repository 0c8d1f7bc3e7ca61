namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// A contract to indicate a user.
    /// </summary>
    public class UserContract
    {
        /// <summary>
        /// The ID of the user.
        /// </summary>
        public string UserID { get; set; }
    }
}
