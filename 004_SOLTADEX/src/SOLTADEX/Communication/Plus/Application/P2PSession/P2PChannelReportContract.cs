/*
 * Message body naming one destination user by ID; the ID is null until set.
 */
namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class P2PChannelReportContract
    {
        public string DestUserID { get; set; }
    }
}
