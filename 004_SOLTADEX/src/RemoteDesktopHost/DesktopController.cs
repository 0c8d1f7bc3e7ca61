using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;


namespace RemoteDesktopHost
{
    using Video.RateControl;
    using DeviceFramework;
    using ESBasic;
    using ESBasic.Loggers;
    using SOLTADEX.Passive.Core;
    using KeyCounting;
    using VideoCapture.Encoding;
    using Conferencing.Client;
    using X11Native;
    using ScreenCapture;
    using InputSimulation;
    using PropertySerialization;
    using DeviceUtilities;
 
    class DesktopController: FrameRateController, IMultimediaDeviceSession, IDisposable
    {
        private MeetingClient meetingClient;
        private string ownerId;

        public SOLTADEX.MultimediaDeviceType MultimediaDeviceType
        {
            get { return SOLTADEX.MultimediaDeviceType.Desktop; }
        }
        
        private KeyCounter guestCounter;
        private IVideoCodecFactory videoCodecFactory;
        private VideoCaptureEncoder encoder;

        private ESBasic.Loggers.IAgileLogger logger;
        private float scaleX;
        private float scaleY;
        private bool captureEnabled;
        private bool outputDesktop;
        private bool allowControl;
        private short frameIndex;
        private volatile int heartbeatCount;
        private volatile bool refreshRequested;
        private string channelId;
        private object captureLocker;

        public bool IsOpened()
        {
            return this.captureEnabled;
        }

        public bool IsStreaming()
        {
            // This device never reports itself as suspended.
            return false;
        }

        public bool OutputDesktop
        {
            get { return this.outputDesktop; }
            set
            {
                // An unchanged value returns early, so guests are not notified twice.
                if (value == this.outputDesktop)
                    return;

                this.outputDesktop = value;

                // Guests learn the new state (notification type 1) before capture starts or stops.
                if (this.guestCounter.KeyCount() > 0)
                    this.meetingClient.BroadcastNotify(this.channelId, MultimediaDeviceType, 1, BitConverter.GetBytes(this.outputDesktop), this.guestCounter.ContainsCurrentKey());

                if (this.outputDesktop)
                {
                    this.TryStartCapture();
                    return;
                }

                this.encoder.BeginStop();
            }
        }



        public int GetFrameRate()
        {
            return this.encoder.GetQuantCoef();
        }

        public void SetFrameRate(int frameRate)
        {
            this.encoder.SetQuantCoef(frameRate);
        }

        public bool GetAllowControl()
        {
            return this.allowControl;
        }
        public void SetAllowControl(bool allow)
        {
            if (allow == this.allowControl)
                return;

            this.allowControl = allow;

            this.meetingClient.BroadcastNotify(this.channelId, MultimediaDeviceType, 2, BitConverter.GetBytes(this.allowControl), this.guestCounter.ContainsCurrentKey());
        }
        public System.Drawing.Rectangle? GetCursorRegion()
        {
            ScreenRegionMapper virtualScreenCaptor = (ScreenRegionMapper)(object)this.encoder.GetCapturer();
            return virtualScreenCaptor.GetCaptureRegion();
        }

