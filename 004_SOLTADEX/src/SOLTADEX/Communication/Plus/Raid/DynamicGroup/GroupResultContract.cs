namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// A message contract to report the result of a group request.
    /// </summary>
    public class GroupResultContract
    {
        /// <summary>
        /// The result code.
        /// </summary>
        public int Result { get; set; }
    }
}
