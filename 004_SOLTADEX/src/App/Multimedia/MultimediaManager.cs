using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using Conferencing.Client;
using MultiChatGroups;
using Soltadex.Client;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Passive.WhiteBoard;
using Audio.Capture;
using InformationHandling;
using AudioCapture;
using DeviceFramework;
using Devices.Audio;
using CameraHost;
using RemoteDesktopHost;
using WhiteBoardGuests;

namespace App.Multimedia
{
    /// <summary>
    /// The multimedia manager of one user: it logs on through the client engine (DefaultChannel) with
    /// a meeting client as its information handler, and the meeting client calls it back
    /// (IMultimediaBase). The constructor does no I/O: the factory makes it before any logon.
    /// After the logon it starts the audio engine, its audio-message controller and this user's device
    /// owners, and hands their callbacks and settings on to them.
    /// </summary>
    internal class MultimediaManager : IMultimediaManager, IMultimediaBase
    {
        private DefaultChannel channel;
        private MeetingClient meetingClient;
        private ChatGroupManager chatGroupManager;
        private IAgileLogger logger;
        private IAgileLogger soltadexLogger;
        private DateTime startTime;
        private EventSafeTrigger safeTrigger = new EventSafeTrigger();

        public MultimediaManager()
        {
            this.Advanced = AdvancedOptions.GetInstance();
            this.AccessController = new DefaultAccessController();
            this.ImageConverterFactory = new EmptyImageConverterFactory();
            this.ChannelMode = ChannelMode.P2PDisabled;
            this.CameraVideoSize = new Size(320, 240);
            this.MaxCameraFrameRate = 15;
            this.MaxDesktopFrameRate = 10;
            this.CameraEncodeQuality = 5;
            this.DesktopEncodeQuality = 5;
            this.DesktopZoomCoef = 1;
            this.SoundcardVolumeCoef = 1;
            this.VolumeAmplifyFactor = 1;
            this.OutputAudio = true;
            this.OutputVideo = true;
            this.OutputDesktop = true;
            this.AllowControlDesktop = true;
        }

        public AgileIPE ServerIPE { get; private set; }
        public string SystemToken { get; set; }
        public string CurrentUserID { get; private set; }
        public bool Available { get; private set; }
        public bool Working { get; private set; }
        public bool AutoReconnect { get; set; }
        public IAccessController AccessController { get; set; }
        public IChatGroupEntrance ChatGroupEntrance { get { return this.chatGroupManager; } }
        public IAudioMessageController AudioMessageController { get; private set; }
        public AdvancedOptions Advanced { get; private set; }
        public IAudioCapturerFactory AudioCapturerFactory { get; set; }
        // The audio settings are kept here until Initialize makes the audio engine, and handed to it after.
        private int microphoneDeviceIndex;
        private int speakerIndex;
        private bool outputAudio;
        private int volumeAmplifyFactor;
        private bool mute;
        private AudioInputMode audioInputMode;
        private float soundcardVolumeCoef;
        private AudioConstants audioEngine;

        public int MicrophoneDeviceIndex
        {
            get { return this.microphoneDeviceIndex; }
            set { this.microphoneDeviceIndex = value; if (this.audioEngine != null) this.audioEngine.MicrophoneDeviceIndex = value; }
        }

        public int SpeakerIndex
        {
            get { return this.speakerIndex; }
            set { this.speakerIndex = value; if (this.audioEngine != null) this.audioEngine.SpeakerIndex = value; }
        }

        public bool OutputAudio
        {
            get { return this.outputAudio; }
            set
            {
                this.outputAudio = value;
                // The microphone's owner also tells its guests; before it starts, the engine keeps the value.
                if (this.microphoneSession != null) this.microphoneSession.OutputAudio = value;
                else if (this.audioEngine != null) this.audioEngine.OutputAudio = value;
            }
        }

        public int VolumeAmplifyFactor
        {
            get { return this.volumeAmplifyFactor; }
            set { this.volumeAmplifyFactor = value; if (this.audioEngine != null) this.audioEngine.GetAudioMixer().Gain = value; }
        }

        public bool Mute
        {
            get { return this.mute; }
            set { this.mute = value; if (this.audioEngine != null) this.audioEngine.Mute = value; }
        }

        public bool IsSpeakerWorkWell
        {
            get { return this.audioEngine != null && this.audioEngine.GetSpeakerValid(); }
        }

