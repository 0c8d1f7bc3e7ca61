/*
 * Accepts every login: VerifyUser ignores the token, user ID and password, sets an empty failure
 * cause and returns true.
 */
using ESPlus.Application.Basic.Server;

namespace ESFramework.NetCore.EntranceDemo.Server
{
    public class BasicHandler : IBasicHandler
    {
       #region IBasicHandler 成员

        public bool VerifyUser(string systemToken, string userID, string password, out string failureCause)
        {
            failureCause = "";

            return true;
        }

        #endregion
    }
}
