/*
 * Carries a group ID; the parameterless constructor leaves GroupID null.
 */
namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    public class GroupContract
    {
        public GroupContract()
        {
        }

        public GroupContract(string groupID)
        {
            this.GroupID = groupID;
        }

        public string GroupID { get; set; }
    }
}
