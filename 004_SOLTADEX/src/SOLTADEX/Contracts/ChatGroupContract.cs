namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Nothing here validates GroupID, so null or empty values pass through unchanged.
    /// </summary>
    public class ChatGroupContract
    {
        public string GroupID { get; set; }

        public ChatType ChatType { get; set; }
    }
}
