/*
 * Writes security-log entries for a user's logon being rejected or accepted. Each entry carries
 * the user's ID, address text, a message and a detail string.
 */
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using JJpBNMUabshSZ8OfgT2;
using Resources;

namespace UserActivity
{
    class UserActivityLogger
    {
       

        private IUserManager userManager = null;

        private ISecurityLogger securityLogger = null;

        private void LogRejected(UserData user, ConnectionContext context)
        {
            // The connection context fills the message format, and the logon time fills the detail
            // format.
            securityLogger.Log(user.UserID, user.Address.ToString(), string.Format(ResourceStringDecoder.DecodeResourceString(25754), context), string.Format(ResourceStringDecoder.DecodeResourceString(25790), user.TimeLogon));
        }

        private void LogAccepted(UserData user)
        {
            // Accepted logons log an empty detail string.
            securityLogger.Log(user.UserID, user.Address.ToString(), ResourceStringDecoder.DecodeResourceString(25820), "");
        }
    }
}
