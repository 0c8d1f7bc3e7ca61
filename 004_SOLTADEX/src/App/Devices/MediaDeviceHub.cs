namespace App.Devices
{
    using ClientSessions;
    using ESBasic.ObjectManagement.Managers;
    using InformationHandling;
    using Media.Devices;
    using SOLTADEX;
    using SOLTADEX.Communication.Basic.Server.UserManagement;
    using SOLTADEX.Contracts;
    using SOLTADEX.Passive;
    using SOLTADEX.Passive.Audio;
    using SOLTADEX.Server;
    using SOLTADEX.Server.ExDeviceInput;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Tracks, per device owner, who subscribes to its camera and microphone. Capture starts on the
    /// first subscriber and stops when the last one leaves.
    /// </summary>
    internal class MediaDeviceHub : IContentProcessor, IUserOnlineService
    {
        private ICaptureDeviceGateway captureDeviceGateway;

        private SOLTADEXInfoTypes infoTypes;

        private ObjectManager<string, ClientSession> sessionManager = new ObjectManager<string, ClientSession>();

        private IUserManager userManager;

        private IMediaEngine contactNotifier;

        private MediaSender mediaSender;

        public MediaDeviceHub(SOLTADEXInfoTypes infoTypes, IUserManager userManager, ICaptureDeviceGateway captureDeviceGateway, IMediaEngine contactNotifier, MediaSender mediaSender)
        {
            this.infoTypes = infoTypes;
            this.userManager = userManager;
            this.captureDeviceGateway = captureDeviceGateway;
            this.contactNotifier = contactNotifier;
            this.mediaSender = mediaSender;
            userManager.SomeOneDisconnected += OnUserDisconnected;
            captureDeviceGateway.DeviceLogin += AddSession;
            captureDeviceGateway.DeviceLogout += RemoveSession;
            captureDeviceGateway.CameraDataReceived += SendVideoFrame;
            captureDeviceGateway.MicDataReceived += SendAudioFrames;
        }

        private void SendAudioFrames(string userID, List<byte[]> frames)
        {
            ClientSession session = sessionManager.Get(userID);
            if (session == null)
            {
                return;
            }
            // The frames are serialized once, and the same bytes go to every subscriber of this
            // owner.
            AudioFrameBufferContract obj = new AudioFrameBufferContract
            {
                FrameList = frames
            };
            byte[] data = PropertySerialization.Serializer.GetInstance().Serialize(obj);
            foreach (string item in session.GetMicSubscribers().GetAllReadonly())
            {
                mediaSender.SendAudioFrame(userID, item, data);
            }
        }

        private void SendVideoFrame(string userID, int frameIndex, Size videoSize, byte[] frameData)
        {
            // Frames for an owner with no session are dropped silently.
            ClientSession session = sessionManager.Get(userID);
            if (session != null)
            {
                VideoFrameContract obj = new VideoFrameContract
                {
                    MultimediaDeviceType = MultimediaDeviceType.Camera,
                    FrameIndex = (short)frameIndex,
                    VideoQuality = 15,
                    FrameData = frameData
                };
                byte[] data = PropertySerialization.Serializer.GetInstance().Serialize(obj);
                foreach (string item in session.GetCameraSubscribers().GetAllReadonly())
                {
                    // The flag is true only for frame index zero.
                    mediaSender.SendVideoFrame(MultimediaDeviceType.Camera, userID, item, frameIndex == 0, data);
                }
            }
        }

        /// <summary>
        /// Passing a null owner removes this user as a subscriber of every owner, on both devices.
        /// Owners left with no subscribers get a stop request.
        /// </summary>
        private void OnUserDisconnected(UserData userData, DisconnectReason reason)
        {
            Unsubscribe(userData.UserID, null);
        }

        private void RemoveSession(string userID)
        {
            ClientSession session;
            // The loop body runs at most once. It exits through the break or the return.
            while (true)
            {
                session = sessionManager.Get(userID);
                if (session == null)
                {
                    break;
                }
                // Camera and microphone subscribers are merged so that each is told the owner went
                // offline.
                ESBasic.Collections.SortedArray<string> sortedArray = new ESBasic.Collections.SortedArray<string>(session.GetCameraSubscribers().GetAll());
                sortedArray.Add(session.GetMicSubscribers().GetAll());
                foreach (string item in sortedArray.GetAll())
                {
                    contactNotifier.NotifyContactOffline(item, userID);
                }
                // The session is removed only after notifying, because the subscriber lists are
                // read from it.
                sessionManager.Remove(userID);
                return;
            }
        }

        private void AddSession(string userID, DeviceParas deviceParas)
        {
            ESBasic.ObjectManagement.Managers.ObjectManager<string, ClientSession> manager = sessionManager;
            string key = userID;
            ClientSession session = new ClientSession();
            session.SetDeviceParams(deviceParas);
            manager.Add(key, session);
        }

        /// <summary>
        /// A null owner means every owner with a session. A null device type means both camera and
        /// microphone.
        /// </summary>
        private void Unsubscribe(string subscriberID, string ownerID, MultimediaDeviceType? deviceType = null)
        {
            if (ownerID != null)
            {
                UnsubscribeFrom(subscriberID, ownerID, deviceType);
                return;
            }
            foreach (string key in sessionManager.GetKeyList())
            {
                UnsubscribeFrom(subscriberID, key, deviceType);
            }
        }

        private void UnsubscribeFrom(string subscriberID, string ownerID, MultimediaDeviceType? deviceType)
        {
            if (ownerID == null)
            {
                throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(20396));
            }
            ClientSession session = sessionManager.Get(ownerID);
            if (session == null)
            {
                return;
            }
            if (!deviceType.HasValue || deviceType.Value == MultimediaDeviceType.Camera)
            {
                // The membership check comes first, so a stop is requested only when this call
                // removes the last subscriber. It is never requested for a list that was already
                // empty.
                if (session.GetCameraSubscribers().Contains(subscriberID))
                {
                    session.GetCameraSubscribers().Remove(subscriberID);
                    if (session.GetCameraSubscribers().Count == 0)
                    {
                        captureDeviceGateway.RequestStopCamera(ownerID);
                    }
                }
            }
            if (!deviceType.HasValue || deviceType.Value == MultimediaDeviceType.Microphone)
            {
                if (session.GetMicSubscribers().Contains(subscriberID))
                {
                    session.GetMicSubscribers().Remove(subscriberID);
                    if (session.GetMicSubscribers().Count == 0)
                    {
                        captureDeviceGateway.RequestStopMic(ownerID);
                    }
                }
            }
        }

        public void ProcessInformation(string sourceID, string destID, int informationType, byte[] info) => HandleDeviceDisconnect(sourceID, destID, informationType, info);

        public byte[] ProcessQuery(string sourceID, string destID, int informationType, byte[] query) => HandleDeviceConnect(sourceID, destID, informationType, query);

        public void HandleDeviceDisconnect(string requesterID, string ownerID, int informationType, byte[] info)
        {
            if (ownerID == null)
            {
                return;
            }
            // Connect and disconnect handling for one owner ID is done under this lock.
            lock (ownerID)
            {
                // Messages of any other information type are ignored.
                if (informationType != infoTypes.Disconnect)
                {
                    return;
                }
                ClientSession session = sessionManager.Get(ownerID);
                if (session == null)
                {
                    return;
                }
                // The device type is read from the start of the payload.
                DeviceTypeContract deviceTypeContract = PropertySerialization.Serializer.GetInstance().Deserialize<DeviceTypeContract>(info, 0);
                Unsubscribe(requesterID, ownerID, deviceTypeContract.MultimediaDeviceType);
            }
        }

        /// <summary>
        /// Returns null when the owner is null, the information type is not a connect, or the owner
        /// has no session. Otherwise it returns a serialized response whose result is always
        /// Succeed.
        /// </summary>
        public byte[] HandleDeviceConnect(string requesterID, string ownerID, int informationType, byte[] info)
        {
            if (ownerID == null)
            {
                return null;
            }
            lock (ownerID)
            {
                if (informationType != infoTypes.Connect)
                {
                    return null;
                }
                ClientSession session = sessionManager.Get(ownerID);
                if (session == null)
                {
                    return null;
                }
                DeviceTypeContract deviceTypeContract = PropertySerialization.Serializer.GetInstance().Deserialize<DeviceTypeContract>(info, 0);
                ConnectResponseContract connectResponseContract = new ConnectResponseContract();
                connectResponseContract.Result = ConnectResult.Succeed;
                if (deviceTypeContract.MultimediaDeviceType == MultimediaDeviceType.Camera)
                {
                    // Only camera connects carry a video size in the response.
                    connectResponseContract.VideoSize = session.GetDeviceParams().CameraVideoSize;
                    session.GetCameraSubscribers().Add(requesterID);
                    // A count of one means this requester is the first subscriber, so capture
                    // starts now. Later subscribers reuse the running capture.
                    if (session.GetCameraSubscribers().Count == 1)
                    {
                        captureDeviceGateway.RequestStartCamera(ownerID);
                    }
                }
                else if (deviceTypeContract.MultimediaDeviceType == MultimediaDeviceType.Microphone)
                {
                    session.GetMicSubscribers().Add(requesterID);
                    if (session.GetMicSubscribers().Count == 1)
                    {
                        captureDeviceGateway.RequestStartMic(ownerID);
                    }
                }
                return PropertySerialization.Serializer.GetInstance().Serialize(connectResponseContract);
            }
        }

        public bool IsUserOnline(string userID)
        {
            // A user counts as online if the gateway accepts the invite, even without a session
            // here.
            if (captureDeviceGateway.Invite(userID))
            {
                return true;
            }
            return sessionManager.Contains(userID);
        }
    }
}