        public AudioInputMode AudioInputMode
        {
            get { return this.audioInputMode; }
            set { this.audioInputMode = value; if (this.audioEngine != null) this.audioEngine.SetInputMode(value); }
        }

        public float SoundcardVolumeCoef
        {
            get { return this.soundcardVolumeCoef; }
            set { this.soundcardVolumeCoef = value; if (this.audioEngine != null) this.audioEngine.SetVolumeGain(value); }
        }

        public event CbGeneric<byte[]> AudioPlayed;
        public event CbGeneric<byte[]> AudioCaptured;
        public event CbGeneric<string, int> MaxVoiceSpeakerNotified;
        public event CbGeneric<List<UserDecibel>> SpeakerVoiceNotified;
        public IVideoCapturerFactory VideoCapturerFactory { get; set; }
        public IVideoCodecFactory VideoCodecFactory { get; set; }
        public int CameraDeviceIndex { get; set; }
        public int MaxCameraFrameRate { get; set; }
        public bool AutoAdjustCameraEncodeQuality { get; set; }
        public event CbGeneric<int, int> CameraIndexChanged;
        public int MaxDesktopFrameRate { get; set; }
        public int DesktopIndex { get; set; }
        public Rectangle? DesktopRegion { get; set; }
        public float DesktopZoomCoef { get; set; }

        // The device settings are kept here until Initialize starts the device owners, and handed to them after.
        private Size cameraVideoSize;
        private int cameraEncodeQuality;
        private bool outputVideo;
        private bool outputDesktop;
        private bool allowControlDesktop;
        private int desktopEncodeQuality;
        private CameraController cameraController;
        private MicrophoneSession microphoneSession;
        private DesktopController desktopController;
        private Dictionary<MultimediaDeviceType, IMultimediaDeviceSession> devices = new Dictionary<MultimediaDeviceType, IMultimediaDeviceSession>();

        public Size CameraVideoSize
        {
            get { return this.cameraVideoSize; }
            set { this.cameraVideoSize = value; if (this.cameraController != null) this.cameraController.ChangeVideoSize(value); }
        }

        public int CameraEncodeQuality
        {
            get { return this.cameraEncodeQuality; }
            set { this.cameraEncodeQuality = value; if (this.cameraController != null) this.cameraController.SetDefaultEncodeQuality(value); }
        }

        public bool OutputVideo
        {
            get { return this.outputVideo; }
            set { this.outputVideo = value; if (this.cameraController != null) this.cameraController.OutputVideo = value; }
        }

        public bool OutputDesktop
        {
            get { return this.outputDesktop; }
            set { this.outputDesktop = value; if (this.desktopController != null) this.desktopController.OutputDesktop = value; }
        }

        public bool AllowControlDesktop
        {
            get { return this.allowControlDesktop; }
            set { this.allowControlDesktop = value; if (this.desktopController != null) this.desktopController.SetAllowControl(value); }
        }

        public int DesktopEncodeQuality
        {
            get { return this.desktopEncodeQuality; }
            set { this.desktopEncodeQuality = value; if (this.desktopController != null) this.desktopController.SetFrameRate(value); }
        }

        public string CoursewaresRootPath { get; set; }
        public IImageConverterFactory ImageConverterFactory { get; set; }
        public ChannelMode ChannelMode { get; set; }
        public string SoltadexLogPath { get; set; }
        public IAgileLogger SoltadexLogger { set { this.soltadexLogger = value; } }
        public bool SecurityLogEnabled { get; set; }

        public event CbGeneric<IPEndPoint> ConnectionInterrupted;
        public event CbGeneric<IPEndPoint> ConnectionRebuildSucceed;
        public event CbGeneric<string, MultimediaDeviceType> DeviceConnected;
        public event CbGeneric<string, MultimediaDeviceType> DeviceDisconnected;
        public event CbGeneric<MultimediaDeviceType, int, string> DeviceErrorOccurred;
        public event CbGeneric<IMultimediaConnector, ConnectorDisconnectedType> ConnectorDisconnected;
        public event CbGeneric Disposed;
        public event CbGeneric<string, int, byte[], string> CustomizedMessageReceived;

        public void Initialize(string userID, string password, string serverIP, int serverPort)
        {
            this.Initialize(userID, password, serverIP, serverPort, null);
        }

