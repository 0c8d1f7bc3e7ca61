using ESBasic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Threading.Engines;
using Messages;
using Messaging;
using Newtonsoft.Json;
using SOLTADEX;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive.RemoteDesktop;
using SOLTADEX.Passive.Video;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using WhiteBoards;

namespace RemoteSession.Bridge
{
    /// <summary>
    /// Engine that turns raw frames from remote cameras and desktops into messages for the web
    /// client, and keeps one connector per owner ID for each device kind. Frames are handed over
    /// through the single PendingFrame slot: event handlers fill it and the cycle in DoDetect
    /// drains it, so at most one decoded frame waits at any time.
    /// </summary>
    class ConnectorBridge : BaseCycleEngine
    {
        /// <summary>
        /// Shared between connector event threads, which write it, and the engine thread, which
        /// reads and clears it. It is volatile so each side sees the other's latest reference. Null
        /// means the slot is free.
        /// </summary>
        public volatile PopupMessage PendingFrame;
        string localID;
        IPEndPoint remoteEndPoint;
        IImageConverterFactory imageConverterFactory;
        ObjectManager<string, DynamicCameraConnector> cameraConnectors;
        ObjectManager<string, MicrophoneConnector> microphoneConnectors;
        ObjectManager<string, DynamicDesktopConnector> desktopConnectors;
        ObjectManager<string, DynamicWhiteBoardConnector> whiteBoardConnectors;
        IAgileLogger logger;
        JsMessenger messenger;
        static ConnectorBridge instance;
        /// <summary>
        /// Raised when a frame arrives while PendingFrame is still occupied, so that frame is not
        /// queued. Subscribers learn which owner lost a frame.
        /// </summary>
        CbGeneric<string, MultimediaDeviceType> deviceFrameReceived;

