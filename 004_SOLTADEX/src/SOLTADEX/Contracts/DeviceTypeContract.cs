/*
 * Wraps a single MultimediaDeviceType, passed to the constructor or set later; the parameterless
 * constructor leaves the enum's default value.
 */
using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    public class DeviceTypeContract
    {
        public DeviceTypeContract()
        {
        }

        public DeviceTypeContract(MultimediaDeviceType multimediaDeviceType)
        {
            this.MultimediaDeviceType = multimediaDeviceType;
        }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

    }
}
