using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CameraHost
{
    /// <summary>
    /// 内部类,不向外公开
    /// </summary>
    class CameraController : Video.RateControl.FrameRateController, 
                             DeviceFramework.IMultimediaDeviceSession, 
                             IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Written as GetCurrentKeyIndex() &gt; 0 in StartCaptureIfNeeded and RemoveGuest, and read on the
        /// capture path in CheckAndFireVideoCaptured, so it is volatile to keep that read current.
        /// </summary>
        private volatile bool m_hasGuests;
        private string m_ownerID;
        private KeyCounting.KeyCounter m_guestManager;
        private Conferencing.Client.MeetingClient m_commImpProxy;
        private VideoCapture.Encoding.VideoCaptureEncoder m_cameraAndScreenImp;
        private ESBasic.Loggers.IAgileLogger m_log;
        private int m_cameraIndex;
        private int m_defaultQuality;
        private SOLTADEX.Passive.Core.IVideoCapturerFactory m_videoCapturerFactory;
        private SOLTADEX.Passive.Core.IVideoCodecFactory m_videoCodecFactory;
        private VideoCapture.ScalingVideoCapturer m_videoCaptureWrap;
        private volatile int m_heartbeatCount;
        private volatile bool m_keyFrameRequested;
        private short m_frameIndex;
        private object m_syncLocker = new object();
        /// <summary>
        /// Once set, IsDeviceInUseByOthers answers false without probing the camera again.
        /// </summary>
        private bool m_cameraStateChecked;
        /// <summary>
        /// Held by AddGuest and by the in-use probe, so the camera is not probed while a guest is
        /// being added.
        /// </summary>
        private object m_bugfixGuestsLocker = new object();
        private string m_thisIsDeviceCommunicationID;
        private bool m_needVideo;
        private bool m_isRealCamera;
        private object m_captureLocker = new object();
        #endregion Private Fields

        public CameraController(string ownerID, Conferencing.Client.MeetingClient meetingClient, int cameraIndex, Size videoSize, int frameRate, int encodeQuality, SOLTADEX.Passive.Core.IVideoCapturerFactory videoCapturerFactory, SOLTADEX.Passive.Core.IVideoCodecFactory videoCodecFactory, ESBasic.Loggers.IAgileLogger logger)
        {
            this.m_ownerID = ownerID;
            this.m_commImpProxy = meetingClient;
            this.m_cameraIndex = cameraIndex;
            this.m_defaultQuality = encodeQuality;
            this.m_videoCapturerFactory = videoCapturerFactory;
            this.m_videoCodecFactory = videoCodecFactory;
            this.m_log = logger;
            this.m_needVideo = true;
            this.m_guestManager = new KeyCounting.KeyCounter(ownerID);
            this.TargetFrameRate = frameRate;
            this.CurrentFrameRate = frameRate;

            // The same choice as SwitchCamera: the factory's capturer when it gives one, else the
            // camera device itself.
            if (videoCapturerFactory != null)
            {
                this.Capturer = videoCapturerFactory.CreateVideoCapturer(cameraIndex);
            }
            if (this.Capturer == null)
            {
                this.Capturer = new VideoCapture.VideoCapturer(videoSize, frameRate, cameraIndex, logger);
                this.m_isRealCamera = true;
            }

            this.m_cameraAndScreenImp = new VideoCapture.Encoding.VideoCaptureEncoder(!this.Capturer.SupportOutputYuv420p, logger, this.Capturer, new VideoCapture.Encoding.FrameDiscardPolicy(this.MultimediaDeviceType), videoCodecFactory, encodeQuality, frameRate);
            this.m_cameraAndScreenImp.VideoCaptured += new ESBasic.CbGeneric<VideoCapture.Encoding.VideoCaptureEncoder, byte[], bool, DateTime>(this.CheckAndFireVideoCaptured);
            this.m_cameraAndScreenImp.VideoError += new ESBasic.CbGeneric<VideoCapture.Encoding.VideoCaptureEncoder, Exception>(this.CheckAndFireDeviceErrorOccurred);
            this.m_cameraAndScreenImp.VideoSizeChanged += new ESBasic.CbGeneric<VideoCapture.Encoding.VideoCaptureEncoder, Size>(this.CheckAndFireVideoSizeRevisedChanged);
            this.m_cameraAndScreenImp.FrameDiscarded += new ESBasic.CbGeneric<int, int>(this.CheckAndFireCurFpsChanged);
            this.m_cameraAndScreenImp.AddYuv420pHandler(new ESBasic.CbGeneric<VideoCapture.Encoding.VideoCaptureEncoder, byte[]>(this.SendOriginImageToOwner));
            this.m_commImpProxy.AddHeartbeatHandler(new ESBasic.CbGeneric(this.OnHeartbeat));
        }

        #region Public Events
        public event ESBasic.CbGeneric<SOLTADEX.MultimediaDeviceType, int, string> DeviceErrorOccurred;

        public event ESBasic.CbGeneric<int, int> CurFpsChanged;

        public event ESBasic.CbGeneric<Size> VideoSizeRevisedChanged;

        public event ESBasic.CbGeneric<string, bool> GuestJoinChanged;
        #endregion Public Events

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RequestKeyFrame()
        {
            // This only raises a flag. OnHeartbeat issues the key frame later, so several requests
            // in one ten-heartbeat window produce a single key frame.
            this.m_keyFrameRequested = true;
        }

        /// <summary>
        /// 每10次心跳才处理一次关键帧请求。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHeartbeat()
        {
            this.m_heartbeatCount++;
            if (this.m_heartbeatCount < 10)
            {
                return;
            }

            // The counter resets whether or not a request is pending, so a request made just after
            // a reset waits up to ten heartbeats.
            this.m_heartbeatCount = 0;
            if (!this.m_keyFrameRequested)
            {
                return;
            }

            this.m_keyFrameRequested = false;
            this.m_cameraAndScreenImp.RequestKeyFrame();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAndFireVideoSizeRevisedChanged(VideoCapture.Encoding.VideoCaptureEncoder deviceAndSender, Size videoSizeRevised)
        {
            if (this.VideoSizeRevisedChanged != null)
            {
                this.VideoSizeRevisedChanged(videoSizeRevised);
            }

            SOLTADEX.Passive.Video.CameraInfoContract infoContract = new SOLTADEX.Passive.Video.CameraInfoContract(videoSizeRevised, m_needVideo);
            bool includeOwner = this.m_guestManager.ContainsCurrentKey();
            // With the resizing wrapper and UseOriginImage4Myself, the owner gets original frames
            // through SendOriginImageToOwner, so it is left out of this size broadcast.
            if (this.m_videoCaptureWrap != null && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
            {
                includeOwner = false;
            }
            this.m_commImpProxy.BroadcastNotify(
                this.m_thisIsDeviceCommunicationID,
                this.MultimediaDeviceType,
                0,//0表示VideoSizeRevisd状态
                PropertySerialization.Serializer.GetInstance().Serialize<SOLTADEX.Passive.Video.CameraInfoContract>(infoContract),
                includeOwner);
        }

        /// <summary>
        /// 信令：通知Guests,视频采集大小已确定
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InformGuestsVideoSizeRevised()
        {
            // Unlike CheckAndFireVideoSizeRevisedChanged, this raises no event and passes
            // ContainsCurrentKey() even when the owner takes original images.
            SOLTADEX.Passive.Video.CameraInfoContract infoContract = new SOLTADEX.Passive.Video.CameraInfoContract(this.m_cameraAndScreenImp.VideoSizeRevised, m_needVideo);
            this.m_commImpProxy.BroadcastNotify(
                this.m_thisIsDeviceCommunicationID,
                this.MultimediaDeviceType,
                0,//0表示VideoSizeRevisd状态
                PropertySerialization.Serializer.GetInstance().Serialize<SOLTADEX.Passive.Video.CameraInfoContract>(infoContract),
                this.m_guestManager.ContainsCurrentKey());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InformGuestsUsStatus(int camIndex)
        {
            // Notify code 2 carries the camera index as four bytes in BitConverter's machine byte
            // order. Code 0 carries the size contract, and code 1 carries the output flag.
            this.m_commImpProxy.BroadcastNotify(
                this.m_thisIsDeviceCommunicationID,
                this.MultimediaDeviceType,
                2,
                BitConverter.GetBytes(camIndex),
                this.m_guestManager.ContainsCurrentKey());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAndFireCurFpsChanged(int curFps, int realFps)
        {
            if (this.CurFpsChanged != null)
            {
                this.CurFpsChanged(curFps, realFps);
            }
        }

        /// <summary>
        /// 把原始图像发给自己(设备拥有者)。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendOriginImageToOwner(VideoCapture.Encoding.VideoCaptureEncoder deviceAndSender, byte[] bytes)
        {
            // Original frames reach the owner only when output is on, ContainsCurrentKey() is true and
            // UseOriginImage4Myself is set. They go with frame index 0 and quality 0.
            if (!(this.m_needVideo && this.m_guestManager.ContainsCurrentKey()))
            {
                return;
            }

            if (!SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
            {
                return;
            }

            this.m_commImpProxy.SendVideoFrame(this.MultimediaDeviceType, this.m_ownerID, 0, 0, bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOriginVideoCaptured(byte[] bytes, bool isKeyFrame)
        {
            // The key-frame flag is not used for original images.
            this.SendOriginImageToOwner(null, bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAndFireDeviceErrorOccurred(VideoCapture.Encoding.VideoCaptureEncoder deviceAndSender, Exception ex)
        {
            if (this.DeviceErrorOccurred != null)
            {
                // ex must not be null because its Message is read.
                this.DeviceErrorOccurred(this.MultimediaDeviceType, this.m_cameraIndex, ex.Message);
            }

            m_log.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(13258), ESBasic.Loggers.ErrorLevel.Standard);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAndFireVideoCaptured(VideoCapture.Encoding.VideoCaptureEncoder deviceAndSender, byte[] bytes, bool isKeyFrame, DateTime dt)
        {
            if (bytes == null || this.m_guestManager.KeyCount() == 0 || !this.m_needVideo)
            {
                return;
            }

            // No encoded frame is needed here. Returning before the index update means skipped
            // frames do not advance m_frameIndex.
            if (this.m_guestManager.GetCurrentKeyIndex() == 0 && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
            {//只有自己在看,且自己看原始图像
                return;
            }

            // The index counts frames since the last key frame. For key, delta, delta the indexes
            // are 0, 1, 2.
            if (isKeyFrame)
            {
                this.m_frameIndex = 0;
            }
            else
            {
                this.m_frameIndex++;
            }

            byte[] frame = bytes;
            // The owner gets the encoded frame only when it is not taking original images, so it
            // never receives both.
            if (this.m_guestManager.ContainsCurrentKey() && !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself)
            {
                this.m_commImpProxy.SendVideoFrameAt(this.MultimediaDeviceType, this.m_ownerID, this.m_frameIndex, (byte)this.m_cameraAndScreenImp.GetQuantCoef(), frame, dt);
            }

            if (this.m_guestManager.GetCurrentKeyIndex() == 0)
            {
                return;
            }

            // With exactly one guest the frame goes point-to-point with its timestamp. With two or
            // more it is broadcast on the channel without dt.
            if (this.m_guestManager.GetCurrentKeyIndex() == 1)
            {
                // m_hasGuests is refreshed in StartCaptureIfNeeded, which AddGuest reaches through
                // Task.Run, so frames captured just after a join can be skipped until that task
                // runs.
                if (this.m_hasGuests)
                {
                    string guestID = this.m_guestManager.GetNextKey();
                    this.m_commImpProxy.SendVideoFrameAt(this.MultimediaDeviceType, guestID, this.m_frameIndex, (byte)this.m_cameraAndScreenImp.GetQuantCoef(), frame, dt);
                }
                return;
            }

            this.m_commImpProxy.BroadcastVideoFrame(this.MultimediaDeviceType, this.m_thisIsDeviceCommunicationID, this.m_frameIndex, (byte)this.m_cameraAndScreenImp.GetQuantCoef(), frame);
        }

        /// <summary>
        /// 摄像头是否正被其它程序占用。
        /// </summary>
        public bool IsDeviceInUseByOthers
        {
            get
            {
                // Cheap checks come first. Any KeyCount() count, active capture, a cached result
                // or a capturer factory answers false with no device probe.
                if (this.m_guestManager.KeyCount() != 0 || this.m_cameraAndScreenImp.IsCapturing || this.m_cameraStateChecked)
                {
                    return false;
                }

                if (this.m_videoCapturerFactory != null)
                {
                    return false;
                }

                object o;
                bool flag = false;
                Monitor.Enter(o = this.m_bugfixGuestsLocker, ref flag);
                try
                {
                    // This is checked again under the lock because a guest may have been added
                    // since the first check.
                    if (this.m_guestManager.KeyCount() != 0)
                    {
                        return false;
                    }

                    SOLTADEX.Passive.DeviceState state = SOLTADEX.Tools.Camera.GetCameraState(this.m_cameraIndex);
                    // A not-in-use result is cached unless CheckCameraStateEveryTime is set. An
                    // in-use result is never cached, so the next read probes again.
                    if (!SOLTADEX.Passive.AdvancedOptions.GetInstance().CheckCameraStateEveryTime && state != SOLTADEX.Passive.DeviceState.InUsing)
                    {
                        this.m_cameraStateChecked = true;
                    }
                    return state == SOLTADEX.Passive.DeviceState.InUsing;
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(o);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeVideoSize(Size videoSize)
        {
            if (!this.m_isRealCamera)
            {
                return;
            }

            // While AutoAdjustCameraOutputSize is on, size requests are ignored.
            if (SOLTADEX.Passive.AdvancedOptions.GetInstance().AutoAdjustCameraOutputSize)
            {
                return;
            }

            // The size is matched by width plus height. For example, 640x480 is matched with 1120.
            videoSize = SOLTADEX.Tools.Camera.MatchCameraVideoSize2(this.m_cameraIndex, videoSize.Width + videoSize.Height);
            // This throws NotSupportedException for a size the real camera lacks, before the
            // capturer is changed. The frame rate it returns is not used here.
            this.CheckCameraSupport(this.m_cameraIndex, videoSize);
            this.m_cameraAndScreenImp.GetCapturer().ChangeVideoSize(videoSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CheckCameraSupport(int cameraIndex, Size videoSize)
        {
            // With a capturer factory no probe is made and the rate is fixed at 20.
            if (this.m_videoCapturerFactory != null)
            {
                return 20;
            }

            int tempFrameRate = 0;
            if (this.m_isRealCamera && !SOLTADEX.Tools.Camera.Support(cameraIndex, videoSize, out tempFrameRate))
            {
                string errorMsg = string.Format(Resources.ResourceStringDecoder.DecodeResourceString(13374), cameraIndex, videoSize.Width, videoSize.Height);
                throw new NotSupportedException(errorMsg);
            }
            return tempFrameRate;
        }

        /// <summary>
        /// 切换摄像头。如果正在采集，切换后重新开始采集。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchCamera(int newCameraIndex)
        {
            if (this.m_cameraIndex == newCameraIndex)
            {
                return;
            }

            // The old capturer is stopped before it is replaced. Capture restarts afterwards only
            // if it was running before.
            bool capturing = this.Capturer.IsVideoCapturing;
            if (capturing)
            {
                this.Capturer.StopVideo();
            }

            SOLTADEX.Passive.Core.IVideoCapturer capturer = null;
            if (this.m_videoCapturerFactory != null)
            {
                capturer = this.m_videoCapturerFactory.CreateVideoCapturer(newCameraIndex);
            }

            if (capturer == null)
            {
                // The fallback capturer keeps the current size and TargetFrameRate.
                capturer = new VideoCapture.VideoCapturer(this.Capturer.VideoSizeRevised, this.TargetFrameRate, newCameraIndex, this.m_log);
            }

            capturer.OutputRGBA = this.m_guestManager.ContainsCurrentKey() && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself;
            if (this.m_videoCaptureWrap != null)
            {
                if (capturer.VideoSizeRevised != this.Capturer.VideoSizeRevised)
                {
                    // When this throws, capture stays stopped and m_cameraIndex keeps the old
                    // value.
                    throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(13516));
                }

                // The wrapper path keeps feeding original frames to the owner from the new
                // capturer.
                capturer.VideoCaptured += new ESBasic.CbGeneric<byte[], bool>(this.OnOriginVideoCaptured);
                this.Capturer = capturer;
                this.m_videoCaptureWrap.ReplaceCapturer(capturer);
            }
            else
            {
                this.Capturer = capturer;
                this.m_cameraAndScreenImp.SetCapturer(capturer);
            }

            if (capturing)
            {
                this.Capturer.StartVideo();
            }

            // The index is set last, so after a failure a retry with the same index is not skipped
            // by the equality check.
            this.m_cameraIndex = newCameraIndex;
        }

        #endregion Private Methods

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            // This must run before any notify, broadcast or guest add, since they all use this ID.
            this.m_thisIsDeviceCommunicationID = DeviceUtilities.SessionLookup.FormatDeviceMessage(this.m_ownerID, this.MultimediaDeviceType);
            this.m_commImpProxy.GetBroadcastChannel().CreateGroup(this.m_thisIsDeviceCommunicationID);
            this.m_commImpProxy.GetBroadcastChannel().JoinGroup(this.m_thisIsDeviceCommunicationID);
        }

        /// <summary>
        /// True once Open has registered the device's broadcast group.
        /// </summary>
        public bool IsOpened()
        {
            return this.m_thisIsDeviceCommunicationID != null;
        }

        public bool IsStreaming()
        {
            return this.m_cameraAndScreenImp.IsCapturing;
        }

        public SOLTADEX.MultimediaDeviceType MultimediaDeviceType
        {
            get
            {
                return SOLTADEX.MultimediaDeviceType.Camera;
            }
        }

        public bool OutputVideo
        {
            get
            {
                return this.m_needVideo;
            }
            set
            {
                if (value == this.m_needVideo)
                {
                    return;
                }

                this.m_needVideo = value;
                // Guests are told only when KeyCount() is above zero.
                if (this.m_guestManager.KeyCount() > 0)
                {
                    this.m_commImpProxy.BroadcastNotify(this.m_thisIsDeviceCommunicationID, this.MultimediaDeviceType, 1, BitConverter.GetBytes(this.m_needVideo), this.m_guestManager.ContainsCurrentKey());
                }

                if (this.m_needVideo)
                {
                    VideoCapture.ScalingVideoCapturer videoCaptureWrap = this.m_videoCaptureWrap;
                    if (videoCaptureWrap != null)
                    {
                        videoCaptureWrap.RefreshTimestamp();
                    }
                    this.StartCaptureIfNeeded();
                }
                else
                {
                    // Turning output off makes the same BeginStop call as removing the last
                    // guest.
                    this.m_cameraAndScreenImp.BeginStop();
                }
            }
        }

        public bool IsRealCamera
        {
            get
            {
                return this.m_isRealCamera;
            }
        }

        public int EncodeQuality
        {
            get
            {
                return this.m_cameraAndScreenImp.GetQuantCoef();
            }
            set
            {
                this.m_cameraAndScreenImp.SetQuantCoef(value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDefaultEncodeQuality(int quality)
        {
            this.m_defaultQuality = quality;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetGuests()
        {
            return this.m_guestManager.Keys();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsOwnerViewing()
        {
            return this.m_guestManager.ContainsCurrentKey();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddGuest(string guestID)
        {
            object o;
            bool flag = false;
            Monitor.Enter(o = this.m_bugfixGuestsLocker, ref flag);
            try
            {
                this.m_guestManager.Increment(guestID);

                VideoCapture.ScalingVideoCapturer videoCaptureWrap = this.m_videoCaptureWrap;
                if (videoCaptureWrap != null)
                {
                    videoCaptureWrap.RefreshTimestamp();
                }

                // This passes false only when GetCurrentKeyIndex() is zero and the owner takes original
                // images, the same case in which CheckAndFireVideoCaptured sends nothing.
                this.m_cameraAndScreenImp.SetEnabled(this.m_guestManager.GetCurrentKeyIndex() > 0 || !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself);

                //设置一下OutputRGBA
                this.m_cameraAndScreenImp.GetCapturer().OutputRGBA = this.m_guestManager.ContainsCurrentKey() && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself;
                // The channel call and the capture start run on the thread pool, outside
                // m_bugfixGuestsLocker.
                Task.Run(() => this.OnGuestAdded(guestID));
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(o);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGuestAdded(string guestID)
        {
            // The owner is never added to the broadcast channel. Its frames go point-to-point.
            if (guestID != this.m_ownerID)
            {
                this.m_commImpProxy.GetBroadcastChannel().AddMember(this.m_thisIsDeviceCommunicationID, guestID);
            }

            this.StartCaptureIfNeeded();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartCaptureIfNeeded()
        {
            object o;
            bool flag = false;
            // This serializes starts from OutputVideo and OnGuestAdded so capture is not started
            // twice.
            Monitor.Enter(o = this.m_captureLocker, ref flag);
            try
            {
                try
                {
                    this.m_hasGuests = this.m_guestManager.GetCurrentKeyIndex() > 0;
                    if (!this.m_cameraAndScreenImp.IsCapturing && this.m_guestManager.KeyCount() > 0 && this.m_needVideo)
                    {
                        // The default quality is applied on every start and replaces any value a
                        // guest set through EncodeQuality.
                        this.m_cameraAndScreenImp.SetQuantCoef(this.m_defaultQuality);
                        this.m_cameraAndScreenImp.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown. On the Task.Run path an exception would
                    // otherwise go unobserved.
                    m_log.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(13700), ESBasic.Loggers.ErrorLevel.Standard);
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(o);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasGuest(string guestID)
        {
            return this.m_guestManager.ContainsKey(guestID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveGuest(string guestID)
        {
            this.RemovePending(guestID);
            this.m_guestManager.Decrement(guestID);
            this.m_cameraAndScreenImp.SetEnabled(this.m_guestManager.GetCurrentKeyIndex() > 0 || !SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself);
            this.m_cameraAndScreenImp.GetCapturer().OutputRGBA = this.m_guestManager.ContainsCurrentKey() && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself;
            if (this.m_videoCaptureWrap != null)
            {
                this.m_videoCaptureWrap.UnregisterSize(guestID);
            }

            if (guestID != this.m_ownerID)
            {
                this.m_commImpProxy.GetBroadcastChannel().RemoveMember(this.m_thisIsDeviceCommunicationID, guestID);
            }

            // When KeyCount() reaches zero, capture stops and the frame rate returns to
            // TargetFrameRate.
            if (this.m_guestManager.KeyCount() == 0)
            {
                this.m_cameraAndScreenImp.BeginStop();
                this.Capturer.ChangeFrameRate(this.TargetFrameRate);
            }

            this.m_hasGuests = this.m_guestManager.GetCurrentKeyIndex() > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleData(string guestID, int messageType, byte[] data)
        {
            // Messages from IDs that ContainsKey rejects are ignored.
            if (!this.m_guestManager.ContainsKey(guestID))
            {
                return;
            }

            switch (messageType)
            {
                case 1:
                    {
                        // The payload must hold at least four bytes, or BitConverter throws.
                        // ChangeVideoSize matches the matched size once more.
                        Size videoSize = SOLTADEX.Tools.Camera.MatchCameraVideoSize2(this.m_cameraIndex, BitConverter.ToInt32(data, 0));
                        this.ChangeVideoSize(videoSize);
                        return;
                    }
                case 2:
                    {
                        this.OutputVideo = BitConverter.ToBoolean(data, 0);
                        return;
                    }
                case 3:
                    {
                        bool joined = BitConverter.ToBoolean(data, 0);
                        if (this.GuestJoinChanged != null)
                        {
                            this.GuestJoinChanged(guestID, joined);
                        }
                        return;
                    }
                case 4:
                    {
                        this.EncodeQuality = BitConverter.ToInt32(data, 0);
                        return;
                    }
                case 5:
                    {
                        if (this.m_videoCaptureWrap == null)
                        {
                            return;
                        }

                        // The owner's view size is not registered when it takes original images.
                        if (SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself && guestID == this.m_ownerID)
                        {
                            return;
                        }

                        Size viewSize = PropertySerialization.Serializer.GetInstance().Deserialize<Size>(data, 0);
                        this.m_videoCaptureWrap.RegisterSize(guestID, viewSize);
                        return;
                    }
                case 6:
                    {
                        // Unlike RequestKeyFrame, this issues the key frame at once.
                        this.m_cameraAndScreenImp.RequestKeyFrame();
                        return;
                    }
                case 16:
                    {
                        this.AdjustFrameRate(guestID);
                        return;
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReceiveData(string guestID, int queryType, byte[] data)
        {
            if (queryType == 0)
            {
                return PropertySerialization.Serializer.GetInstance().Serialize<SOLTADEX.Passive.Video.CameraInfoContract>(new SOLTADEX.Passive.Video.CameraInfoContract(this.m_cameraAndScreenImp.VideoSizeRevised, this.m_needVideo));
            }
            // Every other query type returns null.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            this.ResetPending();
            this.m_guestManager.Clear();
            this.m_cameraAndScreenImp.BeginStop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // A new delegate from the same method on this instance compares equal, so it removes
            // the matching registration.
            this.m_commImpProxy.RemoveHeartbeatHandler(new ESBasic.CbGeneric(this.OnHeartbeat));
            this.m_cameraAndScreenImp.Stop();
            this.m_cameraAndScreenImp.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestoreDefaultEncodeQuality()
        {
            this.EncodeQuality = this.m_defaultQuality;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SOLTADEX.Contracts.ConnectResponseContract RequestConnection(string guestID)
        {
            Size videoSize = this.m_cameraAndScreenImp.VideoSizeRevised;
            // An owner taking original images is told the source size rather than the revised
            // size.
            if (guestID == this.m_ownerID && SOLTADEX.Passive.AdvancedOptions.GetInstance().UseOriginImage4Myself && this.m_videoCaptureWrap != null)
            {
                videoSize = this.m_videoCaptureWrap.GetSourceSize();
            }

            return new SOLTADEX.Contracts.ConnectResponseContract()
            {
                Result = SOLTADEX.Passive.ConnectResult.Succeed,
                VideoSize = videoSize,
                Output = this.m_needVideo,
                MachineType = SOLTADEX.Passive.Video.MachineType.DotNET
            };
        }

        #endregion Public Methods
    }
}
