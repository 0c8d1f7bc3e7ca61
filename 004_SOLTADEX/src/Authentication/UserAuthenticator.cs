/*
 * Implements IAuthenticator with fixed results: user verification, reply building and the enabled
 * and disabled checks each return a constant without reading their arguments.
 */
namespace Authentication
{
    internal class UserAuthenticator : IAuthenticator
    {
        public bool VerifyUser(string systemToken, string userID, string password, out string failureCause)
        {
            failureCause = null;
            return true;
        }

        public string BuildReply(SOLTADEX.Communication.Basic.AgileIPE clientAddress, int tokenType, string userID) => null;

        internal static bool IsEnabled() => true;

        internal static bool IsDisabled() => false;
    }
}
