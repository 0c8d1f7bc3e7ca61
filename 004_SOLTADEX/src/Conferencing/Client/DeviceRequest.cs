using SOLTADEX;

namespace Conferencing.Client
{
    /// <summary>
    /// A device connection the meeting client asked for and did not get: the target user, the device
    /// type and the reason code (0: the target terminal failed; otherwise the terminal type does not match).
    /// </summary>
    internal class DeviceRequest
    {
        private MultimediaDeviceType deviceType;
        private int reason;

        public DeviceRequest(string destUserID, MultimediaDeviceType deviceType, int reason)
        {
            this.DestUserID = destUserID;
            this.deviceType = deviceType;
            this.reason = reason;
        }

        public string DestUserID { get; private set; }

        public MultimediaDeviceType GetDeviceType()
        {
            return this.deviceType;
        }

        public int GetReason()
        {
            return this.reason;
        }
    }
}
