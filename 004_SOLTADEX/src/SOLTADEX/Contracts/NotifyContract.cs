/*
 * Has the same shape as CommandOrQueryContract but for notifications: a device type, an integer
 * notify type and a byte payload whose array reference is stored without copying.
 */
using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    public class NotifyContract
    {
        public NotifyContract()
        {
        }

        public NotifyContract(MultimediaDeviceType multimediaDeviceType, int notifyType, byte[] content)
        {
            this.MultimediaDeviceType = multimediaDeviceType;
            this.NotifyType = notifyType;
            this.Content = content;
        }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public int NotifyType { get; set; }

        public byte[] Content { get; set; }

    }
}
