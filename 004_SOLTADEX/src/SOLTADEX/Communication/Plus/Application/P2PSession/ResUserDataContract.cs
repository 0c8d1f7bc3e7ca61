using ESBasic.Security;

namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    /// <summary>
    /// 带用户地址的请求合约类
    /// </summary>
    public class ResUserDataContract : UserAddressInfo
    {
        /// <summary>
        /// The empty constructor leaves every address field at the defaults inherited from
        /// UserAddressInfo.
        /// </summary>
        public ResUserDataContract()
        {
        }

        public ResUserDataContract(string userID, SOLTADEX.Communication.Basic.Server.UserManagement.P2PAddress address)
        {
            this.UserID = userID;
            this.P2PAddress = address;
        }
    }
}
