namespace SOLTADEX.Paint
{
    /// <summary>
    /// Carries only a group ID; the reply is a ResponseWorkContract.
    /// </summary>
    public class RequestWorkContract
    {
        private string groupID;

        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }
    }
}