        public DesktopController(string guid, MeetingClient meetingClient, SOLTADEX.Passive.Core.IVideoCodecFactory videoCodecFactory, int frameRate, int encodeQuality, int captureMode, System.Nullable<Rectangle> desktopBounds, float preLoadScreenCaptureTime, ESBasic.Loggers.IAgileLogger logger)
        {
            // Scales of 1 leave coordinates unchanged if GetUnitScale fails before assigning them.
            // The failure is only logged.
            this.scaleX = 1;
            this.scaleY = 1;
            this.captureEnabled = true;
            this.outputDesktop = true;
            this.allowControl = true;
            frameIndex = 0;
            heartbeatCount = 0;
            refreshRequested = false;
            captureLocker = new object();

            try
            {
                X11Interop.GetUnitScale(out this.scaleX, out this.scaleY);
            }
            catch (System.Exception ex)
            {
                logger.Log(ex, SOLTADEX.Language.Strings.PreLoadScreenCaptureFail, ErrorLevel.Serious);
            }
            this.guestCounter = new KeyCounter(guid);
            this.ownerId = guid;
            this.meetingClient = meetingClient;
            this.videoCodecFactory = videoCodecFactory;
            this.logger = logger;

            // Target and current rate both start at the configured rate.
            this.TargetFrameRate = frameRate;
            this.CurrentFrameRate = frameRate;
            CaptureContext captor = new FrameDiscardPolicy(MultimediaDeviceType);
            this.Capturer = new ScreenVideoCapturer(frameRate, captureMode, desktopBounds, preLoadScreenCaptureTime, logger);
            // The first argument is true only when the capturer cannot output YUV420p itself.
            this.encoder = new VideoCaptureEncoder(!this.Capturer.SupportOutputYuv420p, logger, this.Capturer, captor, this.videoCodecFactory, encodeQuality, frameRate);
            this.encoder.VideoCaptured += new CbGeneric<VideoCaptureEncoder, byte[], bool, System.DateTime>(this.OnVideoCaptured);
            this.encoder.AddYuv420pHandler(new ESBasic.CbGeneric<VideoCaptureEncoder, byte[]>(this.OnYuv420pCaptured));
            this.encoder.VideoError += new CbGeneric<VideoCaptureEncoder, System.Exception>(this.OnVideoError);
            this.encoder.VideoSizeChanged += new CbGeneric<VideoCaptureEncoder, System.Drawing.Size>(this.OnVideoSizeChanged);


            this.meetingClient.AddHeartbeatHandler(new CbGeneric(this.OnHeartbeat));
        }
        

