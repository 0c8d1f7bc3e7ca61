/*
 * Checks a login first against a required client-type prefix and then against a pluggable
 * credential verifier. Any rejection returns false with a resource-decoded failure message.
 * Initialize must run before VerifyUser, because it supplies both the verifier and the logger used
 * on the exception path.
 */
using Authentication;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using Resources;
using SOLTADEX.Server;
using System;

namespace App.Authentication
{
    class UserVerifierAdapter : IAuthenticator
    {
        IUserVerifier userVerifier;
        IAgileLogger logger;

        /// <summary>
        /// Returns null for every address, code and user ID.
        /// </summary>
        public string BuildReply(AgileIPE address, int code, string userID)
        {
            return null;
        }

        public void Initialize(IUserVerifier verifier, IUserManager userManager, IAgileLogger agileLogger)
        {
            // A null verifier falls back to DefaultUserVerifier, which accepts any user ID and
            // password.
            userVerifier = verifier ?? new DefaultUserVerifier();
            logger = agileLogger;
        }

        public bool VerifyUser(string clientType, string userID, string password, out string failureCause)
        {
            try
            {
                string prefix = ResourceStringDecoder.DecodeResourceString(6310);
                failureCause = null;
                // The client type is checked before credentials, so an unrecognized client never
                // reaches the verifier; the second prefix test only swaps which message is
                // returned.
                if (!clientType.StartsWith(prefix))
                {
                    failureCause = ResourceStringDecoder.DecodeResourceString(19846);
                    bool otherClient = clientType.StartsWith(ResourceStringDecoder.DecodeResourceString(19886));
                    if (otherClient)
                    {
                        failureCause = ResourceStringDecoder.DecodeResourceString(19898);
                    }
                    return false;
                }
                bool rejected = !userVerifier.VerifyUser(userID, password);
                if (rejected)
                {
                    failureCause = ResourceStringDecoder.DecodeResourceString(19960);
                    return false;
                }
                // Runs only after credentials pass: for this longer prefix the type must contain
                // exactly one '-'. For example, two hyphens split into three parts and fail.
                if (clientType.StartsWith(prefix + ResourceStringDecoder.DecodeResourceString(14076)))
                {
                    string[] parts = clientType.Split('-');
                    bool malformed = !(parts.Length == 2);
                    if (malformed)
                    {
                        failureCause = ResourceStringDecoder.DecodeResourceString(19846);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a null clientType, is logged at high level and
                // reported as a failed login instead of propagating.
                logger.Log(ex, ResourceStringDecoder.DecodeResourceString(20020), ErrorLevel.High);
                failureCause = ResourceStringDecoder.DecodeResourceString(20094);
                return false;
            }
            return true;
        }
    }
}
