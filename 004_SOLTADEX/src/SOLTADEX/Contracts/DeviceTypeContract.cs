using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Names only a device type and carries no command or payload.
    /// </summary>
    public class DeviceTypeContract
    {
        public MultimediaDeviceType MultimediaDeviceType { get; set; }

    }
}
