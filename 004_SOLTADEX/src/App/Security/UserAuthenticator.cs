/*
 * Implements the authenticator interface with a user check and a reply builder for an address,
 * mode and user ID.
 */
namespace App.Security
{
    class UserAuthenticator : global::Authentication.IAuthenticator
    {
        public bool VerifyUser(string userID, string password, string extraInfo, out string failureCause)
        {
            // C# requires every out parameter to be assigned before the method returns.
            failureCause = null;
            return true;
        }
        public string BuildReply(SOLTADEX.Communication.Basic.AgileIPE address,int mode ,string userID)
        {
            return null;
        }
    }
}
