namespace SOLTADEX.Server.ExDeviceInput
{
    using System.Drawing;

    /// <summary>
    /// Capture settings stored with an owner's session when that session is added.
    /// </summary>
    public class DeviceParas
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Size cameraVideoSize;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private VideoCodecType videoCodecType;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AudioCodecType audioCodecType;

        /// <summary>
        /// This size is returned to each requester that connects to the owner's camera.
        /// </summary>
        public Size CameraVideoSize
        {
            get
            {
                return cameraVideoSize;
            }
            set
            {
                cameraVideoSize = value;
            }
        }

        public VideoCodecType VideoCodecType
        {
            get
            {
                return videoCodecType;
            }
            set
            {
                videoCodecType = value;
            }
        }

        public AudioCodecType AudioCodecType
        {
            get
            {
                return audioCodecType;
            }
            set
            {
                audioCodecType = value;
            }
        }
    }
}
