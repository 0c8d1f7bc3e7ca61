/*
 * Bridges remote camera, microphone, desktop and whiteboard connections to one watching endpoint.
 * Each Begin* method creates and stores one connector per owner ID, wires its events and starts
 * connecting. The event handlers turn connect results, size and output changes, disconnects and
 * reconnect progress into messages sent through the MessageSender to watchEndPoint. Decoded camera
 * and desktop frames pass through the one-slot PendingFrame: a frame event fills the slot only
 * when it is empty, and DoDetect converts the frame to a base64 image, sends it and empties the
 * slot, while encoded frames are sent at once. Initialize must run first, because it sets the
 * sender, logger and endpoint the handlers use and starts the engine.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Drawing;
using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.Video;
using SOLTADEX.Passive.RemoteDesktop;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
using ESBasic.Threading.Engines;
using ESBasic.ObjectManagement.Managers;
using Messages;
using WhiteBoards;
using ESBasic;
using ESBasic.Loggers;
using Newtonsoft.Json;
using Messaging;

namespace RemoteViewBridge
{
    /// <summary>
    /// DoDetect overrides the base cycle engine. Initialize starts the engine, and StopEngine,
    /// DisconnectAll and the non-reconnecting branch of RemoveNonReconnectingConnectors stop it.
    /// </summary>
    internal class RemoteSessionEngine : BaseCycleEngine
    {
        /// <summary>
        /// Only read when a whiteboard panel is built.
        /// </summary>
        private string rootDirectory;
        /// <summary>
        /// Destination of every contract and client message this class sends. It is set in
        /// Initialize and returned by GetRemoteEndPoint.
        /// </summary>
        private IPEndPoint watchEndPoint;

        /// <summary>
        /// Handed to each new whiteboard panel through SetDependencies.
        /// </summary>
        private SOLTADEX.Passive.WhiteBoard.IImageConverterFactory imageConverterFactory;
        /// <summary>
        /// The four managers map an owner ID to that owner's connector, so there is at most one
        /// connector per owner and device type. Each Begin* method checks Contains before it adds
        /// one.
        /// </summary>
        private ObjectManager<string, DynamicCameraConnector> cameraConnectorManager = new ObjectManager<string, DynamicCameraConnector>();
        private ObjectManager<string, MicrophoneConnector> microphoneConnectorManager = new ObjectManager<string, MicrophoneConnector>();
        private ObjectManager<string, DynamicDesktopConnector> desktopConnectorManager = new ObjectManager<string, DynamicDesktopConnector>();
        private ObjectManager<string, DynamicWhiteBoardConnector> whiteBoardConnectorManager = new ObjectManager<string, DynamicWhiteBoardConnector>();
        private IAgileLogger logger;
        private MessageSender messageSender;
        /// <summary>
        /// Created by the first GetInstance call and shared by every call after it.
        /// </summary>
        private static RemoteSessionEngine singleton = null;

        /// <summary>
        /// Callbacks that receive the owner ID and device type when a decoded camera or desktop
        /// frame arrives while PendingFrame still holds an unsent frame, which means the new frame
        /// is not forwarded. The field is changed only through the CompareExchange loops below, so
        /// concurrent adds and removes don't overwrite each other.
        /// </summary>
        private CbGeneric<string, MultimediaDeviceType> frameReceivedHandler;

        /// <summary>
        /// Installs a combined delegate without a lock. It combines from a snapshot and stores the
        /// result only if the field still holds that snapshot. If another thread changed the field
        /// meanwhile, the loop retries from the newer value. Example: the field holds A and this
        /// call adds B while another thread installs C; the first attempt fails, and the second
        /// stores C combined with B.
        /// </summary>
        public void AddFrameReceivedHandler(CbGeneric<string, MultimediaDeviceType> value)
        {
            CbGeneric<string, MultimediaDeviceType> cb = this.frameReceivedHandler;
            CbGeneric<string, MultimediaDeviceType> cb2;
            CbGeneric<string, MultimediaDeviceType> cb3;

            do
            {
                cb2 = cb;
                cb3 = (CbGeneric<string, MultimediaDeviceType>)Delegate.Combine(cb2, value);
                // CompareExchange returns the field's previous value, which equals cb2 only when
                // the swap took place. The loop test compares through object casts, so it checks
                // references, and a different but equal delegate instance still counts as a
                // change.
                cb = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType>>(
                    ref this.frameReceivedHandler, cb3, cb2);
            }
            while ((object)cb != (object)cb2);
        }

        /// <summary>
        /// Uses the same retry loop with Delegate.Remove. Removing a callback that was never added
        /// leaves the list unchanged, and removing the last one sets the field to null.
        /// </summary>
        public void RemoveFrameReceivedHandler(CbGeneric<string, MultimediaDeviceType> value)
        {
            CbGeneric<string, MultimediaDeviceType> cb = this.frameReceivedHandler;
            CbGeneric<string, MultimediaDeviceType> cb2;
            CbGeneric<string, MultimediaDeviceType> cb3;

            do
            {
                cb2 = cb;
                cb3 = (CbGeneric<string, MultimediaDeviceType>)Delegate.Remove(cb2, value);
                cb = System.Threading.Interlocked.CompareExchange<CbGeneric<string, MultimediaDeviceType>>(
                    ref this.frameReceivedHandler, cb3, cb2);
            }
            while ((object)cb != (object)cb2);
        }


        /// <summary>
        /// Creating the instance does not initialize it, so Initialize must still be called before
        /// any connector is used.
        /// </summary>
        public static RemoteSessionEngine GetInstance()
        {
            if (singleton == null)
            {
                singleton = new RemoteSessionEngine();
            }

            return RemoteSessionEngine.singleton;
        }

        /// <summary>
        /// One-slot handoff between the connectors' frame events and DoDetect. A producer writes
        /// only after reading null, and DoDetect clears the slot after a send, after an empty
        /// conversion or on an exception. The field is volatile, so the thread running DoDetect
        /// sees writes made on event threads.
        /// </summary>
        public volatile PopupMessage PendingFrame;
        /// <summary>
        /// Stops the engine only; stored connectors and PendingFrame are left as they are.
        /// </summary>
        public void StopEngine()
        {
            this.Stop();
        }

        /// <summary>
        /// Must run before any Begin* call or frame event, because every handler uses the sender,
        /// logger and endpoint set here. It also empties PendingFrame so a frame from an earlier
        /// session is not sent. Start comes last, so all fields are set before the engine begins.
        /// </summary>
        public void Initialize(MessageSender submitter, IAgileLogger log, IPEndPoint watchEP, string rootDir, SOLTADEX.Passive.WhiteBoard.IImageConverterFactory imageConverterFactory)
        {
            this.messageSender = submitter;
            this.logger = log;
            this.PendingFrame = null;
            this.rootDirectory = rootDir;
            this.watchEndPoint = watchEP;
            this.imageConverterFactory = imageConverterFactory;
            this.Start();
        }

        /// <summary>
        /// Consumes PendingFrame. It returns true on every path, including after a failure.
        /// </summary>
        protected override bool DoDetect()
        {
            // With the slot empty it waits 10 ms, so the loop does not spin, and returns.
            if (this.PendingFrame == null)
            {
                Thread.Sleep(10);
                return true;
            }
            SoltadexImage image = null;
            try
            {
                // The rest of the method uses this local reference. The slot stays occupied until
                // the frame is sent, so frames arriving during conversion go to
                // frameReceivedHandler instead of replacing this one.
                PopupMessage newFrameReceived = this.PendingFrame;

                // Builds an ARGB32 image from the raw payload, using the width and height stored
                // with the frame. The finally block releases the image whether or not the send
                // succeeds.
                image = SOLTADEX.GlobalUtil.UiDispatcher.ConstructARGB32Bitmap(newFrameReceived.GetPayload(), newFrameReceived.GetSize().Width, newFrameReceived.GetSize().Height);
                // 43 is the type the desktop handler gives decoded desktop frames, and only those
                // frames get an anchor. Camera frames carry 33 and skip this block.
                if (newFrameReceived.MessageType == 43)
                {
                    Nullable<Point> cursorLocation = newFrameReceived.GetAnchor();
                    // The desktop handler leaves the anchor null when the connector's
                    // ShowMouseCursor is off, so no cursor is drawn in that case.
                    if (cursorLocation.HasValue)
                    {
                        SOLTADEX.GlobalUtil.UiDispatcher.DrawMouseCursorOnImage(image, cursorLocation.Value);
                    }
                }

                string base64 = SOLTADEX.GlobalUtil.UiDispatcher.ConvertImageToBase64String(image);
                // A conversion that yields nothing drops the frame without sending and frees the
                // slot.
                if (string.IsNullOrEmpty(base64))
                {
                    this.PendingFrame = null;
                    return true;
                }

                NewFrameReceivedContract contract = new NewFrameReceivedContract();
                // The producing handler stored the owner ID as the frame's text.
                contract.OwnerID = newFrameReceived.GetText();
                contract.Base64 = base64;
                // The frame's own message type is reused here, so decoded camera and desktop
                // images go out under 33 and 43, the same types their encoded frames use.
                this.messageSender.SendContract(this.watchEndPoint, newFrameReceived.MessageType, contract);
                // The slot is freed only after the send, which lets the next frame in.
                this.PendingFrame = null;
            }
            catch (Exception ex)
            {
                // Clearing the slot here keeps one failing frame from blocking it for good. The
                // exception is logged and the next cycle carries on.
                this.PendingFrame = null;
                this.logger.Log(ex, "lAP36MxpSbaUFpfewa", ErrorLevel.High);
            }
            finally
            {
                // image is still null when the bitmap could not be built, so only a built image is
                // disposed.
                if (image != null)
                {
                    SOLTADEX.GlobalUtil.UiDispatcher.DiposeImage(image);
                }
            }

            return true;
        }

        /// <summary>
        /// Tears everything down: disconnects every stored connector of each type, empties all four
        /// managers, stops the engine and requests a garbage collection. The connectors are
        /// disconnected here but not disposed.
        /// </summary>
        public void DisconnectAll()
        {
            foreach (MicrophoneConnector connector in this.microphoneConnectorManager.GetAll())
            {
                connector.Disconnect();
            }

            foreach (DynamicCameraConnector connector in this.cameraConnectorManager.GetAll())
            {
                connector.Disconnect();
            }

            foreach (DynamicDesktopConnector connector in this.desktopConnectorManager.GetAll())
            {
                connector.Disconnect();
            }

            foreach (DynamicWhiteBoardConnector connector in this.whiteBoardConnectorManager.GetAll())
            {
                connector.Disconnect();
            }

            // The managers are emptied after all the disconnects, so every entry is dropped
            // whatever its AutoReconnect state.
            cameraConnectorManager.Clear();
            microphoneConnectorManager.Clear();
            desktopConnectorManager.Clear();
            whiteBoardConnectorManager.Clear();

            this.StopEngine();

            GC.Collect();
        }

        /// <summary>
        /// Prunes stored connectors after a connection loss. If the global multimedia manager has
        /// auto-reconnect off, all four managers are emptied and the engine stops; those connectors
        /// are dropped without Disconnect or Dispose. Otherwise only connectors whose own
        /// AutoReconnect is false are removed, and the engine keeps running.
        /// </summary>
        public void RemoveNonReconnectingConnectors()
        {
            bool isAutoReConnect = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().AutoReconnect;
            if (!isAutoReConnect)
            {
                cameraConnectorManager.Clear();
                microphoneConnectorManager.Clear();
                desktopConnectorManager.Clear();
                whiteBoardConnectorManager.Clear();
                this.StopEngine();
                return;
            }

            foreach (MicrophoneConnector connector in this.microphoneConnectorManager.GetAll())
            {
                if (!connector.AutoReconnect)
                {//如果确实断开无法自动连接，那么才从存储中移除，如果是处于正在自动连接的过程中，那么还是要放在存储管理中。
                    this.microphoneConnectorManager.Remove(connector.OwnerID);
                }
            }
            foreach (DynamicCameraConnector connector in this.cameraConnectorManager.GetAll())
            {
                if (!connector.AutoReconnect)
                {
                    this.cameraConnectorManager.Remove(connector.OwnerID);
                }
            }
            foreach (DynamicDesktopConnector connector in desktopConnectorManager.GetAll())
            {
                if (!connector.AutoReconnect)
                {
                    this.desktopConnectorManager.Remove(connector.OwnerID);
                }
            }
            foreach (DynamicWhiteBoardConnector connector in whiteBoardConnectorManager.GetAll())
            {
                if (!connector.AutoReconnect)
                {
                    this.whiteBoardConnectorManager.Remove(connector.OwnerID);
                }
            }

            GC.Collect();
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            return this.watchEndPoint;
        }

        /// <summary>
        /// The three reconnect helpers work the same way for every device type. Each sends a
        /// contract naming the owner and the device type, under 100 for a start, 101 for a failure
        /// and 102 for a success.
        /// </summary>
        private void SendAutoReconnectStart(string ownerID, MultimediaDeviceType desType)
        {
            ConnectorAutoReconnectStartContract contract = new ConnectorAutoReconnectStartContract(ownerID, desType);
            this.messageSender.SendContract(this.watchEndPoint, 100, contract);
        }

        private void SendAutoReconnectFailed(string ownerID, MultimediaDeviceType desType, ConnectResult res)
        {
            ConnectorAutoReconnectFailedContract contract = new ConnectorAutoReconnectFailedContract(ownerID, desType, res);
            this.messageSender.SendContract(this.watchEndPoint, 101, contract);
        }

        /// <summary>
        /// Unlike the start and failure helpers, this one is public, so callers outside the class
        /// can also report a success.
        /// </summary>
        public void SendAutoReconnectSucceed(string ownerID, MultimediaDeviceType desType)
        {
            ConnectorAutoReconnectSucceedContract contract = new ConnectorAutoReconnectSucceedContract(ownerID, desType);
            this.messageSender.SendContract(this.watchEndPoint, 102, contract);
        }

        // 摄像头相关操作
        public DynamicCameraConnector GetCameraConnector(string ownerID)
        {
            // Returns null when no camera connector is stored for the owner.
            return this.cameraConnectorManager.Get(ownerID);
        }


        /// <summary>
        /// Switches a stored camera or desktop connector between the two frame paths. With
        /// justListen true it receives encoded frames, which are sent straight to the watcher; with
        /// false it receives decoded frames, which go through PendingFrame. Each branch
        /// unsubscribes the old path before subscribing the new one. Any other device type, or an
        /// owner with no stored connector, changes nothing.
        /// </summary>
        public void UpdateConnectorMode(string ownerID, MultimediaDeviceType desType, bool justListen)
        {
            if (desType == MultimediaDeviceType.Camera)
            {
                DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);
                if (connector != null)
                {
                    connector.JustListen = justListen;
                    if (justListen)
                    {
                        // Unsubscribing with a new delegate instance works because delegates
                        // compare by target and method. If the handler was not attached, -= does
                        // nothing.
                        connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                        connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                    }
                    else
                    {
                        connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                        connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                    }
                }
            }
            else if (desType == MultimediaDeviceType.Desktop)
            {
                DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
                if (connector != null)
                {
                    connector.JustListen = justListen;
                    if (justListen)
                    {
                        connector.NewFrameReceived -= new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                        connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(DesktopConnector_NewFrameEncodedReceived);
                    }
                    else
                    {
                        connector.NewFrameEncodedReceived -= new CbGeneric<string, byte[]>(DesktopConnector_NewFrameEncodedReceived);
                        connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                    }
                }
            }
        }

        /// <summary>
        /// If a camera connector is already stored for destID, nothing happens and justListen is
        /// not applied; UpdateConnectorMode changes the mode of an existing connector.
        /// </summary>
        public void BeginConnectCamera(string destID, bool justListen)
        {
            try
            {
                if (!cameraConnectorManager.Contains(destID))
                {
                    DynamicCameraConnector connector = new DynamicCameraConnector();
                    // The connector is stored before any event is wired and before BeginConnect,
                    // so handlers such as ConnectEnded can look it up by owner ID when they run.
                    cameraConnectorManager.Add(destID, connector);
                    connector.JustListen = justListen;
                    connector.OwnerOutputChanged += this.CameraConnector_OwnerOutputChanged;
                    connector.AutoReconnectStart += this.CameraConnector_AutoReconnectStart;
                    connector.AutoReconnectFailed += this.CameraConnector_AutoReconnectFailed;
                    connector.AutoReconnectSucceed += this.CameraConnector_AutoReconnectSucceed;
                    connector.Disconnected += this.CameraConnector_Disconnected;
                    // justListen selects exactly one frame path: encoded frames sent directly, or
                    // decoded frames through PendingFrame.
                    if (justListen)
                    {
                        connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(this.CameraConnector_NewFrameEncodedReceived);
                    }
                    else
                    {
                        connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DynamicCameraConnector_NewFrameReceived);
                    }
                    connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.DynamicCameraConnector_ConnectEnded);
                    connector.OwnerVideoSizeChanged += new CbGeneric<string, Size>(this.CameraConnector_OwnerVideoSizeChanged);
                    // ConnectEnded reports the outcome, and on failure that handler removes the
                    // stored entry.
                    connector.BeginConnect(destID);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. An entry added before the exception stays
                // in the manager.
                this.logger.Log(ex, "lAP36K8pSbavg4uwn2", ErrorLevel.High);
            }
        }

        private void CameraConnector_AutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, SOLTADEX.MultimediaDeviceType.Camera);
        }

        /// <summary>
        /// Sends the failure notice first, then drops the entry; the connector is not disposed
        /// here.
        /// </summary>
        private void CameraConnector_AutoReconnectFailed(string ownerID, ConnectResult cause)
        {
            this.SendAutoReconnectFailed(ownerID, SOLTADEX.MultimediaDeviceType.Camera, cause);
            this.cameraConnectorManager.Remove(ownerID);
        }

        private void CameraConnector_AutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, MultimediaDeviceType.Camera);
        }

        /// <summary>
        /// Removes the entry before disconnecting, so a Disconnected handler that runs during
        /// Disconnect finds no entry and only sends its notice. The connector is then disposed. An
        /// unknown owner is ignored.
        /// </summary>
        public void RemoveCameraConnector(string ownerID)
        {
            DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);
            if (connector != null)
            {
                this.cameraConnectorManager.Remove(ownerID);
                connector.Disconnect();
                connector.Dispose();
            }
        }

        /// <summary>
        /// Encoded camera frames skip PendingFrame and are sent at once, base64-encoded, under 33.
        /// </summary>
        private void CameraConnector_NewFrameEncodedReceived(string ownerID, byte[] data)
        {
            // The I-frame flag comes from the low five bits of the byte at index 4; the values 5,
            // 7 and 8 mark an I-frame. Example: data[4] = 0x65 gives 0x65 & 0x1f = 5, so IsIFrame
            // is true, while 0x41 gives 1, so it is false. Data shorter than five bytes throws
            // here, and this handler has no catch.
            int msgType = data[4] & 0x1f;
            bool isI = (msgType == 5 || msgType == 7 || msgType == 8);

            NewFrameReceivedContract contract = new NewFrameReceivedContract();
            contract.OwnerID = ownerID;
            contract.Base64 = Convert.ToBase64String(data);
            contract.IsIFrame = isI;
            this.messageSender.SendContract(this.watchEndPoint, 33,
                contract);
        }

        /// <summary>
        /// Decoded camera frames feed the single PendingFrame slot.
        /// </summary>
        private void DynamicCameraConnector_NewFrameReceived(string ownerID, byte[] data)
        {
            try
            {
                // If the slot is still busy, this frame is not kept. Registered callbacks learn
                // that a camera frame arrived for this owner, and the slot keeps the older frame.
                if (this.PendingFrame != null)
                {
                    // The field is copied to a local before the null test, so a concurrent remove
                    // cannot null it between the test and the call.
                    CbGeneric<string, MultimediaDeviceType> handler = this.frameReceivedHandler;
                    if (handler != null)
                    {
                        handler(ownerID, MultimediaDeviceType.Camera);
                    }
                }
                else//有一帧就发一帧。
                {
                    // The size comes from the connector, not the frame. If the connector was
                    // removed meanwhile, this throws and the frame is logged and dropped.
                    DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);
                    PopupMessage cameraFrame = new PopupMessage();
                    // 33 marks a camera frame. DoDetect reuses it as the send type and draws no
                    // cursor for it.
                    cameraFrame.MessageType = 33;
                    cameraFrame.SetPayload(data);
                    cameraFrame.SetSize(connector.VideoSize);
                    cameraFrame.SetText(ownerID);
                    // The message is published only after it is fully built, so DoDetect sees only
                    // complete frames.
                    this.PendingFrame = cameraFrame;
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36MxpRakt8i0Xnj", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Every camera disconnect is reported under 37. The entry is then dropped unless its
        /// connector is auto-reconnecting.
        /// </summary>
        private void CameraConnector_Disconnected(string ownerID, ConnectorDisconnectedType cause)
        {
            ConnectorDisconnectEventContract contract = new ConnectorDisconnectEventContract(ownerID, SOLTADEX.MultimediaDeviceType.Camera, cause);
            this.messageSender.SendContract(this.watchEndPoint, 37, contract);

            DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);
            if (connector != null)
            {
                if (!connector.AutoReconnect)
                {//不是自动连接中断的就移除。
                    this.cameraConnectorManager.Remove(ownerID);
                }
            }
        }

        /// <summary>
        /// Reports a camera connect outcome under 31. A failure removes the stored connector, so a
        /// later BeginConnectCamera can create a new one. A success is followed by the current
        /// video size under 35, with count 1, and the owner's output state under 36.
        /// </summary>
        private void DynamicCameraConnector_ConnectEnded(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult res = new BaseResult();
                // ResultCode carries the enum's numeric value, and FailCause carries the text
                // GetFieldText returns for it; both are filled on success as well.
                res.ResultCode = (int)connectResult;
                res.FailCause = EnumDescription.GetFieldText(connectResult);
                res.OwnerID = ownerID;
                this.messageSender.SendContract(this.watchEndPoint, 31, res);

                if (connectResult != SOLTADEX.Passive.ConnectResult.Succeed)
                {
                    this.cameraConnectorManager.Remove(ownerID);
                }
                else
                {
                    DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);

                    SizeChangedContract sizeContract = new SizeChangedContract(ownerID, connector.VideoSize, 1);
                    this.messageSender.SendContract(this.watchEndPoint, 35, sizeContract);

                    OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messageSender.SendContract(this.watchEndPoint, 36, ownerOutputContract);

                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36MIpgak8zU1My36", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Size changes after the connect reuse the 35 message with count 1.
        /// </summary>
        private void CameraConnector_OwnerVideoSizeChanged(string ownerID, Size newSize)
        {
            SizeChangedContract sizeContract = new SizeChangedContract(ownerID, newSize, 1);
            this.messageSender.SendContract(this.watchEndPoint, 35, sizeContract);
        }

        /// <summary>
        /// Reads the output state from the stored connector and sends it under 36, like the message
        /// sent after a successful connect.
        /// </summary>
        private void CameraConnector_OwnerOutputChanged(string ownerID)
        {
            DynamicCameraConnector connector = this.cameraConnectorManager.Get(ownerID);
            OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messageSender.SendContract(this.watchEndPoint, 36, ownerOutputContract);
        }

        //Check whether the user's Microphone is connected.
        public MicrophoneConnector GetMicrophoneConnector(string userDestAddr)
        {
            // Returns null when no microphone connector is stored for the address.
            return this.microphoneConnectorManager.Get(userDestAddr);
        }

        /// <summary>
        /// Follows the same flow as BeginConnectCamera but has no frame path and no listen mode.
        /// There is one microphone connector per owner, and it is stored before BeginConnect.
        /// </summary>
        public void BeginConnectMicrophone(string destID)
        {
            try
            {
                if (!microphoneConnectorManager.Contains(destID))
                {
                    MicrophoneConnector connector = new MicrophoneConnector();
                    microphoneConnectorManager.Add(destID, connector);
                    connector.AudioDataReceived += new CbGeneric<string, byte[]>(MicrophoneConnector_AudioDataReceived);
                    connector.OwnerOutputChanged += this.MicrophoneConnector_OwnerOutputChanged;
                    connector.AutoReconnectStart += this.MicrophoneConnector_AutoReconnectStart;
                    connector.AutoReconnectFailed += this.MicrophoneConnector_AutoReconnectFailed;
                    connector.AutoReconnectSucceed += this.MicrophoneConnector_AutoReconnectSucceed;
                    connector.Disconnected += MicrophoneConnector_Disconnected;
                    connector.ConnectEnded += new CbGeneric<string, ConnectResult>(MicrophoneConnector_ConnectEnded2);
                    connector.BeginConnect(destID);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36K8pU1pp6pOKih", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Sends the failure under 101 and drops the entry without disposing the connector.
        /// </summary>
        private void MicrophoneConnector_AutoReconnectFailed(string ownerID, ConnectResult cause)
        {
            this.SendAutoReconnectFailed(ownerID, SOLTADEX.MultimediaDeviceType.Microphone, cause);
            this.microphoneConnectorManager.Remove(ownerID);
        }

        private void MicrophoneConnector_AutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, SOLTADEX.MultimediaDeviceType.Microphone);
        }

        private void MicrophoneConnector_AutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, SOLTADEX.MultimediaDeviceType.Microphone);
        }

        /// <summary>
        /// Microphone disconnects are reported under 25. The entry is kept only while the connector
        /// is auto-reconnecting.
        /// </summary>
        private void MicrophoneConnector_Disconnected(string ownerID, ConnectorDisconnectedType cause)
        {
            ConnectorDisconnectEventContract contract = new ConnectorDisconnectEventContract(ownerID, SOLTADEX.MultimediaDeviceType.Microphone, cause);
            this.messageSender.SendContract(this.watchEndPoint, 25, contract);

            MicrophoneConnector connector = this.microphoneConnectorManager.Get(ownerID);
            if (connector != null)
            {
                if (!connector.AutoReconnect)
                {//不是自动连接中断的就移除。
                    this.microphoneConnectorManager.Remove(ownerID);
                }
            }
        }

        /// <summary>
        /// Reports the microphone outcome under 21. A failure removes the entry; a success sends
        /// the output state under 24 and no size message.
        /// </summary>
        private void MicrophoneConnector_ConnectEnded2(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult res = new BaseResult();
                res.ResultCode = (int)connectResult;
                res.FailCause = EnumDescription.GetFieldText(connectResult);
                res.OwnerID = ownerID;
                this.messageSender.SendContract(this.watchEndPoint, 21, res);

                if (connectResult != SOLTADEX.Passive.ConnectResult.Succeed)
                {
                    this.microphoneConnectorManager.Remove(ownerID);
                }
                else
                {
                    MicrophoneConnector connector = this.microphoneConnectorManager.Get(ownerID);
                    OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messageSender.SendContract(this.watchEndPoint, 24, ownerOutputContract);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36MxpUf6QVf7j1k", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Sends the same 24 message as after a successful connect.
        /// </summary>
        private void MicrophoneConnector_OwnerOutputChanged(string ownerID)
        {
            MicrophoneConnector connector = this.microphoneConnectorManager.Get(ownerID);
            OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messageSender.SendContract(this.watchEndPoint, 24, ownerOutputContract);
        }

        private void MicrophoneConnector_AudioDataReceived(string ownerID, byte[] data)
        {
        }

        /// <summary>
        /// Removes the entry first, then disconnects and disposes, like RemoveCameraConnector. An
        /// unknown ID is ignored.
        /// </summary>
        public void RemoveMicrophoneConnector(string destID)
        {
            MicrophoneConnector connector = this.microphoneConnectorManager.Get(destID);
            if (connector != null)
            {
                this.microphoneConnectorManager.Remove(destID);
                connector.Disconnect();
                connector.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when no microphone connector is stored for destID.
        /// </summary>
        public void SetMicrophoneMute(string destID, bool mute)
        {
            MicrophoneConnector connector = this.microphoneConnectorManager.Get(destID);
            if (connector != null)
            {
                connector.Mute = mute;
            }
        }


        //Check whether the user's Desktop is connected.
        public DynamicDesktopConnector GetDesktopConnector(string ownerID)
        {
            // Returns null when no desktop connector is stored.
            return this.desktopConnectorManager.Get(ownerID);
        }

        /// <summary>
        /// Follows the same flow as BeginConnectCamera for the desktop. justListen again selects
        /// encoded frames sent directly or decoded frames through PendingFrame. A second call for a
        /// stored owner does nothing.
        /// </summary>
        public void BeginConnectDesktop(string destID, bool justListen)
        {
            try
            {
                if (!desktopConnectorManager.Contains(destID))
                {
                    DynamicDesktopConnector connector = new DynamicDesktopConnector();
                    desktopConnectorManager.Add(destID, connector);
                    connector.JustListen = justListen;
                    if (justListen)
                    {
                        connector.NewFrameEncodedReceived += new CbGeneric<string, byte[]>(DesktopConnector_NewFrameEncodedReceived);
                    }
                    else
                    {
                        connector.NewFrameReceived += new CbGeneric<string, byte[]>(this.DesktopConnector_NewFrameReceived2);
                    }
                    // All handlers are attached before BeginConnect starts the attempt.
                    connector.ConnectEnded += new CbGeneric<string, ConnectResult>(this.DesktopConnector_ConnectEnded2);
                    connector.OwnerOutputChanged += this.DesktopConnector_OwnerOutputChanged;
                    connector.AutoReconnectStart += this.DesktopConnector_AutoReconnectStart;
                    connector.AutoReconnectFailed += this.DesktopConnector_AutoReconnectFailed;
                    connector.AutoReconnectSucceed += this.DesktopConnector_AutoReconnectSucceed;
                    connector.Disconnected += this.DesktopConnector_Disconnected;
                    connector.BeginConnect(destID);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36K8pvFQsMGmcWT", ErrorLevel.High);
            }
        }

        private void DesktopConnector_AutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, SOLTADEX.MultimediaDeviceType.Desktop);
        }

        /// <summary>
        /// Sends the failure under 101 and drops the entry without disposing it.
        /// </summary>
        private void DesktopConnector_AutoReconnectFailed(string ownerID, ConnectResult cause)
        {
            this.SendAutoReconnectFailed(ownerID, SOLTADEX.MultimediaDeviceType.Desktop, cause);
            this.desktopConnectorManager.Remove(ownerID);
        }

        private void DesktopConnector_AutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, SOLTADEX.MultimediaDeviceType.Desktop);
        }

        /// <summary>
        /// Removes the entry, then disconnects and disposes the connector. An unknown owner is
        /// ignored.
        /// </summary>
        public void RemoveDesktopConnector(string ownerID)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector != null)
            {
                this.desktopConnectorManager.Remove(ownerID);
                connector.Disconnect();
                connector.Dispose();
            }
        }

        /// <summary>
        /// Each input forwarder looks up the owner's desktop connector and returns silently if none
        /// is stored. Input for an owner that was removed or never connected is therefore dropped.
        /// </summary>
        public void SendDesktopKeyOperation(string ownerID, int keyCode, bool isDown)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector == null)
            {
                return;
            }

            connector.SendKeyOperation(keyCode, isDown);
        }

        public void SendDesktopMouseMove(string ownerID, Point movePoint)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector == null)
            {
                return;
            }

            connector.SendMouseMove(movePoint);
        }

        public void SendDesktopMouseOperation(string ownerID, Point desPoint, bool buttonDown, bool left)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector != null)
            {
                connector.SendMouseOperation(desPoint, buttonDown, left);
            }
        }

        /// <summary>
        /// No range check is made here. The count sent with the desktop connect result comes from
        /// OwnerDesktopCount.
        /// </summary>
        public void ChangeDesktopOwnerIndex(string ownerID, int index)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector == null)
            {
                return;
            }
            connector.ChangeOwnerDesktopIndex(index);
        }

        /// <summary>
        /// Desktop output changes go out under 46, not the camera's 36.
        /// </summary>
        private void DesktopConnector_OwnerOutputChanged(string ownerID)
        {
            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
            this.messageSender.SendContract(this.watchEndPoint, 46, ownerOutputContract);
        }

        /// <summary>
        /// Encoded desktop frames use the same test on data[4] as the camera handler and are sent
        /// at once under 43. No cursor is drawn on this path, because only decoded frames carry an
        /// anchor.
        /// </summary>
        private void DesktopConnector_NewFrameEncodedReceived(string ownerID, byte[] data)
        {
            int msgType = data[4] & 0x1f;
            bool isI = (msgType == 5 || msgType == 7 || msgType == 8);

            NewFrameReceivedContract contract = new NewFrameReceivedContract();
            contract.OwnerID = ownerID;
            contract.Base64 = Convert.ToBase64String(data);
            contract.IsIFrame = isI;
            this.messageSender.SendContract(this.watchEndPoint, 43,
                contract);
        }

        /// <summary>
        /// Decoded desktop frames share the PendingFrame slot with camera frames. While a camera
        /// frame waits, desktop frames are reported to frameReceivedHandler and dropped, and the
        /// reverse also holds.
        /// </summary>
        private void DesktopConnector_NewFrameReceived2(string ownerID, byte[] data)
        {
            try
            {
                if (this.PendingFrame != null)
                {
                    CbGeneric<string, MultimediaDeviceType> handler = this.frameReceivedHandler;
                    if (handler != null)
                    {
                        handler(ownerID, MultimediaDeviceType.Desktop);
                    }
                }
                else//有一帧就发一帧。
                {
                    DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
                    PopupMessage cameraFrame = new PopupMessage();
                    // 43 tells DoDetect to draw the anchor as a cursor.
                    cameraFrame.MessageType = 43;
                    cameraFrame.SetPayload(data);
                    cameraFrame.SetSize(connector.VideoSize);
                    cameraFrame.SetText(ownerID);
                    // The anchor is the connector's cursor location only when ShowMouseCursor is
                    // on; otherwise it is null and DoDetect draws nothing. The Nullable<Point>
                    // cast gives both branches of the conditional the same type.
                    cameraFrame.SetAnchor((connector.ShowMouseCursor) ? (Nullable<Point>)connector.MouseCursorLocation : null);
                    this.PendingFrame = cameraFrame;
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36MxpwCSRrQ5UCw", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Desktop disconnects are reported under 47. The entry is removed unless the connector is
        /// auto-reconnecting.
        /// </summary>
        private void DesktopConnector_Disconnected(string ownerID, ConnectorDisconnectedType cause)
        {
            ConnectorDisconnectEventContract contract = new ConnectorDisconnectEventContract(ownerID, SOLTADEX.MultimediaDeviceType.Desktop, cause);
            this.messageSender.SendContract(this.watchEndPoint, 47, contract);

            DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
            if (connector != null)
            {
                if (!connector.AutoReconnect)
                {//不是自动连接中断的就移除。
                    this.desktopConnectorManager.Remove(ownerID);
                }
            }
        }

        /// <summary>
        /// Reports the desktop outcome under 41. On success, the size message under 45 carries
        /// OwnerDesktopCount where the camera and whiteboard send 1, and the output state follows
        /// under 46.
        /// </summary>
        private void DesktopConnector_ConnectEnded2(string ownerID, ConnectResult connectResult)
        {
            try
            {
                BaseResult result = new BaseResult();
                result.ResultCode = (int)connectResult;
                result.FailCause = EnumDescription.GetFieldText(connectResult);
                result.OwnerID = ownerID;
                this.messageSender.SendContract(this.watchEndPoint, 41, result);

                if (connectResult != SOLTADEX.Passive.ConnectResult.Succeed)
                {
                    this.desktopConnectorManager.Remove(ownerID);
                }
                else
                {
                    DynamicDesktopConnector connector = this.desktopConnectorManager.Get(ownerID);
                    SizeChangedContract sizeContract = new SizeChangedContract(ownerID, connector.VideoSize, connector.OwnerDesktopCount);
                    this.messageSender.SendContract(this.watchEndPoint, 45, sizeContract);

                    OwnerOutputChangedContract ownerOutputContract = new OwnerOutputChangedContract(ownerID, connector.OwnerOutput);
                    this.messageSender.SendContract(this.watchEndPoint, 46, ownerOutputContract);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(17396), ErrorLevel.High);
            }
        }

        //Access the whiteboard.
        public DynamicWhiteBoardConnector GetWhiteBoardConnector(string ownerID)
        {
            // Returns null when no whiteboard connector is stored.
            return this.whiteBoardConnectorManager.Get(ownerID);
        }

        /// <summary>
        /// Creates a whiteboard connector around a new WhiteBoardPanel unless one is already stored
        /// for destID. Unlike camera and desktop, no frame or output events are wired; view events
        /// are hooked only after a successful connect, in WhiteBoardConnector_ConnectEnded.
        /// </summary>
        public void BeginConnectWhiteBoardConnector(string destID)
        {
            try
            {
                if (!whiteBoardConnectorManager.Contains(destID))
                {
                    // The panel gets the sender, endpoint, owner ID and the local user ID (which
                    // Initialize stores in rootDirectory). It is kept in Tag so code holding only
                    // the connector can reach it.
                    WhiteBoardPanel helper = new WhiteBoardPanel(this.messageSender, this.watchEndPoint, destID, rootDirectory);
                    // The panel needs the image converter factory and logger set in Initialize, so
                    // this call has to come after Initialize.
                    helper.SetDependencies(this.imageConverterFactory, logger);
                    DynamicWhiteBoardConnector connector = new DynamicWhiteBoardConnector(helper);
                    connector.Tag = helper;
                    // Stored before any event is wired and before BeginConnect, like the other
                    // device types.
                    whiteBoardConnectorManager.Add(destID, connector);
                    connector.ConnectEnded += this.WhiteBoardConnector_ConnectEnded;
                    connector.Disconnected += this.WhiteBoardConnector_Disconnected;
                    connector.AutoReconnectStart += this.WhiteBoardConnector_AutoReconnectStart;
                    connector.AutoReconnectFailed += this.WhiteBoardConnector_AutoReconnectFailed;
                    connector.AutoReconnectSucceed += this.WhiteBoardConnector_AutoReconnectSucceed;
                    connector.BeginConnect(destID);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36K8p74dCJ51wwg", ErrorLevel.High);
            }
        }

        /// <summary>
        /// Sends one JSON message under 124 for each view ID found on the owner's current page; the
        /// pageID argument is not used. Example: three IDs, one of them absent from the page, give
        /// two messages. With no current page, nothing is sent.
        /// </summary>
        private void WhiteBoardConnector_ViewChangedPassive(string ownerID, int pageID, List<string> viewIDList)
        {
            SOLTADEX.Paint.Page page = this.GetWhiteBoardCurrentPage(ownerID);
            if (page != null)
            {
                foreach (string viewID in viewIDList)
                {
                    SOLTADEX.Paint.IView view = page.GetView(viewID);
                    if (view == null)
                    {
                        continue;
                    }
                    PassiveViewChangedContract contract = new PassiveViewChangedContract();
                    contract.DestID = ownerID;
                    contract.View = view;
                    // The contract is serialized to JSON and sent with SendToClient, not
                    // SendContract, like the other whiteboard view messages.
                    string jsonStr = JsonConvert.SerializeObject(contract);
                    this.messageSender.SendToClient(this.watchEndPoint, 124, jsonStr);
                }
            }
        }

        /// <summary>
        /// Sends a removal notice under 125 with the owner, page and view IDs. Nothing is looked
        /// up, so it is sent even if the connector is gone.
        /// </summary>
        private void WhiteBoardConnector_ViewRemovedPassive(string ownerID, int pageID, string viewID)
        {
            WhiteBoardViewRemovedPassiveContract contract = new WhiteBoardViewRemovedPassiveContract();
            contract.OwnerID = ownerID;
            contract.PageID = pageID;
            contract.ViewID = viewID;
            string jsonStr = JsonConvert.SerializeObject(contract);
            this.messageSender.SendToClient(this.watchEndPoint, 125, jsonStr);
        }

        private void WhiteBoardConnector_NeedRefreshPage4Web(string ownerID)
        {//모델이 변경되어서 새로 로딩해야되는경우
            // Only the owner ID is sent, as plain text, under 142. The log line then records the
            // message type and endpoint.
            this.messageSender.SendToClient(this.watchEndPoint, 142, ownerID);
            this.messageSender.GetLogger().LogWithTime(string.Format("送达消息[MessageType:{0}] [WatchAddr:{1}]", 142, this.watchEndPoint));
        }

        private void WhiteBoardConnector_AutoReconnectSucceed(string ownerID)
        {
            this.SendAutoReconnectSucceed(ownerID, SOLTADEX.MultimediaDeviceType.WhiteBoard);
        }

        /// <summary>
        /// Sends the failure under 101 and drops the entry without disposing it.
        /// </summary>
        private void WhiteBoardConnector_AutoReconnectFailed(string ownerId, ConnectResult cause)
        {
            this.SendAutoReconnectFailed(ownerId, SOLTADEX.MultimediaDeviceType.WhiteBoard, cause);
            this.whiteBoardConnectorManager.Remove(ownerId);
        }

        private void WhiteBoardConnector_AutoReconnectStart(string ownerID)
        {
            this.SendAutoReconnectStart(ownerID, SOLTADEX.MultimediaDeviceType.WhiteBoard);
        }

        /// <summary>
        /// Whiteboard disconnects are reported under 64. The entry stays only while the connector
        /// is auto-reconnecting.
        /// </summary>
        private void WhiteBoardConnector_Disconnected(string ownerID, ConnectorDisconnectedType cause)
        {
            ConnectorDisconnectEventContract contract = new ConnectorDisconnectEventContract(ownerID, SOLTADEX.MultimediaDeviceType.WhiteBoard, cause);
            this.messageSender.SendContract(this.watchEndPoint, 64, contract);

            DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(ownerID);
            if (connector != null)
            {
                if (!connector.AutoReconnect)
                {//不是自动连接中断的就移除。
                    this.whiteBoardConnectorManager.Remove(ownerID);
                }
            }
        }

        /// <summary>
        /// Reports the whiteboard outcome under 61. A null or empty owner ID ends the handler with
        /// no message and no removal.
        /// </summary>
        private void WhiteBoardConnector_ConnectEnded(string ownerID, ConnectResult connectResult)
        {
            try
            {
                if (string.IsNullOrEmpty(ownerID))
                {
                    return;
                }

                BaseResult res = new BaseResult();
                res.ResultCode = (int)connectResult;
                res.FailCause = EnumDescription.GetFieldText(connectResult);
                res.OwnerID = ownerID;
                this.messageSender.SendContract(this.watchEndPoint, 61, res);

                if (connectResult != SOLTADEX.Passive.ConnectResult.Succeed)
                {
                    this.whiteBoardConnectorManager.Remove(ownerID);
                }
                else
                {
                    // On success the stored connector is wrapped in a
                    // DynamicWhiteBoardConnectorPlus, whose view-changed, view-removed and refresh
                    // events go to the handlers above. This class keeps no field reference to the
                    // wrapper.
                    DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(ownerID);
                    DynamicWhiteBoardConnectorPlus connectorPlus = new DynamicWhiteBoardConnectorPlus(ownerID, connector);
                    connectorPlus.ViewChangedPassive += this.WhiteBoardConnector_ViewChangedPassive;
                    connectorPlus.ViewRemovedPassive += this.WhiteBoardConnector_ViewRemovedPassive;
                    connectorPlus.NeedRefreshPage4Web += this.WhiteBoardConnector_NeedRefreshPage4Web;

                    // The page size goes out under 65 with count 1.
                    SizeChangedContract sizeContract = new SizeChangedContract(ownerID, connector.PageSize, 1);
                    this.messageSender.SendContract(this.watchEndPoint, 65, sizeContract);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "lAP36MxpUf6QVf7j1k", ErrorLevel.High);
            }
        }


        /// <summary>
        /// Removes the entry before disconnecting and disposing, like the other Remove methods,
        /// then requests a garbage collection. An unknown ID returns at once.
        /// </summary>
        public void RemoveWhiteBoardConnector(string destID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(destID);
            if (connector == null)
            {
                return;
            }

            this.whiteBoardConnectorManager.Remove(destID);
            connector.Disconnect();
            connector.Dispose();
            GC.Collect();
        }

        // 와이트보드컨넥터기능---------------------------------------------------------------------------

        internal SOLTADEX.Paint.IWork GetWhiteBoardCurrentWork(string ownerID)
        {
            // Null when no connector is stored; otherwise whatever CurrentWork holds, which may
            // itself be null.
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(ownerID);
            if (connector == null)
            {
                return null;
            }
            return connector.CurrentWork;
        }

        /// <summary>
        /// Null when there is no connector or no current work; otherwise that work's current page.
        /// The view-changed handler uses it to resolve view IDs.
        /// </summary>
        internal SOLTADEX.Paint.Page GetWhiteBoardCurrentPage(string ownerId)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(ownerId);
            if (connector == null)
            {
                return null;
            }
            SOLTADEX.Paint.IWork work = connector.CurrentWork;
            SOLTADEX.Paint.Page page = (work == null) ? null : work.CurrentPage;
            return page;
        }

        /// <summary>
        /// Renders the current page of a stored whiteboard through the UI dispatcher, and returns
        /// null for an unknown destID.
        /// </summary>
        public SOLTADEX.Passive.SoltadexImage GetWhiteBoardImage(string destID)
        {
            DynamicWhiteBoardConnector connector = this.whiteBoardConnectorManager.Get(destID);
            if (connector != null)
            {
                return SOLTADEX.GlobalUtil.UiDispatcher.GetCurrentPageImage(connector);
            }
            return null;
        }
    }


}
