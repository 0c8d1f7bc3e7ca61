using ESBasic.Security;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using ESBasic;
using Localization;

namespace UserAuditing
{
    /// <summary>
    /// Writes logon and logoff records for a user to the security log, keyed by user ID and
    /// address.
    /// </summary>
    internal class UserAuditLogger //登入登出日志
    {
        private IUserManager userManager;
        private ESBasic.Loggers.ISecurityLogger securityLogger;

        /// <summary>
        /// Writes to SecurityLog.txt beside the program; each handler is hooked to the user-manager
        /// event of its own signature.
        /// </summary>
        public UserAuditLogger(IUserManager userManager)
        {
            this.userManager = userManager;
            this.securityLogger = new FileAgileLogger(System.AppDomain.CurrentDomain.BaseDirectory + "SecurityLog.txt");
            this.userManager.SomeOneConnected += this.LogLogoutEvent;
            this.userManager.SomeOneDisconnected += this.LogLogonEvent;
        }

        private void LogLogonEvent(UserData user, DisconnectReason logonResult)
        {
            // The logon record includes the result and the logon time, while the logoff record has
            // an empty final field.
            securityLogger.Log(user.UserID, user.Address.ToString(),
                string.Format(ResourceCipher.ReadEmbeddedString(25754), logonResult),
                string.Format(ResourceCipher.ReadEmbeddedString(25790), user.TimeLogon));
        } 

        private void LogLogoutEvent(UserData user)
        {
            securityLogger.Log(user.UserID, user.Address.ToString(), ResourceCipher.ReadEmbeddedString(25820), "");           
        }
    }

}
