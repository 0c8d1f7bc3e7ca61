/*
 * Holds a user ID, a group ID and a ChatType together; the three-argument constructor fills all of
 * them, while the parameterless one leaves both strings null.
 */
namespace SOLTADEX.Contracts
{
    public class ChatGroupNotifyContract
    {
        public ChatGroupNotifyContract()
        {
        }

        public ChatGroupNotifyContract(string userID, string groupID, ChatType chatType)
        {
            this.UserID = userID;
            this.GroupID = groupID;
            this.ChatType = chatType;
        }

        public string UserID { get; set; }

        public string GroupID { get; set; }

        public ChatType ChatType { get; set; }

    }
}