        /// <summary>
        /// Lock-free subscribe. The combined delegate is published only if the field still holds
        /// the value it was built from. Otherwise the loop retries with the newer value, so
        /// concurrent adds never drop a handler.
        /// </summary>
        public void AddDeviceFrameReceived(CbGeneric<string, MultimediaDeviceType> handler)
        {
            CbGeneric<string, MultimediaDeviceType> current = this.deviceFrameReceived;
            CbGeneric<string, MultimediaDeviceType> previous;
            do
            {
                previous = current;
                CbGeneric<string, MultimediaDeviceType> combined = (CbGeneric<string, MultimediaDeviceType>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.deviceFrameReceived, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Lock-free unsubscribe, mirroring AddDeviceFrameReceived. Removing a handler that was
        /// never added leaves the list unchanged, and the exchange still succeeds.
        /// </summary>
        public void RemoveDeviceFrameReceived(CbGeneric<string, MultimediaDeviceType> handler)
        {
            CbGeneric<string, MultimediaDeviceType> current = this.deviceFrameReceived;
            CbGeneric<string, MultimediaDeviceType> previous;
            do
            {
                previous = current;
                CbGeneric<string, MultimediaDeviceType> remaining = (CbGeneric<string, MultimediaDeviceType>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.deviceFrameReceived, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Lazily creates the shared instance on first call. The check and the assignment are not
        /// atomic, so two first callers can each construct one, and only the last assignment is
        /// kept.
        /// </summary>
        public static ConnectorBridge GetInstance()
        {
            while (true)
            {
                if (instance == null)
                {
                    instance = new ConnectorBridge();
                    continue;
                }
                return instance;
            }
        }

        public void StopEngine()
        {
            base.Stop();
        }

        /// <summary>
        /// Must run before any connection is opened: every handler sends through messenger to
        /// remoteEndPoint, and the connector managers are used by all public methods. It also
        /// clears any stale frame and starts the cycle engine.
        /// </summary>
        public void Initialize(JsMessenger messenger, IAgileLogger logger, IPEndPoint remoteEndPoint, string localID, IImageConverterFactory imageConverterFactory)
        {
            this.messenger = messenger;
            this.logger = logger;
            this.remoteEndPoint = remoteEndPoint;
            this.localID = localID;
            this.imageConverterFactory = imageConverterFactory;
            this.PendingFrame = null;
            this.Start();
        }

        /// <summary>
        /// One engine cycle. An empty slot sleeps 10 ms and returns true, so polling continues
        /// without spinning. A full slot is rendered to an ARGB32 image, encoded as Base64 and sent
        /// under the frame's own message type.
        /// </summary>
        protected override bool DoDetect()
        {
            if (this.PendingFrame == null)
            {
                Thread.Sleep(10);
                return true;
            }
            SoltadexImage image = null;
            try
            {
                // Reads the volatile field once, so the rest of the cycle works on a single frame
                // even if handlers run meanwhile. Handlers only write while the slot is null, so
                // it cannot be replaced before it is cleared below.
                PopupMessage frame = this.PendingFrame;
                IPaintHelper helper = GlobalUtil.UiDispatcher;
                byte[] b = frame.GetPayload();
                Size t = frame.GetSize();
                int width = t.Width;
                t = frame.GetSize();
                // The payload is taken as 32-bit ARGB pixels, so it should hold Width * Height * 4
                // bytes. For example, 640x480 needs 1,228,800 bytes.
                image = helper.ConstructARGB32Bitmap(b, width, t.Height);
                // Desktop frames are tagged with this type. Only they carry a cursor anchor, which
                // is drawn onto the image before encoding.
                if (frame.MessageType == 0x2b)
                {
                    Point? anchor = frame.GetAnchor();
                    if (anchor.HasValue)
                    {
                        GlobalUtil.UiDispatcher.DrawMouseCursorOnImage(image, anchor.Value);
                    }
                }
                string str = GlobalUtil.UiDispatcher.ConvertImageToBase64String(image);
                // An empty encoding sends nothing, but the slot is still freed so the next frame
                // can be taken.
                if (string.IsNullOrEmpty(str))
                {
                    this.PendingFrame = null;
                    return true;
                }
                NewFrameReceivedContract body = new NewFrameReceivedContract();
                body.OwnerID = frame.GetText();
                body.Base64 = str;
                this.messenger.SendContract(this.remoteEndPoint, frame.MessageType, body);
                // Clearing the slot last lets handlers accept the next frame only after this one
                // has been sent.
                this.PendingFrame = null;
            }
            catch (Exception exception)
            {
                this.PendingFrame = null;
                this.logger.Log(exception, "DoDetect", ErrorLevel.Standard);
            }
            finally
            {
                if (image != null)
                {
                    GlobalUtil.UiDispatcher.DiposeImage(image);
                }
            }
            return true;
        }

        /// <summary>
        /// Disconnects every connector of every kind before emptying the managers, then stops frame
        /// processing. The connectors are not disposed here.
        /// </summary>
        public void DisconnectAll()
        {
            foreach (MicrophoneConnector connector in this.microphoneConnectors.GetAll())
            {
                connector.Disconnect();
            }
            foreach (DynamicCameraConnector connector2 in this.cameraConnectors.GetAll())
            {
                connector2.Disconnect();
            }
            foreach (DynamicDesktopConnector connector3 in this.desktopConnectors.GetAll())
            {
                connector3.Disconnect();
            }
            foreach (DynamicWhiteBoardConnector connector4 in this.whiteBoardConnectors.GetAll())
            {
                connector4.Disconnect();
            }
            this.cameraConnectors.Clear();
            this.microphoneConnectors.Clear();
            this.desktopConnectors.Clear();
            this.whiteBoardConnectors.Clear();
            this.StopEngine();
            GC.Collect();
        }

        /// <summary>
        /// When auto-reconnect is off globally, all connectors are dropped without being
        /// disconnected and the engine is stopped. Otherwise only connectors that will not
        /// reconnect themselves are removed, and the engine keeps running.
        /// </summary>
        public void RemoveNonAutoReconnectConnectors()
        {
            if (!MultimediaManagerFactory.GetSingleton().AutoReconnect)
            {
                this.cameraConnectors.Clear();
                this.microphoneConnectors.Clear();
                this.desktopConnectors.Clear();
                this.whiteBoardConnectors.Clear();
                this.StopEngine();
                return;
            }
            // Each loop removes entries from the manager while walking the result of GetAll.
            foreach (MicrophoneConnector connector in this.microphoneConnectors.GetAll())
            {
                if (!connector.AutoReconnect)
                {
                    this.microphoneConnectors.Remove(connector.OwnerID);
                }
            }
            foreach (DynamicCameraConnector connector2 in this.cameraConnectors.GetAll())
            {
                if (!connector2.AutoReconnect)
                {
                    this.cameraConnectors.Remove(connector2.OwnerID);
                }
            }
            foreach (DynamicDesktopConnector connector3 in this.desktopConnectors.GetAll())
            {
                if (!connector3.AutoReconnect)
                {
                    this.desktopConnectors.Remove(connector3.OwnerID);
                }
            }
            foreach (DynamicWhiteBoardConnector connector4 in this.whiteBoardConnectors.GetAll())
            {
                if (!connector4.AutoReconnect)
                {
                    this.whiteBoardConnectors.Remove(connector4.OwnerID);
                }
            }
            GC.Collect();
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            return this.remoteEndPoint;
        }

        /// <summary>
        /// Client is told that a connector began reconnecting on its own. Start, failure and
        /// success use message types 100, 0x65 and 0x66 for every device kind, and the device type
        /// in the body tells them apart.
        /// </summary>
        void SendAutoReconnectStart(string ownerID, MultimediaDeviceType deviceType)
        {
            ConnectorAutoReconnectStartContract body = new ConnectorAutoReconnectStartContract(ownerID, deviceType);
            this.messenger.SendContract(this.remoteEndPoint, 100, body);
        }

        void SendAutoReconnectFailed(string ownerID, MultimediaDeviceType deviceType, ConnectResult result)
        {
            ConnectorAutoReconnectFailedContract body = new ConnectorAutoReconnectFailedContract(ownerID, deviceType, result);
            this.messenger.SendContract(this.remoteEndPoint, 0x65, body);
        }

        public void SendAutoReconnectSucceed(string ownerID, MultimediaDeviceType deviceType)
        {
            ConnectorAutoReconnectSucceedContract body = new ConnectorAutoReconnectSucceedContract(ownerID, deviceType);
            this.messenger.SendContract(this.remoteEndPoint, 0x66, body);
        }

        public DynamicCameraConnector GetCameraConnector(string ownerID)
        {
            return this.cameraConnectors.Get(ownerID);
        }

        /// <summary>
        /// Switches an existing camera or desktop connector between decoded and encoded delivery.
        /// The handler for the mode being left is detached and the handler for the new mode is
        /// attached in its place. Device kinds other than camera or desktop are ignored.
        /// </summary>
        public void UpdateJustListen(string ownerID, MultimediaDeviceType deviceType, bool justListen)
        {
            VideoConnector connector;
            if (deviceType == MultimediaDeviceType.Camera)
            {
                connector = this.cameraConnectors.Get(ownerID);
                if (connector == null)
                {
                    return;
                }
                connector.JustListen = justListen;
                if (justListen)
                {
                    connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                    connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                    connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                }
                else
                {
                    connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                    connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                    connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                }
            }
            else if (deviceType == MultimediaDeviceType.Desktop)
            {
                connector = this.desktopConnectors.Get(ownerID);
                if (connector == null)
                {
                    return;
                }
                connector.JustListen = justListen;
                if (justListen)
                {
                    connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                    connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameEncodedReceived);
                    connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameEncodedReceived);
                }
                else
                {
                    connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameEncodedReceived);
                    connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                    connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous camera connection. A second call for an ID already present does
        /// nothing. The connector is registered before BeginConnect, so ConnectEnded and the other
        /// handlers can find it by ID.
        /// </summary>
        public void BeginConnectCamera(string destID, bool justListen)
        {
            try
            {
                DynamicCameraConnector connector;
                if (this.cameraConnectors.Contains(destID))
                {
                    return;
                }
                connector = new DynamicCameraConnector();
                connector.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(this.CameraConnector_Disconnected);
                connector.AutoReconnectStart += new CbGeneric<string>(this.OnCameraAutoReconnectStart);
                connector.AutoReconnectFailed += new CbGeneric<string, ConnectResult>(this.OnCameraAutoReconnectFailed);
                connector.AutoReconnectSucceed += new CbGeneric<string>(this.OnCameraAutoReconnectSucceed);
                connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.DynamicCameraConnector_ConnectEnded);
                connector.JustListen = justListen;
                // Exactly one frame path is wired. Decoded frames go through PendingFrame and
                // DoDetect; encoded frames are forwarded directly as Base64.
                if (!justListen)
                {
                    connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                }
                else
                {
                    connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                }
                connector.OwnerOutputChanged += new CbGeneric<string>(this.CameraConnector_OwnerOutputChanged);
                connector.OwnerVideoSizeChanged += new CbGeneric<string, Size>(this.CameraConnector_OwnerVideoSizeChanged);
                this.cameraConnectors.Add(destID, connector);
                connector.BeginConnect(destID);
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "BeginConnectCamera", ErrorLevel.Standard);
            }
        }

        void OnCameraAutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, MultimediaDeviceType.Camera);
        }

        /// <summary>
        /// A failed automatic reconnect is final, so the entry is dropped and a later
        /// BeginConnectCamera can start fresh.
        /// </summary>
        void OnCameraAutoReconnectFailed(string ownerID, ConnectResult result)
        {
            this.SendAutoReconnectFailed(ownerID, MultimediaDeviceType.Camera, result);
            this.cameraConnectors.Remove(ownerID);
        }

        void OnCameraAutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, MultimediaDeviceType.Camera);
        }

