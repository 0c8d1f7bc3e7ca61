/*
 * Accepts every user ID and password unchecked, the fallback LoginVerifier uses when given no
 * verifier.
 */
namespace SOLTADEX.Server
{
    public class DefaultUserVerifier : SOLTADEX.Server.IUserVerifier
    {
        #region Interface Implementation
        public bool VerifyUser(string userID, string password)
        {
            return true;
        }
        #endregion
    }
}
