/*
 * Holds a guest ID, a multimedia device type and a NotifyGuest flag as settable data.
 */
namespace SOLTADEX.Service4Web
{
    public class DisconnectGuestContract : IBaseContract
    {
        public string GuestID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public bool NotifyGuest { get; set; }
    }
}