        /// <summary>
        /// The entry is removed before disconnecting, so the Disconnected handler finds no
        /// connector and does not keep it around for auto-reconnect.
        /// </summary>
        public void DisposeCameraConnector(string ownerID)
        {
            DynamicCameraConnector connector = this.cameraConnectors.Get(ownerID);
            if (connector != null)
            {
                this.cameraConnectors.Remove(ownerID);
                connector.Disconnect();
                connector.Dispose();
            }
        }

        /// <summary>
        /// Byte 4 is read as an H.264 NAL header after a 4-byte start code, and the low 5 bits give
        /// the unit type. Types 5 (IDR slice), 7 (SPS) and 8 (PPS) mark a frame the client can
        /// start decoding from. For example, 0x65 &amp; 0x1F = 5. Data shorter than 5 bytes throws
        /// here.
        /// </summary>
        void CameraConnector_NewFrameEncodedReceived(string ownerID, byte[] data)
        {
            int num = data[4] & 0x1f;
            bool isIFrame = (num == 5) || (num == 7);
            if (!isIFrame)
            {
                isIFrame = num == 8;
            }
            NewFrameReceivedContract body = new NewFrameReceivedContract();
            body.Base64 = Convert.ToBase64String(data);
            body.OwnerID = ownerID;
            body.IsIFrame = isIFrame;
            this.messenger.SendContract(this.remoteEndPoint, 0x21, body);
        }

