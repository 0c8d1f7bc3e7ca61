/*
 * Carries a single group ID string, set through the one-argument constructor or the property,
 * while the parameterless constructor leaves it null.
 */
namespace SOLTADEX.Paint
{
    public class RequestWorkContract
    {
        public RequestWorkContract()
        {
        }

        public RequestWorkContract(string groupID)
        {
            this.GroupID = groupID;
        }

        private string groupID;

        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }
    }
}
