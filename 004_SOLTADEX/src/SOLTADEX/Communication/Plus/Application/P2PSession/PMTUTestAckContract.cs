/*
 * Acknowledgement body holding one ushort Pmtu value, so it ranges from 0 to 65535 and is 0 by
 * default.
 */
namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class PMTUTestAckContract
    {
        public PMTUTestAckContract()
        {
        }

        public PMTUTestAckContract(ushort pmtu)
        {
            this.Pmtu = pmtu;
        }

        public ushort Pmtu { get; set; }
    }
}
