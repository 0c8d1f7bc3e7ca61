/*
 * Logon message body that pairs a peer's P2P address with a flag telling whether the server judged
 * the client's IP to be public during this logon.
 */
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class P2PLogonContract
    {
        public P2PLogonContract()
        {
        }

        /// <summary>
        /// Both values are stored as given, with no null or consistency checks.
        /// </summary>
        public P2PLogonContract(P2PAddress p2pAddress, bool isPublicIP)
        {
            this.P2PAddress = p2pAddress;
            this.IsPublicIP = isPublicIP;
        }

        public P2PAddress P2PAddress { get; set; }

        /// <summary>
        /// 当次登陆下，服务器判定客户端的公网IP是否是公网IP
        /// </summary>
        public bool IsPublicIP { get; set; }    
    }
}
