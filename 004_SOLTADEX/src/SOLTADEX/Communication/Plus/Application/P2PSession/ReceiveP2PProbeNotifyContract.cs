/*
 * Notification body that pairs a source endpoint with an ending endpoint, both held as AgileIPE
 * values.
 */
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class ReceiveP2PProbeNotifyContract
    {
        public AgileIPE SourceIPEndPoint { get; set; }

        public AgileIPE EndingIPEndPoint { get; set; }
    }
}