        /// <summary>
        /// Frame handler for decoded camera frames. A frame is kept only if the slot is free. If a
        /// frame is already waiting, this one is dropped and subscribers are notified instead.
        /// Checking and then setting the slot is not atomic across connectors, so one of two
        /// simultaneous frames may be lost.
        /// </summary>
        void DynamicCameraConnector_NewFrameReceived(string ownerID, byte[] data)
        {
            try
            {
                Size input;
                if (this.PendingFrame != null)
                {
                    if (this.deviceFrameReceived != null)
                    {
                        this.deviceFrameReceived(ownerID, MultimediaDeviceType.Camera);
                    }
                }
                else
                {
                    // The current video size is stored with the pixels so DoDetect can size the
                    // bitmap. Get returns null if the connector was removed meanwhile, and the
                    // catch below logs the resulting exception.
                    input = this.cameraConnectors.Get(ownerID).VideoSize;
                    PopupMessage frame = new PopupMessage { MessageType = 0x21 };
                    frame.SetPayload(data);
                    frame.SetSize(input);
                    frame.SetText(ownerID);
                    this.PendingFrame = frame;
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "DynamicCameraConnector_NewFrameReceived", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// The client always hears about the disconnect. The entry is kept only while the connector
        /// will reconnect itself, so the later reconnect events still find it.
        /// </summary>
        void CameraConnector_Disconnected(string ownerID, ConnectorDisconnectedType disconnectedType)
        {
            ConnectorDisconnectEventContract body = new ConnectorDisconnectEventContract(ownerID, MultimediaDeviceType.Camera, disconnectedType);
            this.messenger.SendContract(this.remoteEndPoint, 0x25, body);
            DynamicCameraConnector connector = this.cameraConnectors.Get(ownerID);
            if ((connector != null) && connector.AutoReconnect)
            {
                return;
            }
            this.cameraConnectors.Remove(ownerID);
        }

        /// <summary>
        /// Reports the connect result under 0x1f. On success it follows with the initial size and
        /// output state, so the client can set up the view before frames arrive. On failure the
        /// entry is removed so the ID can be connected again.
        /// </summary>
        void DynamicCameraConnector_ConnectEnded(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult body = new BaseResult();
                body.ResultCode = (int)connectResult;
                body.FailCause = EnumDescription.GetFieldText(connectResult);
                body.OwnerID = ownerID;
                this.messenger.SendContract(this.remoteEndPoint, 0x1f, body);
                if (connectResult == ConnectResult.Success)
                {
                    DynamicCameraConnector connector = this.cameraConnectors.Get(ownerID);
                    Size videoSize = connector.VideoSize;
                    // A camera always reports one source, so the count argument is 1.
                    SizeChangedContract contract2 = new SizeChangedContract(ownerID, videoSize, 1);
                    this.messenger.SendContract(this.remoteEndPoint, 0x23, contract2);
                    OwnerOutputChangedContract contract3 = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messenger.SendContract(this.remoteEndPoint, 0x24, contract3);
                }
                else
                {
                    this.cameraConnectors.Remove(ownerID);
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "DynamicCameraConnector_ConnectEnded", ErrorLevel.Standard);
            }
        }

        void CameraConnector_OwnerVideoSizeChanged(string ownerID, Size size)
        {
            SizeChangedContract body = new SizeChangedContract(ownerID, size, 1);
            this.messenger.SendContract(this.remoteEndPoint, 0x23, body);
        }

        void CameraConnector_OwnerOutputChanged(string ownerID)
        {
            DynamicCameraConnector connector = this.cameraConnectors.Get(ownerID);
            OwnerOutputChangedContract body = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messenger.SendContract(this.remoteEndPoint, 0x24, body);
        }

        public MicrophoneConnector GetMicrophoneConnector(string ownerID)
        {
            return this.microphoneConnectors.Get(ownerID);
        }

        /// <summary>
        /// Same registration order as the camera: the connector is added before BeginConnect so its
        /// callbacks can find it. Audio data is subscribed, but its handler does nothing with it.
        /// </summary>
        public void BeginConnectMicrophone(string destID)
        {
            try
            {
                MicrophoneConnector connector;
                if (this.microphoneConnectors.Contains(destID))
                {
                    return;
                }
                connector = new MicrophoneConnector();
                connector.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(this.MicrophoneConnector_Disconnected);
                connector.AutoReconnectStart += new CbGeneric<string>(this.OnMicrophoneAutoReconnectStart);
                connector.AutoReconnectFailed += new CbGeneric<string, ConnectResult>(this.OnMicrophoneAutoReconnectFailed);
                connector.AutoReconnectSucceed += new CbGeneric<string>(this.OnMicrophoneAutoReconnectSucceed);
                connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.MicrophoneConnector_ConnectEnded2);
                connector.OwnerOutputChanged += new CbGeneric<string>(this.MicrophoneConnector_OwnerOutputChanged);
                connector.AudioDataReceived += new CbGeneric<string, byte[]>(this.MicrophoneConnector_AudioDataReceived);
                this.microphoneConnectors.Add(destID, connector);
                connector.BeginConnect(destID);
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "BeginConnectMicrophone", ErrorLevel.Standard);
            }
        }

