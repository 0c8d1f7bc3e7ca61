/*
 * Keeps one process-wide object of switches and sizes for audio processing, sockets, buffers, key
 * frame intervals, codecs, threads and GPU use. The static constructor creates that object, and
 * GetInstance hands the same object to every caller in the assembly, so a change made by one
 * caller is seen by all. Most setters store what they are given. JitterBufferSize and
 * EncodedAudioFrameCountInPackage throw ArgumentException for values of zero or below. The two key
 * frame interval setters clamp negative values to zero.
 */
using System;

namespace SOLTADEX.Passive
{
    public class AdvancedOptions
    {
        /// <summary>
        /// This is the only instance. It is assigned once by the static constructor and never
        /// replaced.
        /// </summary>
        private static AdvancedOptions instance;
        /// <summary>
        /// A private constructor means only code inside this class can create an instance, so the
        /// static field stays the one object callers reach.
        /// </summary>
        private AdvancedOptions()
        {
        }

        /// <summary>
        /// The runtime runs a static constructor once, before the type is first used, so the
        /// instance exists before any call to GetInstance.
        /// </summary>
        static AdvancedOptions()
        {
            instance = new AdvancedOptions();
        }

        /// <summary>
        /// This is internal, so only the same assembly can obtain the object, even though its
        /// properties are public.
        /// </summary>
        internal static AdvancedOptions GetInstance() => instance;

        #region field

        /// <summary>
        /// Only videoCodecType has an initializer. Until they are set, every bool here reads false,
        /// every int reads 0, and each enum holds its zero value.
        /// </summary>
        private bool useAEC4Audio;
        private bool useNS4Audio;
        private bool useAGC4Audio;
        private bool useAEQ4Audio;
        private int writeTimeoutInSecs;
        private int socketSendBuffSize;
        private int socketReceiveBuffSize;
        private int jitterBufferSize;
        private int encodedAudioFrameCountInPackage;
        private int maxInterval4CameraKeyFrame;
        private int maxInterval4DesktopKeyFrame;
        private bool useOriginImage4Myself;
        private bool checkCameraStateEveryTime;
        private FrameDisardedMode videoFrameDisardedMode;

        private bool recheckMembersOfChatGroup;
        private int fdPercent4DEQ;
        private bool dontUseAudioDevice;
        private AudioMixedStrategy audioMixedStrategy;

        //v3.7.11
        private AudioCodecType audioCodecType;

        //v3.7.12
        // None sends frames uncompressed (the enum keeps it for storing video): a camera's YUV frames would
        // reach viewers that draw only decoded RGBA frames. H264New is the software codec the factory builds.
        private VideoCodecType videoCodecType = VideoCodecType.H264New;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool videoDecodeSlowFeedbackEnabled;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool useFastScreenCapture;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int minFpsWhenDecodeSlowFeedback;
        #endregion

        //v3.7.9
        public bool OutputOriginDesktopSizeAlways;

        #region property

        /// <summary>
        /// Like most properties here, this is a plain pass-through to its backing field, with no
        /// check and no change notification.
        /// </summary>
        public bool UseAEC4Audio
        {
            get { return useAEC4Audio; }
            set { useAEC4Audio = value; }
        }

        public bool UseNS4Audio
        {
            get { return useNS4Audio; }
            set { useNS4Audio = value; }
        }

        public bool UseAGC4Audio
        {
            get { return useAGC4Audio; }
            set { useAGC4Audio = value; }
        }

        public bool UseAEQ4Audio
        {
            get { return useAEQ4Audio; }
            set { useAEQ4Audio = value; }
        }

        public int WriteTimeoutInSecs
        {
            get { return writeTimeoutInSecs; }
            set { writeTimeoutInSecs = value; }
        }

        public int SocketSendBuffSize
        {
            get { return socketSendBuffSize; }
            set { socketSendBuffSize = value; }
        }

        public int SocketReceiveBuffSize
        {            
            get { return socketReceiveBuffSize; }
            set { socketReceiveBuffSize = value; }
        }

        public int JitterBufferSize
        {
            get { return jitterBufferSize; }
            // The range check runs before the store, so a rejected value leaves the previous size
            // in place. Setting 0 or -1 throws, and the getter still returns the old value.
            set
            {
                //v7.4                
                if (value <= 0)
                    throw new ArgumentException(Resources.ResourceStringDecoder.DecodeResourceString(3450));

                jitterBufferSize = value;
            }
        }
        
