
/*
 * Request body naming the friend whose user data is being asked for; FriendID is stored without
 * checks.
 */
namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class ReqUserDataContract
    {
        public ReqUserDataContract()
        {
        }

        public ReqUserDataContract(string friendID)
        {
            this.FriendID = friendID;
        }

        public string FriendID { get; set; }
    }
}