        /// <summary>
        /// Logs on and wires the meeting client; a refused logon throws with the server's reason.
        /// </summary>
        public void Initialize(string userID, string password, string serverIP, int serverPort, Dictionary<MultimediaDeviceType, AgileIPE> deviceChannelDic)
        {
            this.startTime = DateTime.Now;
            this.logger = this.soltadexLogger ?? (this.SoltadexLogPath != null ? (IAgileLogger)new FileAgileLogger(this.SoltadexLogPath) : new EmptyAgileLogger());
            this.safeTrigger.AgileLogger = this.logger;
            // The meeting client handles the connection's information from the logon on; the manager
            // keeps it, and the channel, only once both are up, so Dispose after a refused logon has
            // nothing to close.
            MeetingClient client = new MeetingClient(this, this.ChannelMode, this.logger);
            DefaultChannel defaultChannel = new DefaultChannel();
            defaultChannel.SetLogger(this.logger);
            defaultChannel.AutoReconnect = this.AutoReconnect;
            defaultChannel.SecurityLogEnabled = this.SecurityLogEnabled;
            defaultChannel.SystemToken = this.SystemToken;
            // The whiteboard's work and the courseware's notices go to the meeting client's own handlers for
            // them, the rest to the meeting client: the first handler that takes a type gets it.
            IConnectionHost host = new CompositeConnectionHost(client.GetUserInfo(), client.GetSession(), client);
            LogonResponse response = defaultChannel.Initialize(userID, password, serverIP, serverPort, host);
            if (response.LogonResult != LogonResult.Succeed)
            {
                throw new Exception(response.FailureCause);
            }
            client.Initialize(defaultChannel, userID);
            this.channel = defaultChannel;
            this.meetingClient = client;
            this.meetingClient.ConnectionInterrupted += c => this.safeTrigger.Action<IPEndPoint>("ConnectionInterrupted", this.ConnectionInterrupted, c.GetConnectionInfo().IPEndPoint);
            this.meetingClient.ConnectionRebuildSucceed += c => this.safeTrigger.Action<IPEndPoint>("ConnectionRebuildSucceed", this.ConnectionRebuildSucceed, c.GetConnectionInfo().IPEndPoint);
            this.chatGroupManager = new ChatGroupManager(this.meetingClient);
            this.StartAudioEngine(userID);
            // No block limit: the interface's comment bounds a recording by an option (Option.MaxDuration) that
            // nothing in the code holds, and nothing else gives one.
            this.AudioMessageController = new AudioCapture.ShortMessageController(AudioSessionManager.Instance(), this.meetingClient, int.MaxValue);
            this.StartDevices(userID);
            this.ServerIPE = new AgileIPE(serverIP, serverPort);
            this.CurrentUserID = userID;
            this.Available = true;
            this.Working = true;
        }

        /// <summary>
        /// The audio engine the microphone connectors play through: 8 kHz mono, the rate its Speex codec and
        /// the device's 20 ms frames are made for. It runs while a connector or a guest of the microphone wants it.
        /// </summary>
        private void StartAudioEngine(string userID)
        {
            AudioSessionManager.Create(userID, this.AudioCapturerFactory, 8000, 1, this.logger);
            AudioConstants engine = AudioSessionManager.Instance().Session();
            engine.MicrophoneDeviceIndex = this.microphoneDeviceIndex;
            engine.SpeakerIndex = this.speakerIndex;
            engine.OutputAudio = this.outputAudio;
            engine.Mute = this.mute;
            engine.SetInputMode(this.audioInputMode);
            engine.SetVolumeGain(this.soundcardVolumeCoef);
            engine.GetAudioMixer().Gain = this.volumeAmplifyFactor;
            engine.AddAudioPacketReadyHandler(data => this.safeTrigger.Action<byte[]>("AudioPlayed", this.AudioPlayed, data));
            engine.AddAudioDataReceivedHandler(data => this.safeTrigger.Action<byte[]>("AudioCaptured", this.AudioCaptured, data));
            engine.AddUserDecibelChangedHandler((user, volume) => this.safeTrigger.Action<string, int>("MaxVoiceSpeakerNotified", this.MaxVoiceSpeakerNotified, user, volume));
            engine.AddDecibelListReadyHandler(list => this.safeTrigger.Action<List<UserDecibel>>("SpeakerVoiceNotified", this.SpeakerVoiceNotified, list));
            this.audioEngine = engine;
        }

        internal MeetingClient GetConnection(MultimediaDeviceType deviceType)
        {
            return this.meetingClient;
        }