        /// <summary>
        /// Sends the unencoded image only to the owner, and only when the owner is watching and
        /// UseOriginImage4Myself is set. Frame index and coefficient are sent as 0.
        /// </summary>
        private void OnYuv420pCaptured(VideoCaptureEncoder sender, byte[] imageData)
        {
            if (!this.guestCounter.ContainsCurrentKey())
                return;

            if (!SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
                return;

            byte[] data = imageData;
            SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract desktopFrameContract = new SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract(SOLTADEX.GlobalUtil.UiDispatcher.GetCursorPosition(), data);
            byte[] frameBytes = Serializer.GetInstance().Serialize<SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract>(desktopFrameContract);
            this.meetingClient.SendVideoFrame(MultimediaDeviceType, this.ownerId, 0, 0, frameBytes);
        }

        private void OnVideoSizeChanged(VideoCaptureEncoder sender, System.Drawing.Size size)
        {
            // Notification type 0 carries the same DesktopInfoContract that ReceiveData returns
            // for type 0.
            SOLTADEX.Passive.RemoteDesktop.DesktopInfoContract desktopInfoContract = new SOLTADEX.Passive.RemoteDesktop.DesktopInfoContract(size, this.outputDesktop, this.allowControl, SOLTADEX.Passive.Video.MachineType.DotNET);
            this.meetingClient.BroadcastNotify(this.channelId, MultimediaDeviceType, 0, Serializer.GetInstance().Serialize<SOLTADEX.Passive.RemoteDesktop.DesktopInfoContract>(desktopInfoContract), this.guestCounter.ContainsCurrentKey());
            
        }

        private void OnVideoError(VideoCaptureEncoder sender, System.Exception ex)
        {
            this.logger.Log(ex, SOLTADEX.Language.Strings.CaptureDesktopError, ErrorLevel.Normal);
        }

        private void OnVideoCaptured(VideoCaptureEncoder sender, byte[] key, bool isKeyFrame, System.DateTime timeStamp)
        {
            if (key == null || this.guestCounter.KeyCount() == 0)
                return;

            // In UseOriginImage4Myself mode the owner gets raw frames from OnYuv420pCaptured. With
            // index 0 there is no one else to encode for, so the frame is dropped here.
            if (this.guestCounter.GetCurrentKeyIndex() == 0 && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
                return;

            // Key frames reset the index to 0 and other frames count up from it. The short wraps
            // to a negative value after 32767 frames without a key frame.
            if (isKeyFrame)
                this.frameIndex = 0;
            else
                this.frameIndex++;

            byte[] data = key;
            SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract desktopFrameContract = new SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract(SOLTADEX.GlobalUtil.UiDispatcher.GetCursorPosition(), data);
            byte[] frameBytes = Serializer.GetInstance().Serialize<SOLTADEX.Passive.RemoteDesktop.DesktopFrameContract>(desktopFrameContract);

            if (this.guestCounter.ContainsCurrentKey() && !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
                this.meetingClient.SendVideoFrame(MultimediaDeviceType, this.ownerId, this.frameIndex, (byte)this.encoder.GetQuantCoef(), frameBytes);

            // An index of 0 sends nothing further. An index of 1 sends the frame straight to the
            // key from GetNextKey. Any higher index broadcasts it on the channel.
            if (this.guestCounter.GetCurrentKeyIndex() == 0)
                return;

            if (this.guestCounter.GetCurrentKeyIndex() == 1)
            {
                this.meetingClient.SendVideoFrame(MultimediaDeviceType, this.guestCounter.GetNextKey(), this.frameIndex, (byte)this.encoder.GetQuantCoef(), frameBytes);
                return;
            }

            this.meetingClient.BroadcastVideoFrame(MultimediaDeviceType, this.channelId, this.frameIndex, (byte)this.encoder.GetQuantCoef(), frameBytes);
        }

        public void RequestRefresh()
        {
            this.refreshRequested = true;
        }

        private void OnHeartbeat()
        {
            this.heartbeatCount++;
            if (this.heartbeatCount < 10)
                return;

            this.heartbeatCount = 0;
            if (!this.refreshRequested)
                return;

            this.refreshRequested = false;
            this.encoder.RequestKeyFrame();
        }



        public void ApplyRegion(int clientConuntType, System.Nullable<Rectangle> desktopBounds, float scale)
        {
            ScreenRegionMapper virtualScreenCaptor = (ScreenRegionMapper)(object)this.encoder.GetCapturer();
            virtualScreenCaptor.ChangeCaptureRegion(clientConuntType, desktopBounds, scale);
        }

   
        /// <summary>
        /// This must run before any broadcast, because channelId stays null until then. The id is
        /// derived from the owner id and the device type.
        /// </summary>
        public void Open()
        {
            this.channelId = SessionLookup.FormatDeviceMessage(this.ownerId, MultimediaDeviceType);
            this.meetingClient.GetBroadcastChannel().CreateGroup(this.channelId);
            this.meetingClient.GetBroadcastChannel().JoinGroup(this.channelId);
        }

        public List<string> GetGuests()
        {
            return this.guestCounter.Keys();
        }



        public void AddGuest(String guestIP)
        {
            this.guestCounter.Increment(guestIP);
            // The encoder stays enabled when the index is above 0 or when the owner needs encoded
            // frames. The same rule is recomputed after every join and leave.
            this.encoder.SetEnabled(this.guestCounter.GetCurrentKeyIndex() > 0 || !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself);
            // The owner is counted as a viewer but is never added to or removed from the broadcast
            // channel.
            if (guestIP != this.ownerId)
                this.meetingClient.GetBroadcastChannel().AddMember(this.channelId, guestIP);

            // Capture starts on the thread pool so the caller is not blocked by encoder startup.
            System.Threading.Tasks.Task.Run(()=>this.TryStartCapture());
        }

        private void TryStartCapture()
        {
            // The lock plus the IsCapturing check inside it ensure that concurrent joins and
            // OutputDesktop changes start the encoder only once. Capture starts only when someone
            // is watching and output is on.
            lock (this.captureLocker)
            {
                try
                {
                    if (!this.encoder.IsCapturing && this.guestCounter.KeyCount() > 0 && this.outputDesktop)
                    {
                        this.encoder.Start();
                    }
                }
                catch (System.Exception e)
                {
                    this.logger.Log(e, SOLTADEX.Language.Strings.StopCaptureDesktopError, ESBasic.Loggers.ErrorLevel.Normal);
                }
            }

        }


        public bool HasGuest(string guestIP)
        {
            return this.guestCounter.ContainsKey(guestIP);
        }

        public void RemoveGuest(String guestIP)
        {
            this.RemovePending(guestIP);
            this.guestCounter.Decrement(guestIP);
            this.encoder.SetEnabled(this.guestCounter.GetCurrentKeyIndex() > 0 || !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself);
            if (guestIP != this.ownerId)
                this.meetingClient.GetBroadcastChannel().RemoveMember(this.channelId, guestIP);

            // Only when the last guest leaves is the encoder stopped. The capturer then returns to
            // TargetFrameRate, so the next session starts from the target rather than from an
            // adjusted rate.
            if (this.guestCounter.KeyCount() != 0)
                return;

            this.encoder.Stop();
            this.Capturer.ChangeFrameRate(this.TargetFrameRate);
        }







        public void HandleData(String guestIP, int type, byte[] bytes)
        {
            // Messages from guests that have not joined are ignored.
            if (!this.guestCounter.ContainsKey(guestIP))
                return;

            // Key frame (15) and frame-rate (16) requests are served even when remote control is
            // off.
            if (type == 15)
            {
                this.encoder.RequestKeyFrame();
                return;
            }

            if (type == 16)
            {
                this.AdjustFrameRate(guestIP);
                return;
            }

            // Input types 1 to 6 act only while control is allowed. Otherwise they reach the
            // checks below, match none of them, and are ignored.
            if (this.allowControl)
            {
                if (type == 1)
                {
                    SOLTADEX.Passive.RemoteDesktop.KeyboardCommandContract keyboardCommandContract = Serializer.GetInstance().Deserialize<SOLTADEX.Passive.RemoteDesktop.KeyboardCommandContract>(bytes, 0);
                    X11InputSimulator.SendKey((byte)keyboardCommandContract.KeyValue, keyboardCommandContract.Down);
                    return;
                }

                if (type == 5)
                {
                    string text = System.Text.Encoding.UTF8.GetString(bytes);
                    X11InputSimulator.TypeText(text);
                    return;
                }

                if (type == 2)
                {
                    SOLTADEX.Passive.RemoteDesktop.MousePressCommandContract mousePressCommandContract = Serializer.GetInstance().Deserialize<SOLTADEX.Passive.RemoteDesktop.MousePressCommandContract>(bytes, 0);
                    // The guest sends a point relative to the capture region. Adding the region's
                    // origin and dividing by the unit scale gives the X11 point; for example,
                    // X=100, region X=1920 and scaleX=2 give (100+1920)/2 = 1010.
                    int xx = (int)((mousePressCommandContract.Location.X + this.GetCursorRegion().Value.X) / this.scaleX);
                    int yy = (int)((mousePressCommandContract.Location.Y + this.GetCursorRegion().Value.Y) / this.scaleY);
                    X11InputSimulator.SimulateMouseClick(mousePressCommandContract.LeftBuffon, mousePressCommandContract.Down, new System.Drawing.Point(xx, yy));
                    return;
                }

                if (type == 6)
                {
                    SOLTADEX.Passive.RemoteDesktop.MousePressCommandContract mousePressCommandContract = Serializer.GetInstance().Deserialize<SOLTADEX.Passive.RemoteDesktop.MousePressCommandContract>(bytes, 0);
                    int xx = (int)((mousePressCommandContract.Location.X + this.GetCursorRegion().Value.X) / this.scaleX);
                    int yy = (int)((mousePressCommandContract.Location.Y + this.GetCursorRegion().Value.Y) / this.scaleY);
                    System.Drawing.Point point = new System.Drawing.Point(xx, yy);
                    // Two press/release pairs of the left button at the same point make a double
                    // click. Each press must come before its release.
                    X11InputSimulator.SimulateMouseClick(true, true, point);
                    X11InputSimulator.SimulateMouseClick(true, false, point);
                    X11InputSimulator.SimulateMouseClick(true, true, point);
                    X11InputSimulator.SimulateMouseClick(true, false, point);
                    return;
                }

                if (type == 3)
                {
                    SOLTADEX.Passive.RemoteDesktop.MouseMoveContract mouseMoveContract = Serializer.GetInstance().Deserialize<SOLTADEX.Passive.RemoteDesktop.MouseMoveContract>(bytes, 0);
                    int xx = (int)((mouseMoveContract.Location.X + GetCursorRegion().Value.X) / this.scaleX);
                    int yy = (int)((mouseMoveContract.Location.Y + GetCursorRegion().Value.Y) / this.scaleY);
                    X11InputSimulator.MoveMouse(new System.Drawing.Point(xx, yy));
                    return;
                }

                if (type == 4)
                {
                    SOLTADEX.Passive.RemoteDesktop.MouseWheelContract mouseWheelContract = Serializer.GetInstance().Deserialize<SOLTADEX.Passive.RemoteDesktop.MouseWheelContract>(bytes, 0);
                    X11InputSimulator.ScrollWheel(mouseWheelContract.Delta);
                    return;
                }
            }

            // Types 11, 12 and 17 are handled whether or not control is allowed.
            if (type == 11)
            {
                this.OutputDesktop = BitConverter.ToBoolean(bytes, 0);
                return;
            }

            if (type == 12)
            {
                // BitConverter.ToInt32 throws if fewer than 4 bytes arrive.
                int fps = BitConverter.ToInt32(bytes, 0);
                this.SetFrameRate(fps);
                return;
            }

            if (type == 17)
            {
                int screenIndex = BitConverter.ToInt32(bytes, 0);
                // Indexes outside 0 up to GetStubValue are ignored. The same value reaches guests
                // as the Tag in RequestConnection.
                if (screenIndex >= 0 && screenIndex < X11Interop.GetStubValue())
                {
                    this.ApplyRegion(screenIndex, null, 1f);
                }
            }
        }

        public byte[] ReceiveData(string guestIP, int type, byte[] bytes)
        {
            // Only type 0 is answered. Every other type yields null.
            if (type == 0)
            {
                return Serializer.GetInstance().Serialize<SOLTADEX.Passive.RemoteDesktop.DesktopInfoContract>(new SOLTADEX.Passive.RemoteDesktop.DesktopInfoContract(this.encoder.VideoSizeRevised, this.outputDesktop, this.allowControl, SOLTADEX.Passive.Video.MachineType.DotNET));
            }

            return null;
        }

        public void Dispose()
        {
            // The heartbeat handler is detached first so that OnHeartbeat cannot request a key
            // frame from an encoder that is being disposed.
            this.meetingClient.RemoveHeartbeatHandler(new CbGeneric(this.OnHeartbeat));
            this.encoder.BeginStop();
            this.encoder.Dispose();
        }

        public void Close()
        {
            this.ResetPending();
            this.guestCounter.Clear();
            this.encoder.BeginStop();
        }

        public SOLTADEX.Contracts.ConnectResponseContract RequestConnection(string guestIP)
        {
            // The response reports the current video size and output/control flags, so a new guest
            // starts in the same state that others were notified of.
            return new SOLTADEX.Contracts.ConnectResponseContract()
            {
                Result = SOLTADEX.Passive.ConnectResult.Succeed,
                VideoSize = this.encoder.VideoSizeRevised,
                Output = this.outputDesktop,
                AllowControl = this.allowControl,
                MachineType = SOLTADEX.Passive.Video.MachineType.DotNET,
                Tag = X11Interop.GetStubValue().ToString()
            };
        }

        internal static bool IsDesktopAvailable()
        {
            return true;
        }

        internal static bool IsWebCaptureAvailable()
        {
            return false;
        }

    }
}
