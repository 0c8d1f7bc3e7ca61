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

namespace App.Multimedia
{
    /// <summary>
    /// The multimedia manager of one user: it logs on through the client engine (DefaultChannel) with
    /// a meeting client as its information handler, and the meeting client calls it back
    /// (IMultimediaBase). The constructor does no I/O: the factory makes it before any logon.
    /// The device members are completed by the device controllers ([Media devices]).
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
        public int MicrophoneDeviceIndex { get; set; }
        public int SpeakerIndex { get; set; }
        public bool OutputAudio { get; set; }
        public int VolumeAmplifyFactor { get; set; }
        public bool Mute { get; set; }
        public bool IsSpeakerWorkWell { get; private set; }
        public AudioInputMode AudioInputMode { get; set; }
        public float SoundcardVolumeCoef { get; set; }
        public event CbGeneric<byte[]> AudioPlayed;
        public event CbGeneric<byte[]> AudioCaptured;
        public event CbGeneric<string, int> MaxVoiceSpeakerNotified;
        public event CbGeneric<List<UserDecibel>> SpeakerVoiceNotified;
        public IVideoCapturerFactory VideoCapturerFactory { get; set; }
        public IVideoCodecFactory VideoCodecFactory { get; set; }
        public int CameraDeviceIndex { get; set; }
        public Size CameraVideoSize { get; set; }
        public int MaxCameraFrameRate { get; set; }
        public int CameraEncodeQuality { get; set; }
        public bool AutoAdjustCameraEncodeQuality { get; set; }
        public bool OutputVideo { get; set; }
        public event CbGeneric<int, int> CameraIndexChanged;
        public int MaxDesktopFrameRate { get; set; }
        public bool OutputDesktop { get; set; }
        public bool AllowControlDesktop { get; set; }
        public int DesktopEncodeQuality { get; set; }
        public int DesktopIndex { get; set; }
        public Rectangle? DesktopRegion { get; set; }
        public float DesktopZoomCoef { get; set; }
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
            this.meetingClient = new MeetingClient(this, this.ChannelMode, this.logger);
            this.channel = new DefaultChannel();
            this.channel.SetLogger(this.logger);
            this.channel.AutoReconnect = this.AutoReconnect;
            this.channel.SecurityLogEnabled = this.SecurityLogEnabled;
            this.channel.SystemToken = this.SystemToken;
            LogonResponse response = this.channel.Initialize(userID, password, serverIP, serverPort, this.meetingClient);
            if (response.LogonResult != LogonResult.Succeed)
            {
                throw new Exception(response.FailureCause);
            }
            this.meetingClient.Initialize(this.channel, userID);
            this.meetingClient.ConnectionInterrupted += c => this.safeTrigger.Action<IPEndPoint>("ConnectionInterrupted", this.ConnectionInterrupted, c.GetConnectionInfo().IPEndPoint);
            this.meetingClient.ConnectionRebuildSucceed += c => this.safeTrigger.Action<IPEndPoint>("ConnectionRebuildSucceed", this.ConnectionRebuildSucceed, c.GetConnectionInfo().IPEndPoint);
            this.chatGroupManager = new ChatGroupManager(this.meetingClient);
            this.ServerIPE = new AgileIPE(serverIP, serverPort);
            this.CurrentUserID = userID;
            this.Available = true;
            this.Working = true;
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

        // TODO [Media devices]: the device controllers answer these (client.md §2.4).
        public ConnectResponseContract HandleConnectRequest(string userID, MultimediaDeviceType deviceType) { throw new NotImplementedException(); }
        public void OnDisconnect(string userID, MultimediaDeviceType deviceType) { throw new NotImplementedException(); }
        public void HandleDeviceCommand(string userID, MultimediaDeviceType deviceType, int commandType, byte[] command) { throw new NotImplementedException(); }
        public byte[] HandleDeviceQuery(string userID, MultimediaDeviceType deviceType, int queryType, byte[] query) { throw new NotImplementedException(); }
        public void ForceIFrame(MultimediaDeviceType deviceType) { throw new NotImplementedException(); }
        public void ChangeCameraDeviceAsyn(int deviceIndex) { throw new NotImplementedException(); }
        public void DisconnectGuest(string guestID, MultimediaDeviceType deviceType, bool notifyGuest) { throw new NotImplementedException(); }
        public void DisconnectGuest(bool notifyGuest) { throw new NotImplementedException(); }
        public List<string> GetGuests(MultimediaDeviceType deviceType) { throw new NotImplementedException(); }
        public bool DeviceIsWorking(MultimediaDeviceType deviceType) { throw new NotImplementedException(); }

        public void Dispose()
        {
            this.Working = false;
            if (this.meetingClient != null)
            {
                this.meetingClient.CloseConnection();
            }
            this.safeTrigger.Action("Disposed", this.Disposed);
        }
    }
}
