/*
 * Pairs a group ID string with a ChatType; the parameterless constructor leaves GroupID null until
 * it is assigned.
 */
namespace SOLTADEX.Contracts
{
    public class ChatGroupContract
    {
        public ChatGroupContract()
        {
        }

        public ChatGroupContract(string groupID, ChatType chatType)
        {
            this.GroupID = groupID;
            this.ChatType = chatType;
        }

        public string GroupID { get; set; }

        public ChatType ChatType { get; set; }
    }
}
