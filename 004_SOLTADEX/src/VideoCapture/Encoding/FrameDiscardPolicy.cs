using SOLTADEX;
using SOLTADEX.Passive;

namespace VideoCapture.Encoding
{
    /// <summary>
    /// What VideoCaptureEncoder asks before it encodes a frame; a frame taken while either answer
    /// is false is dropped.
    /// </summary>
    internal interface CaptureContext
    {
        bool IsActive();

        bool IsVideoWanted();
    }

    /// <summary>
    /// The owner's frames of one device type are dropped while the multimedia manager is not
    /// working, or while the server's authorization does not allow that device.
    /// </summary>
    internal class FrameDiscardPolicy : CaptureContext
    {
        private MultimediaDeviceType deviceType;

        public FrameDiscardPolicy(MultimediaDeviceType deviceType)
        {
            this.deviceType = deviceType;
        }

        public bool IsActive()
        {
            return MultimediaManagerFactory.GetSingleton().Working;
        }

        public bool IsVideoWanted()
        {
            App.Multimedia.MultimediaManager manager = (App.Multimedia.MultimediaManager)MultimediaManagerFactory.GetSingleton();
            return manager.GetConnection(this.deviceType).GetAuthorization().Authorized(this.deviceType);
        }
    }
}
