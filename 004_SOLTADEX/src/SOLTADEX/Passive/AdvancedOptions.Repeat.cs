/*
 * Holds one process-wide set of audio, video, socket and codec tuning values, created once by the
 * static constructor and read within the assembly through Instance. Most settings are plain
 * auto-properties with no checks. JitterBufferSize and EncodedAudioFrameCountInPackage reject zero
 * or negative values by throwing, while the two key-frame interval properties clamp negatives to
 * zero.
 */
using System;
using ESBasic;
using ESBasic.Helpers;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// This class store the advanced options of audio and video.
    /// </summary>
    public class AdvancedOptions
    {
        /// <summary>
        /// Assigned only by the static constructor, so Instance returns this same object for the
        /// life of the process.
        /// </summary>
        private static AdvancedOptions instance;

        internal static AdvancedOptions Instance
        {
            get { return instance; }
        }

        public bool UseAEC4Audio { get; set; }

        public bool UseNS4Audio { get; set; }

        public bool UseAGC4Audio { get; set; }

        public bool UseAEQ4Audio { get; set; }

        public int WriteTimeoutInSecs { get; set; }

        public int SocketSendBuffSize { get; set; }

        public int SocketReceiveBuffSize { get; set; }

        private int jitterBufferSize;
        public int JitterBufferSize 
        {
            get { return jitterBufferSize; }
            set 
            {
                // Zero or a negative value throws ArgumentException and keeps the old value; until
                // a setter succeeds, the field reads as 0.
                if (value <= 0)
                {
                    throw new ArgumentException("JitterBufferSize must be a positive integer");
                }
                jitterBufferSize = value;
            }
        }

        private int encodedAudioFrameCountInPackage;
        public int EncodedAudioFrameCountInPackage
        {
            get { return encodedAudioFrameCountInPackage; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("EncodedAudioFrameCountInPackage must be a positive integer");
                }
                encodedAudioFrameCountInPackage = value;
            }
        }

        private int videoFrameIndex_Min4CameraKeyFrame;
        public int MaxInterval4CameraKeyFrame
        {
            get { return videoFrameIndex_Min4CameraKeyFrame; }
            // Negatives are clamped instead of rejected, for example -5 is stored as 0 and 30
            // stays 30.
            set { videoFrameIndex_Min4CameraKeyFrame = value < 0 ? 0 : value; }
        }

        private int videoFrameIndex_Min4DesktopKeyFrame;
        public int MaxInterval4DesktopKeyFrame
        {
            get { return videoFrameIndex_Min4DesktopKeyFrame; }
            set { videoFrameIndex_Min4DesktopKeyFrame = value < 0 ? 0 : value; }
        }

        public bool UseOriginImage4Myself { get; set; }

        public bool CheckCameraStateEveryTime { get; set; }

        public FrameDisardedMode VideoFrameDisardedMode { get; set; }

        public bool RecheckMembersOfChatGroup { get; set; }

        public int FdPercent4DEQ { get; set; } //frame discard percent

        public bool DontUseAudioDevice { get; set; }

        public AudioMixedStrategy AudioMixedStrategy { get; set; }

        public AudioCodecType AudioCodecType { get; set; }

        public VideoCodecType VideoCodecType { get; set; }

        public int VideoEncodeThreadCount { get; set; }

        public int VideoDecodeThreadCount { get; set; }

        public bool GpuEnabled4EncodeCamera { get; set; }

        public bool GpuEnabled4EncodeDesktop { get; set; }

        public bool GpuEnabled4Decode { get; set; }

        public bool Yuv444First4Desktop { get; set; }

        public bool AutoAdjustCameraOutputSize { get; set; }

        public int MaxImageLengthInsertWhiteBoard { get; set; }

        /// <summary>
        /// Starts as false and changes only through SetStoredFlag.
        /// </summary>
        private bool storedFlag;

        internal bool GetStoredFlag()
        {
            return storedFlag;
        }

        internal void SetStoredFlag(bool value)
        {
            storedFlag = value;
        }

        /// <summary>
        /// Declared as a public field rather than a property, so assignments bypass any accessor.
        /// </summary>
        public bool OutputOriginDesktopSizeAlways;

        public bool VideoDecodeSlowFeedbackEnabled { get; set; }

        public int MinFpsWhenDecodeSlowFeedback { get; set; }

        public bool UseFastScreenCapture { get; set; }
        /// <summary>
        /// Runs once before the type's static members are first used, giving every setting its
        /// default value (false, 0 or the zero value of its enum).
        /// </summary>
        static AdvancedOptions()
        {
            instance = new AdvancedOptions();
        }

    }
}
