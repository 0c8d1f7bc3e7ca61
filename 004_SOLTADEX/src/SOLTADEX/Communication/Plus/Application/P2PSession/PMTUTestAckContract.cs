namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class PMTUTestAckContract
    {
        /// <summary>
        /// ushort keeps the path size between 0 and 65535.
        /// </summary>
        public ushort Pmtu { get; set; }
    }
}