        internal DateTime GetStartTime()
        {
            return this.startTime;
        }

        internal void OnConnectorDisconnected(IMultimediaConnector connector, ConnectorDisconnectedType type)
        {
            this.safeTrigger.Action<IMultimediaConnector, ConnectorDisconnectedType>("ConnectorDisconnected", this.ConnectorDisconnected, connector, type);
        }

        public IAgileLogger GetLogger()
        {
            return this.logger;
        }

        public bool IsUserOnline(string userID)
        {
            return this.meetingClient.IsUserOnline2(userID);
        }

        public bool IsP2PChannelExist(string destUserID)
        {
            return this.ChannelMode != ChannelMode.P2PDisabled && this.channel.GetP2PSession().IsP2PChannelExist(destUserID);
        }

        public List<string> GetOwners(MultimediaDeviceType deviceType)
        {
            return this.meetingClient.GetDeviceUsers(deviceType);
        }

        public void SendCustomizedMessage(string targetUserID, int msgType, byte[] msg, string tag)
        {
            this.meetingClient.SendCustomMessage(targetUserID, msgType, msg, tag);
        }

        // ---- IMultimediaBase: what the meeting client hands back ----

        public void HandleCustomMessage(string userID, int messageType, byte[] message, string tag)
        {
            CbGeneric<string, int, byte[], string> handler = this.CustomizedMessageReceived;
            if (handler != null)
            {
                handler(userID, messageType, message, tag);
            }
        }

        public void OnChatGroupMemberJoined(string userID, string groupID, ChatType chatType)
        {
            this.chatGroupManager.AddMember(userID, groupID, chatType);
        }

        public void OnChatGroupMemberExited(string userID, string groupID, ChatType chatType)
        {
            this.chatGroupManager.CloseMemberUnit(userID, groupID, chatType);
        }

        /// <summary>
        /// The owners of this user's camera, microphone and whiteboard, each opened (its viewers' broadcast group made
        /// and joined) before any guest comes. The desktop's owner starts at its first viewer: it reads the screen.
        /// </summary>
        private void StartDevices(string userID)
        {
            this.cameraController = new CameraController(userID, this.meetingClient, this.CameraDeviceIndex, this.cameraVideoSize, this.MaxCameraFrameRate, this.cameraEncodeQuality, this.VideoCapturerFactory, this.VideoCodecFactory, this.logger);
            this.cameraController.OutputVideo = this.outputVideo;
            this.cameraController.DeviceErrorOccurred += this.OnDeviceErrorOccurred;
            this.microphoneSession = new MicrophoneSession(userID, this.meetingClient, AudioSessionManager.Instance());
            this.microphoneSession.DeviceErrorOccurred += this.OnDeviceErrorOccurred;
            foreach (IMultimediaDeviceSession device in new IMultimediaDeviceSession[] { this.cameraController, this.microphoneSession, new WhiteBoardController(this.logger) })
            {
                device.Open();
                this.devices[device.MultimediaDeviceType] = device;
            }
        }

        private void OnDeviceErrorOccurred(MultimediaDeviceType deviceType, int deviceIndex, string error)
        {
            CbGeneric<MultimediaDeviceType, int, string> handler = this.DeviceErrorOccurred;
            if (handler != null)
            {
                handler(deviceType, deviceIndex, error);
            }
        }

        private IMultimediaDeviceSession GetDevice(MultimediaDeviceType deviceType)
        {
            lock (this.devices)
            {
                if (deviceType == MultimediaDeviceType.Desktop && this.desktopController == null && this.meetingClient != null)
                {
                    this.desktopController = new DesktopController(this.CurrentUserID, this.meetingClient, this.VideoCodecFactory, this.MaxDesktopFrameRate, this.desktopEncodeQuality, this.DesktopIndex, this.DesktopRegion, this.DesktopZoomCoef, this.logger);
                    this.desktopController.OutputDesktop = this.outputDesktop;
                    this.desktopController.SetAllowControl(this.allowControlDesktop);
                    this.desktopController.Open();
                    this.devices[MultimediaDeviceType.Desktop] = this.desktopController;
                }
                IMultimediaDeviceSession device;
                return this.devices.TryGetValue(deviceType, out device) ? device : null;
            }
        }

        // ---- The owner side: this user's devices as other users ask for them.

