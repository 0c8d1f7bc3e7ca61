/*
 * Holds an owner ID, Base64 text and an IsIFrame flag as settable data.
 */
namespace SOLTADEX.Service4Web
{
    public class NewFrameReceivedContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public string Base64 { get; set; }

        public bool IsIFrame { get; set; }
    }
}