        void OnMicrophoneAutoReconnectFailed(string ownerID, ConnectResult result)
        {
            this.SendAutoReconnectFailed(ownerID, MultimediaDeviceType.Microphone, result);
            this.microphoneConnectors.Remove(ownerID);
        }

        void OnMicrophoneAutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, MultimediaDeviceType.Microphone);
        }

        void OnMicrophoneAutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, MultimediaDeviceType.Microphone);
        }

        void MicrophoneConnector_Disconnected(string ownerID, ConnectorDisconnectedType disconnectedType)
        {
            ConnectorDisconnectEventContract body = new ConnectorDisconnectEventContract(ownerID, MultimediaDeviceType.Microphone, disconnectedType);
            this.messenger.SendContract(this.remoteEndPoint, 0x19, body);
            MicrophoneConnector connector = this.microphoneConnectors.Get(ownerID);
            if ((connector != null) && connector.AutoReconnect)
            {
                return;
            }
            this.microphoneConnectors.Remove(ownerID);
        }

        void MicrophoneConnector_ConnectEnded2(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult body = new BaseResult();
                body.ResultCode = (int)connectResult;
                body.FailCause = EnumDescription.GetFieldText(connectResult);
                body.OwnerID = ownerID;
                this.messenger.SendContract(this.remoteEndPoint, 0x15, body);
                if (connectResult != ConnectResult.Success)
                {
                    this.microphoneConnectors.Remove(ownerID);
                }
                else
                {
                    MicrophoneConnector connector = this.microphoneConnectors.Get(ownerID);
                    OwnerOutputChangedContract contract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messenger.SendContract(this.remoteEndPoint, 0x18, contract);
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "MicrophoneConnector_ConnectEnded2", ErrorLevel.Standard);
            }
        }

        void MicrophoneConnector_OwnerOutputChanged(string ownerID)
        {
            MicrophoneConnector connector = this.microphoneConnectors.Get(ownerID);
            OwnerOutputChangedContract body = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messenger.SendContract(this.remoteEndPoint, 0x18, body);
        }

        void MicrophoneConnector_AudioDataReceived(string ownerID, byte[] data)
        {
        }

        /// <summary>
        /// The entry is removed before disconnecting, so the Disconnected handler does not keep it
        /// for auto-reconnect.
        /// </summary>
        public void CloseMicrophoneConnector(string ownerID)
        {
            MicrophoneConnector connector = this.microphoneConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            this.microphoneConnectors.Remove(ownerID);
            connector.Disconnect();
            connector.Dispose();
        }

        public void SetMicrophoneMute(string ownerID, bool mute)
        {
            MicrophoneConnector connector = this.microphoneConnectors.Get(ownerID);
            if (connector != null)
            {
                connector.Mute = mute;
            }
        }

        public DynamicDesktopConnector GetDesktopConnector(string ownerID)
        {
            return this.desktopConnectors.Get(ownerID);
        }

        /// <summary>
        /// Desktop counterpart of BeginConnectCamera, using the same single frame path chosen by
        /// justListen.
        /// </summary>
        public void BeginConnectDesktop(string destID, bool justListen)
        {
            try
            {
                DynamicDesktopConnector connector;
                if (this.desktopConnectors.Contains(destID))
                {
                    return;
                }
                connector = new DynamicDesktopConnector();
                connector.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(this.DesktopConnector_Disconnected);
                connector.AutoReconnectStart += new CbGeneric<string>(this.OnDesktopAutoReconnectStart);
                connector.AutoReconnectFailed += new CbGeneric<string, ConnectResult>(this.OnDesktopAutoReconnectFailed);
                connector.AutoReconnectSucceed += new CbGeneric<string>(this.OnDesktopAutoReconnectSucceed);
                connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.DesktopConnector_ConnectEnded2);
                connector.JustListen = justListen;
                if (!justListen)
                {
                    connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                }
                else
                {
                    connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameEncodedReceived);
                }
                connector.OwnerOutputChanged += new CbGeneric<string>(this.DesktopConnector_OwnerOutputChanged);
                this.desktopConnectors.Add(destID, connector);
                connector.BeginConnect(destID);
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "BeginConnectDesktop", ErrorLevel.Standard);
            }
        }

        void OnDesktopAutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, MultimediaDeviceType.Desktop);
        }

        void OnDesktopAutoReconnectFailed(string ownerID, ConnectResult result)
        {
            this.SendAutoReconnectFailed(ownerID, MultimediaDeviceType.Desktop, result);
            this.desktopConnectors.Remove(ownerID);
        }

        void OnDesktopAutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, MultimediaDeviceType.Desktop);
        }

        public void CloseDesktopConnector(string ownerID)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if (connector != null)
            {
                this.desktopConnectors.Remove(ownerID);
                connector.Disconnect();
                connector.Dispose();
            }
        }

        /// <summary>
        /// Input forwarding methods silently ignore unknown owner IDs, so input that arrives after
        /// a close is harmless.
        /// </summary>
        public void SendDesktopKeyOperation(string ownerID, int key, bool down)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            connector.SendKeyOperation(key, down);
        }

        public void SendDesktopMouseMove(string ownerID, Point location)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            connector.SendMouseMove(location);
        }

        public void SendDesktopMouseOperation(string ownerID, Point location, bool leftButton, bool down)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            connector.SendMouseOperation(location, leftButton, down);
        }

        public void ChangeDesktopOwnerIndex(string ownerID, int index)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            connector.ChangeOwnerDesktopIndex(index);
        }

        void DesktopConnector_OwnerOutputChanged(string ownerID)
        {
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            OwnerOutputChangedContract body = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messenger.SendContract(this.remoteEndPoint, 0x2e, body);
        }

        /// <summary>
        /// Same NAL-type test as the camera path, sent under the desktop frame type 0x2b.
        /// </summary>
        void DesktopConnector_NewFrameEncodedReceived(string ownerID, byte[] data)
        {
            int num = data[4] & 0x1f;
            bool isIFrame = (num == 5) || (num == 7);
            if (!isIFrame)
            {
                isIFrame = num == 8;
            }
            NewFrameReceivedContract body = new NewFrameReceivedContract();
            body.Base64 = Convert.ToBase64String(data);
            body.OwnerID = ownerID;
            body.IsIFrame = isIFrame;
            this.messenger.SendContract(this.remoteEndPoint, 0x2b, body);
        }

        /// <summary>
        /// Desktop frames share the single PendingFrame slot with cameras, so a busy camera can
        /// cause desktop frames to be dropped and the reverse. The drop notification reports Desktop
        /// as the device type here.
        /// </summary>
        void DesktopConnector_NewFrameReceived2(string ownerID, byte[] data)
        {
            try
            {
                if (this.PendingFrame != null)
                {
                    if (this.deviceFrameReceived != null)
                    {
                        this.deviceFrameReceived(ownerID, MultimediaDeviceType.Desktop);
                    }
                }
                else
                {
                    DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
                    PopupMessage item = new PopupMessage { MessageType = 0x2b };
                    item.SetPayload(data);
                    item.SetSize(connector.VideoSize);
                    item.SetText(ownerID);
                    // An anchor is set only when the cursor should be shown. DoDetect draws it
                    // only for type 0x2b frames that have an anchor.
                    item.SetAnchor(!connector.ShowMouseCursor ? null : new Point?(connector.MouseCursorLocation));
                    this.PendingFrame = item;
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "DesktopConnector_NewFrameReceived2", ErrorLevel.Standard);
            }
        }

        void DesktopConnector_Disconnected(string ownerID, ConnectorDisconnectedType disconnectedType)
        {
            ConnectorDisconnectEventContract body = new ConnectorDisconnectEventContract(ownerID, MultimediaDeviceType.Desktop, disconnectedType);
            this.messenger.SendContract(this.remoteEndPoint, 0x2f, body);
            DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
            if ((connector != null) && connector.AutoReconnect)
            {
                return;
            }
            this.desktopConnectors.Remove(ownerID);
        }

        void DesktopConnector_ConnectEnded2(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult body = new BaseResult();
                body.ResultCode = (int)connectResult;
                body.FailCause = EnumDescription.GetFieldText(connectResult);
                body.OwnerID = ownerID;
                this.messenger.SendContract(this.remoteEndPoint, 0x29, body);
                if (connectResult == ConnectResult.Success)
                {
                    DynamicDesktopConnector connector = this.desktopConnectors.Get(ownerID);
                    // Unlike the camera, the desktop reports the owner's desktop count, which the
                    // client can use to offer ChangeDesktopOwnerIndex.
                    SizeChangedContract contract2 = new SizeChangedContract(ownerID, connector.VideoSize, connector.OwnerDesktopCount);
                    this.messenger.SendContract(this.remoteEndPoint, 0x2d, contract2);
                    OwnerOutputChangedContract contract3 = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messenger.SendContract(this.remoteEndPoint, 0x2e, contract3);
                }
                else
                {
                    this.desktopConnectors.Remove(ownerID);
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "DesktopConnector_ConnectEnded2", ErrorLevel.Standard);
            }
        }

        public DynamicWhiteBoardConnector GetWhiteBoardConnector(string ownerID)
        {
            return this.whiteBoardConnectors.Get(ownerID);
        }

        /// <summary>
        /// The panel is built with the messenger and endpoint so it can talk to the client itself.
        /// It is also kept in Tag so the connector and the panel can be reached from each other.
        /// </summary>
        public void BeginConnectWhiteBoardConnector(string destID)
        {
            try
            {
                WhiteBoardPanel panel;
                DynamicWhiteBoardConnector connector;
                if (this.whiteBoardConnectors.Contains(destID))
                {
                    return;
                }
                panel = new WhiteBoardPanel(this.messenger, this.remoteEndPoint, destID, this.localID);
                panel.SetDependencies(this.imageConverterFactory, this.logger);
                connector = new DynamicWhiteBoardConnector(panel);
                connector.Tag = panel;
                connector.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(this.WhiteBoardConnector_Disconnected);
                connector.AutoReconnectStart += new CbGeneric<string>(this.OnWhiteBoardAutoReconnectStart);
                connector.AutoReconnectFailed += new CbGeneric<string, ConnectResult>(this.OnWhiteBoardAutoReconnectFailed);
                connector.AutoReconnectSucceed += new CbGeneric<string>(this.OnWhiteBoardAutoReconnectSucceed);
                connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.WhiteBoardConnector_ConnectEnded);
                this.whiteBoardConnectors.Add(destID, connector);
                connector.BeginConnect(destID);
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "BeginConnectWhiteBoardConnector", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Sends one message per changed view that still exists on the current page. IDs with no
        /// view are skipped, and nothing is sent when no page is loaded.
        /// </summary>
        void WhiteBoard_ViewChangedPassive(string ownerID, int pageID, List<string> viewIDs)
        {
            Page page = this.GetWhiteBoardPage(ownerID);
            if (page != null)
            {
                foreach (string str in viewIDs)
                {
                    IView view = page.GetView(str);
                    if (view != null)
                    {
                        PassiveViewChangedContract contract = new PassiveViewChangedContract
                        {
                            DestID = ownerID,
                            View = view
                        };
                        this.messenger.SendToClient(this.remoteEndPoint, 0x7c, JsonConvert.SerializeObject(contract));
                    }
                }
            }
        }

        void WhiteBoard_ViewRemovedPassive(string ownerID, int pageID, string viewID)
        {
            WhiteBoardViewRemovedPassiveContract contract = new WhiteBoardViewRemovedPassiveContract
            {
                OwnerID = ownerID,
                PageID = pageID,
                ViewID = viewID
            };
            this.messenger.SendToClient(this.remoteEndPoint, 0x7d, JsonConvert.SerializeObject(contract));
        }

        void WhiteBoard_NeedRefreshPage4Web(string ownerID)
        {
            this.messenger.SendToClient(this.remoteEndPoint, 0x8e, ownerID);
            this.messenger.GetLogger().LogWithTime(string.Format("发送Tcp通信包，通信类型：{0}，接收者地址：{1}", 0x8e, this.remoteEndPoint));
        }

        void OnWhiteBoardAutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, MultimediaDeviceType.WhiteBoard);
        }

        void OnWhiteBoardAutoReconnectFailed(string ownerID, ConnectResult result)
        {
            this.SendAutoReconnectFailed(ownerID, MultimediaDeviceType.WhiteBoard, result);
            this.whiteBoardConnectors.Remove(ownerID);
        }

        void OnWhiteBoardAutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, MultimediaDeviceType.WhiteBoard);
        }

        void WhiteBoardConnector_Disconnected(string ownerID, ConnectorDisconnectedType disconnectedType)
        {
            ConnectorDisconnectEventContract body = new ConnectorDisconnectEventContract(ownerID, MultimediaDeviceType.WhiteBoard, disconnectedType);
            this.messenger.SendContract(this.remoteEndPoint, 0x40, body);
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
            if ((connector != null) && connector.AutoReconnect)
            {
                return;
            }
            this.whiteBoardConnectors.Remove(ownerID);
        }

        /// <summary>
        /// Results with an empty owner ID are ignored entirely, and the client receives no result
        /// message for them. On success the passive change events are wired through a wrapper that
        /// is not stored here, and the page size is sent with a count of 1.
        /// </summary>
        void WhiteBoardConnector_ConnectEnded(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult body;
                if (string.IsNullOrEmpty(ownerID))
                {
                    return;
                }
                body = new BaseResult();
                body.ResultCode = (int)connectResult;
                body.FailCause = EnumDescription.GetFieldText(connectResult);
                body.OwnerID = ownerID;
                this.messenger.SendContract(this.remoteEndPoint, 0x3d, body);
                if (connectResult == ConnectResult.Success)
                {
                    DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
                    DynamicWhiteBoardConnectorPlus plus = new DynamicWhiteBoardConnectorPlus(ownerID, connector);
                    plus.ViewChangedPassive += new CbGeneric<string, int, List<string>>(this.WhiteBoard_ViewChangedPassive);
                    plus.ViewRemovedPassive += new CbGeneric<string, int, string>(this.WhiteBoard_ViewRemovedPassive);
                    plus.NeedRefreshPage4Web += new CbGeneric<string>(this.WhiteBoard_NeedRefreshPage4Web);
                    SizeChangedContract contract2 = new SizeChangedContract(ownerID, connector.PageSize, 1);
                    this.messenger.SendContract(this.remoteEndPoint, 0x41, contract2);
                }
                else
                {
                    this.whiteBoardConnectors.Remove(ownerID);
                }
            }
            catch (Exception exception)
            {
                this.logger.Log(exception, "MicrophoneConnector_ConnectEnded2", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Same remove-then-disconnect order as the other close methods, followed by a forced
        /// collection.
        /// </summary>
        public void DisposeWhiteBoardConnector(string ownerID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            this.whiteBoardConnectors.Remove(ownerID);
            connector.Disconnect();
            connector.Dispose();
            GC.Collect();
        }

        internal IWork GetWhiteBoardWork(string ownerID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
            IWork currentWork;
            if (connector != null)
            {
                currentWork = connector.CurrentWork;
            }
            else
            {
                currentWork = null;
            }
            return currentWork;
        }

        /// <summary>
        /// Returns null when the connector is unknown or has no current work loaded.
        /// </summary>
        internal Page GetWhiteBoardPage(string ownerID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
            Page page;
            if (connector == null)
            {
                return null;
            }
            IWork currentWork = connector.CurrentWork;
            if (currentWork != null)
            {
                page = currentWork.CurrentPage;
            }
            else
            {
                page = null;
            }
            return page;
        }

        public SoltadexImage GetWhiteBoardImage(string ownerID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectors.Get(ownerID);
            SoltadexImage currentPageImage;
            if (connector != null)
            {
                currentPageImage = GlobalUtil.UiDispatcher.GetCurrentPageImage(connector);
            }
            else
            {
                currentPageImage = null;
            }
            return currentPageImage;
        }
    }
}