        public int EncodedAudioFrameCountInPackage
        {
            get { return encodedAudioFrameCountInPackage; }
            set 
            { 
                // The same rule applies here: values of zero or below throw before assignment, and
                // only positive counts are kept.
                if(value <= 0)
                    throw new ArgumentException(Resources.ResourceStringDecoder.DecodeResourceString(3566));

                encodedAudioFrameCountInPackage = value;
            }
        }

        public int MaxInterval4CameraKeyFrame
        {
            get { return maxInterval4CameraKeyFrame; }
            // Negative values are clamped instead of rejected: -5 stores 0, and 30 stores 30.
            set { maxInterval4CameraKeyFrame = value < 0 ? 0 : value; }
        }

        public int MaxInterval4DesktopKeyFrame
        {
            get { return maxInterval4DesktopKeyFrame; }
            // The clamp matches the camera setting, so a negative desktop interval is stored as 0.
            set {maxInterval4DesktopKeyFrame = value < 0 ? 0 : value; }
        }

        public bool UseOriginImage4Myself
        {
            get { return useOriginImage4Myself; }
            set { useOriginImage4Myself = value; }
        }

        public bool CheckCameraStateEveryTime
        {
            get { return checkCameraStateEveryTime; }
            set { checkCameraStateEveryTime = value; }
        }

        //v3.7.9
        public FrameDisardedMode VideoFrameDisardedMode
        {
            get { return videoFrameDisardedMode; }
            set { videoFrameDisardedMode = value; }
        }

        //v3.7.10
        public bool RecheckMembersOfChatGroup
        {
            get { return recheckMembersOfChatGroup; }
            set { recheckMembersOfChatGroup = value; }
        }

        //v3.7.11
        public int FdPercent4DEQ
        {
            get { return fdPercent4DEQ; }
            // This stores any int, with no range check, even though the name suggests a
            // percentage.
            set { fdPercent4DEQ = value; }
        }

        //v4.1
        public bool DontUseAudioDevice
        {
            get { return dontUseAudioDevice; }
            set { dontUseAudioDevice = value; }
        }

        //v4.1
        public AudioMixedStrategy AudioMixedStrategy
        {
            get { return audioMixedStrategy; }
            set { audioMixedStrategy = value; }
        }

        //v3.7.11
        public AudioCodecType AudioCodecType
        {
            get { return audioCodecType; }
            set { audioCodecType = value; }
        }

        //v3.7.12
        public VideoCodecType VideoCodecType
        {
            get { return videoCodecType; }
            // The setter does not check the value, so any enum value replaces the H264New default.
            set { videoCodecType = value; }
        }

        //v4.0
        public int VideoEncodeThreadCount { get; set; }

        //v4.0
        public int VideoDecodeThreadCount { get; set; }

        //v4.2
        public bool GpuEnabled4EncodeCamera { get; set; }

        //v4.2
        public bool GpuEnabled4EncodeDesktop { get; set; }

        //v4.2
        public bool GpuEnabled4Decode { get; set; }

        //v4.2
        public bool Yuv444First4Desktop { get; set; }

        //v4.2
        public bool AutoAdjustCameraOutputSize { get; set; }

        //v4.2
        public int MaxImageLengthInsertWhiteBoard { get; set; }

        //v5.5
        private bool preferSoftwareEncoding;
        /// <summary>
        /// This flag is read and written through internal methods, not a public property, so only
        /// code in the same assembly can see or change it.
        /// </summary>
        internal bool GetPreferSoftwareEncoding() => preferSoftwareEncoding;
        internal void SetPreferSoftwareEncoding(bool value) => preferSoftwareEncoding = value;

        //v7.4
        public bool VideoDecodeSlowFeedbackEnabled
        {
            get => videoDecodeSlowFeedbackEnabled;
            set => videoDecodeSlowFeedbackEnabled = value;
        }        

        //v7.4
        public int MinFpsWhenDecodeSlowFeedback
        {
            get => minFpsWhenDecodeSlowFeedback;
            // The value is stored as given, with no lower bound.
            set => minFpsWhenDecodeSlowFeedback = value;
        }

        //v7.4
        public bool UseFastScreenCapture { get => useFastScreenCapture; set => useFastScreenCapture = value; }

        #endregion
    }
}
