using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Local entry point that owns devices, channels and settings for one logged-in user.
    /// </summary>
    public interface IMultimediaManager : IDisposable
    {
        AgileIPE ServerIPE { get; }

        string SystemToken { get; set; }

        string CurrentUserID { get; }

        bool Available { get; }

        bool Working { get; }

        bool AutoReconnect { get; set; }

        IAccessController AccessController { get; set; }

        MultiChat.IChatGroupEntrance ChatGroupEntrance { get; }

        ShortMessages.IAudioMessageController AudioMessageController { get; }

        AdvancedOptions Advanced { get; }

        //--------------Audio-------------------------

        Core.IAudioCapturerFactory AudioCapturerFactory { get; set; }

        /// <summary>
        /// Device index of the microphone used for capture.
        /// </summary>
        int MicrophoneDeviceIndex { get; set; }

        int SpeakerIndex { get; set; }

        bool OutputAudio { get; set; }

        /// <summary>
        /// Gain factor applied to the volume of played audio.
        /// </summary>
        int VolumeAmplifyFactor { get; set; }

        bool Mute { get; set; }

        bool IsSpeakerWorkWell { get; }

        /// <summary>
        /// Picks the capture source; some modes mix in soundcard or external audio.
        /// </summary>
        AudioInputMode AudioInputMode { get; set; }

        /// <summary>
        /// Scales the soundcard audio when it is mixed with the microphone.
        /// </summary>
        float SoundcardVolumeCoef { get; set; }

        event CbGeneric<byte[]> AudioPlayed;

        event CbGeneric<byte[]> AudioCaptured;

        /// <summary>
        /// Reports the user ID and level of the loudest speaker.
        /// </summary>
        event CbGeneric<string, int> MaxVoiceSpeakerNotified;

        event CbGeneric<List<Audio.UserDecibel>> SpeakerVoiceNotified;

        //--------------Video-------------------------

        Core.IVideoCapturerFactory VideoCapturerFactory { get; set; }

        Core.IVideoCodecFactory VideoCodecFactory { get; set; }

        int CameraDeviceIndex { get; set; }

        /// <summary>
        /// The video capturer requires width and height that are multiples of 16.
        /// </summary>
        Size CameraVideoSize { get; set; }

        int MaxCameraFrameRate { get; set; }

        /// <summary>
        /// Works together with AutoAdjustCameraEncodeQuality, which may change the quality at run
        /// time.
        /// </summary>
        int CameraEncodeQuality { get; set; }

        bool AutoAdjustCameraEncodeQuality { get; set; }

        bool OutputVideo { get; set; }

        /// <summary>
        /// The two ints carry the camera index before and after the change.
        /// </summary>
        event CbGeneric<int, int> CameraIndexChanged;

        /// <summary>
        /// Returns before the switch finishes; completion shows up through CameraIndexChanged.
        /// </summary>
        void ChangeCameraDeviceAsyn(int deviceIndex);

        //--------------Desktop-------------------------

        int MaxDesktopFrameRate { get; set; }

        bool OutputDesktop { get; set; }

        bool AllowControlDesktop { get; set; }

        int DesktopEncodeQuality { get; set; }

        int DesktopIndex { get; set; }

        /// <summary>
        /// When null the whole desktop is captured; otherwise only this rectangle is.
        /// </summary>
        Rectangle? DesktopRegion { get; set; }

        /// <summary>
        /// Scale factor applied to the captured desktop before it is sent.
        /// </summary>
        float DesktopZoomCoef { get; set; }

        //--------------WhiteBoard-------------------------

        string CoursewaresRootPath { get; set; }

        WhiteBoard.IImageConverterFactory ImageConverterFactory { get; set; }

        ChannelMode ChannelMode { get; set; }

        /// <summary>
        /// Folder where the log is written.
        /// </summary>
        string SoltadexLogPath { get; set; }

        /// <summary>
        /// The logger can be set here but is read back through GetLogger.
        /// </summary>
        IAgileLogger SoltadexLogger { set; }

        bool SecurityLogEnabled { get; set; }

        event CbGeneric<IPEndPoint> ConnectionInterrupted;

        event CbGeneric<IPEndPoint> ConnectionRebuildSucceed;

        event CbGeneric<string, MultimediaDeviceType> DeviceConnected;

        event CbGeneric<string, MultimediaDeviceType> DeviceDisconnected;

        /// <summary>
        /// Carries the device type, an error code and a message.
        /// </summary>
        event CbGeneric<MultimediaDeviceType, int, string> DeviceErrorOccurred;

        event CbGeneric<IMultimediaConnector, ConnectorDisconnectedType> ConnectorDisconnected;

        event CbGeneric Disposed;

        /// <summary>
        /// Logs in and connects to the server at the given IP and port.
        /// </summary>
        void Initialize(string userID, string password, string serverIP, int serverPort);

        /// <summary>
        /// The dictionary gives chosen device types their own server endpoint.
        /// </summary>
        void Initialize(string userID, string password, string serverIP, int serverPort, Dictionary<MultimediaDeviceType, AgileIPE> deviceChannelDic);

        void DisconnectGuest(string guestID, MultimediaDeviceType deviceType, bool notifyGuest);

        /// <summary>
        /// Disconnects every guest at once, and can notify them.
        /// </summary>
        void DisconnectGuest(bool notifyGuest);

        List<string> GetGuests(MultimediaDeviceType deviceType);

        List<string> GetOwners(MultimediaDeviceType deviceType);

        bool DeviceIsWorking(MultimediaDeviceType deviceType);

        bool IsP2PChannelExist(string destUserID);

        bool IsUserOnline(string userID);

        IAgileLogger GetLogger();

        event CbGeneric<string, int, byte[], string> CustomizedMessageReceived;

        /// <summary>
        /// The message type and tag are for the application; the receiver gets them through
        /// CustomizedMessageReceived.
        /// </summary>
        void SendCustomizedMessage(string targetUserID, int msgType, byte[] msg, string tag);
    }
}
