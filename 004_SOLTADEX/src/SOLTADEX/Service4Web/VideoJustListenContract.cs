/*
 * Holds an owner ID, a multimedia device type and a JustListen flag.
 */
namespace SOLTADEX.Service4Web
{
    public class VideoJustListenContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public bool JustListen { get; set; }
    }
}
