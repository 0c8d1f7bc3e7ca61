namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Represents the state of audio device.
    /// 用于包的结构体封装，故需要用整型，而不能是bool
    /// </summary>
    public struct AudioDeviceState
    {
        /// <summary>
        /// Zero means invalid and any other value means valid, as the two methods below test.
        /// </summary>
        public int MicrophoneValid;
        public int SpeakerValid;
        public bool IsMicrophoneValid()
        {
            return this.MicrophoneValid != 0;
        }
        public bool IsSpeakerValid()
        {
            return this.SpeakerValid != 0;
        }
    }
}
