/*
 * Response body giving an IP as a plain string plus a public port; neither value is parsed or
 * range-checked here.
 */
namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class PublicIPEResponseContract
    {
        public PublicIPEResponseContract()
        {
        }

        public PublicIPEResponseContract(string ip, int publicPort)
        {
            this.IP = ip;
            this.PublicPort = publicPort;
        }

        public string IP { get; set; }

        public int PublicPort { get; set; }
    }
}
