namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    public class GroupContract
    {
        /// <summary>
        /// GroupID is never checked here and stays null until a caller sets it.
        /// </summary>
        public string GroupID { get; set; }
    }
}
