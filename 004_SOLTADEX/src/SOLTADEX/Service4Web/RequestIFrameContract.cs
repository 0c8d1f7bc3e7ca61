/*
 * Holds an owner ID and a multimedia device type as settable data.
 */
namespace SOLTADEX.Service4Web
{
    public class RequestIFrameContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }
    }
}