        public ConnectResponseContract HandleConnectRequest(string userID, MultimediaDeviceType deviceType)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            if (device == null)
            {
                return new ConnectResponseContract(ConnectResult.OwnerNotInitialized);
            }
            ConnectResponseContract response = device.RequestConnection(userID);
            if (response.Result == ConnectResult.Succeed)
            {
                device.AddGuest(userID);
                this.safeTrigger.Action<string, MultimediaDeviceType>("DeviceConnected", this.DeviceConnected, userID, deviceType);
            }
            return response;
        }

        public void OnDisconnect(string userID, MultimediaDeviceType deviceType)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            if (device != null && device.HasGuest(userID))
            {
                device.RemoveGuest(userID);
                this.safeTrigger.Action<string, MultimediaDeviceType>("DeviceDisconnected", this.DeviceDisconnected, userID, deviceType);
            }
        }

        public void HandleDeviceCommand(string userID, MultimediaDeviceType deviceType, int commandType, byte[] command)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            if (device != null)
            {
                device.HandleData(userID, commandType, command);
            }
        }

        public byte[] HandleDeviceQuery(string userID, MultimediaDeviceType deviceType, int queryType, byte[] query)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            return device == null ? null : device.ReceiveData(userID, queryType, query);
        }

        public void ForceIFrame(MultimediaDeviceType deviceType)
        {
            if (deviceType == MultimediaDeviceType.Camera && this.cameraController != null)
            {
                this.cameraController.RequestKeyFrame();
            }
            if (deviceType == MultimediaDeviceType.Desktop && this.desktopController != null)
            {
                this.desktopController.RequestRefresh();
            }
        }

        /// <summary>
        /// Switches the camera on a pool thread, tells the camera's guests, then raises CameraIndexChanged(old, new).
        /// </summary>
        public void ChangeCameraDeviceAsyn(int deviceIndex)
        {
            int old = this.CameraDeviceIndex;
            this.CameraDeviceIndex = deviceIndex;
            System.Threading.Tasks.Task.Run(() =>
            {
                if (this.cameraController != null)
                {
                    this.cameraController.SwitchCamera(deviceIndex);
                    this.cameraController.InformGuestsUsStatus(deviceIndex);
                }
                this.safeTrigger.Action<int, int>("CameraIndexChanged", this.CameraIndexChanged, old, deviceIndex);
            });
        }

        public void DisconnectGuest(string guestID, MultimediaDeviceType deviceType, bool notifyGuest)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            if (device == null || !device.HasGuest(guestID))
            {
                return;
            }
            device.RemoveGuest(guestID);
            if (notifyGuest)
            {
                this.meetingClient.HandleDisconnectNotify(guestID, deviceType);
            }
        }

        public void DisconnectGuest(bool notifyGuest)
        {
            List<IMultimediaDeviceSession> all;
            lock (this.devices)
            {
                all = new List<IMultimediaDeviceSession>(this.devices.Values);
            }
            foreach (IMultimediaDeviceSession device in all)
            {
                foreach (string guest in new List<string>(device.GetGuests()))
                {
                    this.DisconnectGuest(guest, device.MultimediaDeviceType, notifyGuest);
                }
            }
        }

        public List<string> GetGuests(MultimediaDeviceType deviceType)
        {
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            return device == null ? new List<string>() : device.GetGuests();
        }

        /// <summary>
        /// The microphone works unless the audio engine saw it fail in the last ten seconds; another device works
        /// while its owner is open.
        /// </summary>
        public bool DeviceIsWorking(MultimediaDeviceType deviceType)
        {
            if (deviceType == MultimediaDeviceType.Microphone)
            {
                return this.audioEngine != null && this.audioEngine.IsDeviceFaultExpired();
            }
            IMultimediaDeviceSession device = this.GetDevice(deviceType);
            return device != null && device.IsOpened();
        }

        public void Dispose()
        {
            this.Working = false;
            lock (this.devices)
            {
                foreach (IMultimediaDeviceSession device in this.devices.Values)
                {
                    device.Dispose();
                }
                this.devices.Clear();
            }
            if (this.audioEngine != null)
            {
                // The engine is the process's one: another manager of this process may have disposed it already.
                AudioSessionManager.Instance()?.Dispose();
                this.audioEngine = null;
            }
            if (this.meetingClient != null)
            {
                this.meetingClient.CloseConnection();
            }
            this.safeTrigger.Action("Disposed", this.Disposed);
        }
    }
}
