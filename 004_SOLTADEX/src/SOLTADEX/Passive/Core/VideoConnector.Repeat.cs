/*
 * Receives encoded video frames for one owner and one device type from the connector agent,
 * restores their order, and decodes and draws them. OnConnectSucceed sizes the decoder through
 * Prepair, creates the decode dispatcher, and then registers the frame, notify and second-tick
 * handlers. HandleVideoFrame filters and reorders packets, raises the encoded-frame event and
 * queues them for DecodeQueuedFrame. Decoded buffers, whether returned by Decode or pushed through
 * the decoder's FrameDecoded event, meet in HandleDecodedFrame. Type 0 notifications rebuild the
 * decoder when the size changes, type 1 updates the owner output flag, and OnDisconnect removes
 * the handlers before it closes the decoder and stops the dispatcher.
 */
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Network.Video;
using ESBasic.ObjectManagement;
using Common.Support;
using Resources;
using PropertySerialization;
using Threading.Dispatch;
using MediaCapture;
using Newtonsoft.Json;
using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ExceptionHandling;
using SOLTADEX.Passive.RemoteDesktop;
using SOLTADEX.Passive.Video;
using System;
using System.ComponentModel;
using System.Drawing;

namespace SOLTADEX.Passive.Core
{
    public abstract class VideoConnector : BaseConnectorComponent
    {
        /// <summary>
        /// Stays null in listen mode, and when the owner is the local user with
        /// UseOriginImage4Myself set; the members that use it test for null first.
        /// </summary>
        private IVideoDecoder videoDecoder;
        /// <summary>
        /// Created in OnConnectSucceed and stopped and set to null in OnDisconnect; each queued
        /// buffer is handed to DecodeQueuedFrame, and its Count feeds both the statistics and the
        /// slow-decoding feedback.
        /// </summary>
        private QueuedDispatcher<TimestampedBuffer> frameDispatcher;
        /// <summary>
        /// Holds the last quality byte received; volatile because HandleVideoFrame writes it and
        /// OnSecondTick and GetVideoQuality read it without a lock.
        /// </summary>
        private volatile int videoQuality;
        /// <summary>
        /// Counts every packet that passes the owner and device filters, before reordering, so the
        /// statistics include packets that are later dropped.
        /// </summary>
        private ulong receivedFrameCount;
        /// <summary>
        /// Holds the last decoded frame with the full expected length; GetCurrentImage builds its
        /// bitmap from it, and Prepair and OnDisconnect clear it.
        /// </summary>
        private byte[] currentImageData;
        private DateTime lastSlowFeedbackTime;
        private int slowFeedbackQueueThreshold;
        private int slowFeedbackIntervalSeconds;
        /// <summary>
        /// Holds the queue length at the last time notify 16 was sent; another one is sent only
        /// once the queue has grown by at least 5 beyond it.
        /// </summary>
        private int lastFeedbackQueueCount;
        protected Point cursorLoaction;
        protected MultimediaDeviceType multimediaDeviceType;
        private bool hasVideo;
        private MachineType ownerMachineType;
        /// <summary>
        /// Expected byte count of one decoded frame, set in Prepair; HandleDecodedFrame drops
        /// buffers of any other length.
        /// </summary>
        private int decodedFrameLength;
        private Size vSize;
        private bool displayVideoParameters;
        private VideoParameters rtVideoParameters;
        /// <summary>
        /// Counter value and byte sum that OnSecondTick turns into per-tick figures; the byte sum
        /// is zeroed at each tick.
        /// </summary>
        private ulong frameCountAtLastTick;
        private ulong bytesSinceLastTick;
        private bool justListen;
        private bool postBackDataWhenGpuRendering;
        /// <summary>
        /// Restores index order of incoming packets; it is reset on index 0 and in Prepair.
        /// </summary>
        private ReorderCache<byte[]> reorderCache;

        #region 事件(5)

        /// <summary>
        /// 当检测到Owner采集的视频大小发生变化时，触发此事件。(不支持对控件进行绑定)
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当检测到Owner采集的视频大小发生变化时，触发此事件。")]
        public event CbGeneric<string, Size> OwnerVideoSizeChanged;


        /// <summary>
        /// 当Owner视频输出控制改变时，触发此事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当Owner视频输出控制改变时，触发此事件。")]
        public event CbGeneric<string> OwnerOutputChanged;


        /// <summary>
        /// 当接收到目标用户的一帧视频数据（尚未解码）时，触发该事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当接收到目标用户的一帧视频数据（尚未解码）时，触发该事件。")]
        public event CbGeneric<string, byte[]> NewFrameEncodedReceived;


        /// <summary>
        /// 当接收到来自Owner的新的一帧图像时，触发此事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当接收到来自Owner的新的一帧图像时，触发此事件。")]
        public event CbGeneric<string, byte[]> NewFrameReceived;


        /// <summary>
        /// 当ImageRendered时，触发该事件（可参考）。
        /// </summary>
        public event CbGeneric<string, byte[], DateTime> ImageRendered;
        #endregion



        #region 属性(7)
        /// <summary>
        /// 目标多媒体设备的类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("目标多媒体设备的类型。")]
        public override MultimediaDeviceType MultimediaDeviceType
        {
            get { return this.multimediaDeviceType; }
        }

        /// <summary>
        /// Owner是否输出了视频。【对应于Owner端的多媒体管理器的OutputVideo属性】
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner是否输出了视频。【对应于Owner端的多媒体管理器的OutputVideo属性】")]
        public bool OwnerOutput
        {
            get { return this.hasVideo; }
        }

        /// <summary>
        /// Owner端的机器类型。初始值为Unknown，连接对方摄像头成功后，才会返回正确的机器类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner端的机器类型。初始值为Unknown，连接对方摄像头成功后，才会返回正确的机器类型。")]
        public MachineType OwnerMachineType
        {
            get { return this.ownerMachineType; }
        }

        /// <summary>
        /// 视频的尺寸。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("视频的尺寸。")]
        public Size VideoSize
        {
            get { return this.vSize; }
        }


        /// <summary>
        /// 是否在视频图像上面打印视频的相关信息（视频尺寸、编码质量、帧频）。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否在视频图像上面打印视频的相关信息（视频尺寸、编码质量、帧频）。")]
        public bool DisplayVideoParameters
        {
            get
            {
                return this.displayVideoParameters;
            }
            set
            {
                this.displayVideoParameters = value;
            }
        }


        /// <summary>
        /// 是否启用仅监听模式。如果为true，表示只接收数据，而不解码和绘制图像。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否启用仅监听模式。如果为true，表示只接收数据，而不解码和绘制图像。")]
        public bool JustListen
        {
            get
            {
                return this.justListen;
            }
            set
            {
                // Refused while connected because Prepair decides at connect time whether to build
                // a decoder; assigning the current value is still allowed.
                if (value != this.justListen && this.Connected)
                {
                    throw new Exception(passive_strings.ModifyJustListenPropertyAfterConnectted);
                }
                this.justListen = value;
            }
        }


        /// <summary>
        /// 当使用GPU解码渲染时，是否将解码后的数据从显存拷贝回内存。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当使用GPU解码渲染时，是否将解码后的数据从显存拷贝回内存。")]
        public bool PostBackDataWhenGpuRendering
        {
            get { return this.postBackDataWhenGpuRendering; }
            set { this.postBackDataWhenGpuRendering = value; }
        }
        #endregion

        /// <summary>
        /// Turns the running counters into one VideoParameters snapshot per tick. For example, a
        /// count of 250 against 220 at the previous tick gives 30 frames; the byte sum is then
        /// cleared so the next snapshot covers only the next tick. While disconnected the snapshot
        /// is null, which makes GetChannelQuality return 0.
        /// </summary>
        private void OnSecondTick()
        {
            if (!this.Connected)
            {
                this.rtVideoParameters = null;
                return;
            }

            ulong frames = this.receivedFrameCount - this.frameCountAtLastTick;
            this.frameCountAtLastTick = this.receivedFrameCount;
            this.rtVideoParameters = new VideoParameters(this.vSize, (int)frames, this.videoQuality, (int)this.bytesSinceLastTick, this.frameDispatcher.Count());
            this.bytesSinceLastTick = 0;
        }

        /// <summary>
        /// Resets the per-size state and, outside listen mode, rebuilds the decoder for the new
        /// size; it runs from OnConnectSucceed and whenever a size notification differs from the
        /// current size.
        /// </summary>
        protected virtual void Prepair(Size vSize)
        {
            this.vSize = vSize;
            this.currentImageData = null;
            // Four bytes per pixel, the ARGB32 layout GetCurrentImage reads; 640×480 gives 640 *
            // 480 * 4 = 1,228,800 bytes.
            this.decodedFrameLength = this.vSize.Height * this.vSize.Width * 4;
            // Listen mode stops here: there is no reorder reset, no queue flush and no decoder.
            if (this.justListen)
            {
                return;
            }

            // Drops packets and queued buffers of the old size so that none reach the new decoder;
            // on the first call from OnConnectSucceed the dispatcher is still null.
            this.reorderCache.Reset();
            this.frameDispatcher?.ClearPending();

            bool render = true;
            // For the local user's own stream, UseOriginImage4Myself skips decoding, so
            // DecodeQueuedFrame passes payloads on as they are.
            if (this.ownerUserId == this.connectorAgent.GetCurrentUserID())
            {
                render = !this.multimediaManager.Advanced.UseOriginImage4Myself;
            }
            if (!render)
            {
                return;
            }

            if (this.videoDecoder != null)
            {
                this.videoDecoder.Close();
                this.videoDecoder = null;
            }

            if (this.multimediaManager.VideoCodecFactory != null)
            {
                this.videoDecoder = this.multimediaManager.VideoCodecFactory.CreateVideoDecoder(this.vSize, false);
            }
            else
            {
                // With no codec factory, the built-in decoder renders into the window handle and
                // region the subclass supplies, and the subclass is then told whether GPU
                // rendering was chosen.
                Rectangle region = Rectangle.Empty;
                IntPtr handle = this.GetWindowHandle(ref region);
                this.videoDecoder = MediaCapture.VideoCodecFactory.CreateVideoDecoder(this.soltadexLogger, this.vSize, handle);
                this.videoDecoder.ChangeRenderRegion(region.X, region.Y, region.Width, region.Height);
                this.PrepairRendering(this.videoDecoder.GpuRendering);
            }
            // Decoders may also push frames through this event; both routes end in
            // HandleDecodedFrame.
            this.videoDecoder.FrameDecoded += new CbGeneric<byte[]>(this.OnFrameDecoded);
        }

        /// <summary>
        /// This is the dispatcher's worker. postBack asks the decoder to copy the decoded image
        /// back to memory when GPU rendering is off or PostBackDataWhenGpuRendering is set. With no
        /// decoder the raw payload goes on unchanged, and a null result means there is nothing to
        /// pass on. Exceptions are logged and do not leave this method.
        /// </summary>
        private void DecodeQueuedFrame(TimestampedBuffer buffer)
        {
            try
            {
                byte[] decoded = buffer.Payload;
                if (this.videoDecoder != null)
                {
                    bool postBack = this.postBackDataWhenGpuRendering || !this.videoDecoder.GpuRendering;
                    decoded = this.videoDecoder.Decode(buffer.Payload, postBack);
                }
                if (decoded == null)
                {
                    return;
                }
                this.HandleDecodedFrame(decoded, buffer.Timestamp);
            }
            catch (Exception ee)
            {
                this.soltadexLogger.Log(ee, ResourceStringDecoder.DecodeResourceString(15512), ErrorLevel.High);
            }
        }

        /// <summary>
        /// Frames the decoder pushes itself carry the current time instead of the receive time.
        /// </summary>
        private void OnFrameDecoded(byte[] decoded)
        {
            this.HandleDecodedFrame(decoded, DateTime.Now);
        }

        private void HandleDecodedFrame(byte[] frame, DateTime time)
        {
            try
            {
                // Rejects partial frames and frames still sized for a resolution that Prepair has
                // since replaced.
                if (frame.Length != this.decodedFrameLength)
                {
                    return;
                }
                this.currentImageData = frame;

                // DrawFrame is skipped while the decoder does GPU rendering, but both events still
                // fire with the buffer.
                if (this.videoDecoder == null || !this.videoDecoder.GpuRendering)
                {
                    this.DrawFrame(frame);
                }

                this.NewFrameReceived?.Invoke(this.ownerUserId, frame);
                this.ImageRendered?.Invoke(this.ownerUserId, frame, time);
            }
            catch (Exception ee)
            {
                this.soltadexLogger.Log(ee, string.Format(ResourceStringDecoder.DecodeResourceString(15568), this.vSize.Width, this.vSize.Height, frame.Length), ErrorLevel.High);
            }
        }

        protected virtual void DrawFrame(byte[] decoded)
        {
        }

        /// <summary>
        /// Asks the owner for an I-frame through a notify of type 6 for a camera and 15 for any
        /// other device. Nothing is sent when there is no decoder outside listen mode, or while
        /// disconnected.
        /// </summary>
        public void RequestIFrame()
        {
            if (this.videoDecoder == null && !this.justListen)
            {
                return;
            }
            if (this.connectionState == ConnectionState.Disconnected)
            {
                return;
            }

            int notifyType = this.MultimediaDeviceType == MultimediaDeviceType.Camera ? 6 : 15;
            this.connectorAgent.SendNotify(this.OwnerID, this.MultimediaDeviceType, notifyType, null);
        }

        protected virtual IntPtr GetWindowHandle(ref Rectangle rect)
        {
            return IntPtr.Zero;
        }

        protected virtual void PrepairRendering(bool useGpuRendering)
        {
        }

        protected void ChangeRenderRegion(Rectangle rect)
        {
            this.videoDecoder?.ChangeRenderRegion(rect.X, rect.Y, rect.Width, rect.Height);
        }

        protected void RenderOnUIRefreshed()
        {
            this.videoDecoder?.RenderOnUIRefreshed();
        }

        /// <summary>
        /// Moves the decoder to the new window handle and reports the rendering mode to the
        /// subclass again; with GPU rendering, a new I-frame is requested.
        /// </summary>
        protected void ChangeDxva2HWND(IntPtr hwnd)
        {
            if (this.videoDecoder == null)
            {
                return;
            }

            this.videoDecoder.ChangeDxva2HWND(hwnd);
            this.PrepairRendering(this.videoDecoder.GpuRendering);
            if (this.videoDecoder.GpuRendering)
            {
                this.RequestIFrame();
            }
        }

        /// <summary>
        /// Subclasses call this once a connection succeeds. Prepair runs first, the dispatcher is
        /// created next, and the agent handlers are registered only after that, so incoming frames
        /// find a dispatcher. The I-frame request comes last so that decoding can start from a key
        /// frame.
        /// </summary>
        protected void OnConnectSucceed(MachineType _ownerMachineType, bool _ownerOutput, Size videoSize)
        {
            this.currentImageData = null;
            this.receivedFrameCount = 0;
            this.frameCountAtLastTick = 0;
            this.hasVideo = _ownerOutput;
            this.ownerMachineType = _ownerMachineType;
            this.Prepair(videoSize);
            this.frameDispatcher = new QueuedDispatcher<TimestampedBuffer>(new Action<TimestampedBuffer>(this.DecodeQueuedFrame), 300, 10, false);
            this.frameDispatcher.Discarded += new CbGeneric<TimestampedBuffer>(this.OnFrameDiscarded);
            this.connectorAgent.AddVideoFrameHandler(new CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>(this.HandleVideoFrame));
            this.connectorAgent.AddNotifyHandler(new CbGeneric<string, MultimediaDeviceType, int, byte[]>(this.HandleNotify));
            this.connectorAgent.AddSecondTickHandler(new CbGeneric(this.OnSecondTick));
            this.RequestIFrame();
        }

        private void OnFrameDiscarded(TimestampedBuffer buffer)
        {
            this.soltadexLogger.LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(15702), buffer.Payload.Length));
        }

        protected virtual void OnNotifyReceived(string ownerID, MultimediaDeviceType deviceType, int notifyType, byte[] content)
        {
        }

        /// <summary>
        /// Ignores other owners and devices. Type 0 carries the owner's size, deserialized per
        /// device type; an equal size is ignored, and a new one rebuilds the decoder before
        /// OwnerVideoSizeChanged fires. Type 1 carries the output flag in its first byte, and
        /// turning output off drops undecoded frames. Every other case, including type 0 for other
        /// device types, goes to OnNotifyReceived.
        /// </summary>
        private void HandleNotify(string ownerID, MultimediaDeviceType deviceType, int notifyType, byte[] content)
        {
            if (ownerID != this.ownerUserId)
            {
                return;
            }
            if (deviceType != this.MultimediaDeviceType)
            {
                return;
            }

            if (this.MultimediaDeviceType == MultimediaDeviceType.Camera && notifyType == 0)
            {
                CameraInfoContract cameraInfo = Serializer.GetInstance().Deserialize<CameraInfoContract>(content, 0);
                if (cameraInfo.VideoSize == this.vSize)
                {
                    return;
                }
                this.Prepair(cameraInfo.VideoSize);
                this.OwnerVideoSizeChanged?.Invoke(this.ownerUserId, cameraInfo.VideoSize);
                return;
            }

            if (this.MultimediaDeviceType == MultimediaDeviceType.Desktop && notifyType == 0)
            {
                DesktopInfoContract desktopInfo = DesktopInfoContract.DeserializeCompatitable(content);
                if (desktopInfo.SrceenSize == this.vSize)
                {
                    return;
                }
                this.Prepair(desktopInfo.SrceenSize);
                this.OwnerVideoSizeChanged?.Invoke(this.ownerUserId, desktopInfo.SrceenSize);
                return;
            }

            if (notifyType == 1)
            {
                this.hasVideo = BitConverter.ToBoolean(content, 0);
                if (!this.hasVideo)
                {
                    this.frameDispatcher.ClearPending();
                }
                this.OwnerOutputChanged?.Invoke(this.ownerUserId);
                return;
            }

            this.OnNotifyReceived(ownerID, deviceType, notifyType, content);
        }

        protected override void OnDisconnect()
        {
            this.currentImageData = null;
            this.hasVideo = false;
            // Handlers go first so that no packet reaches a decoder or dispatcher being torn down;
            // the new delegates compare equal to the registered ones because they share the
            // instance and method.
            this.connectorAgent.RemoveVideoFrameHandler(new CbGeneric<string, MultimediaDeviceType, short, byte, byte[], DateTime>(this.HandleVideoFrame));
            this.connectorAgent.RemoveNotifyHandler(new CbGeneric<string, MultimediaDeviceType, int, byte[]>(this.HandleNotify));
            this.connectorAgent.RemoveSecondTickHandler(new CbGeneric(this.OnSecondTick));

            if (this.videoDecoder != null)
            {
                this.videoDecoder.Close();
                this.videoDecoder = null;
            }

            if (this.frameDispatcher != null)
            {
                this.frameDispatcher.Stop();
                this.frameDispatcher = null;
            }
        }

        /// <summary>
        /// Filters, unwraps, counts and reorders one incoming packet, queues it for decoding, and
        /// sends feedback when decoding falls behind.
        /// </summary>
        private void HandleVideoFrame(string ownerID, MultimediaDeviceType deviceType, short frameIndex, byte quality, byte[] data, DateTime time)
        {
            if (deviceType != this.MultimediaDeviceType || ownerID != this.ownerUserId)
            {
                return;
            }
            if (this.connectionState == ConnectionState.Disconnected || this.connectorAgent.IsReceivingPaused())
            {
                return;
            }

            byte[] frame = data;
            // Desktop packets wrap the frame together with the mouse position, which is kept for
            // subclasses.
            if (this.multimediaDeviceType == MultimediaDeviceType.Desktop)
            {
                DesktopFrameContract contract = Serializer.GetInstance().Deserialize<DesktopFrameContract>(data, 0);
                frame = contract.FrameData;
                this.cursorLoaction = contract.MousePosition;
            }

            this.receivedFrameCount++;
            this.bytesSinceLastTick += (ulong)frame.Length;
            this.videoQuality = quality;

            // Index 0 starts a new sequence, so the reorder cache and the undecoded queue are
            // flushed.
            if (frameIndex == 0)
            {
                this.reorderCache.Reset();
                this.frameDispatcher.ClearPending();
            }

            // Until the cache holds a previous index, any packet other than index 0 is dropped, so
            // decoding begins at the start of a sequence.
            if (!this.reorderCache.PreObjectIndex.HasValue && frameIndex != 0)
            {
                return;
            }

            // Drains every frame the cache releases. Each one is reported in encoded form and,
            // outside listen mode, queued with the packet's receive time.
            byte[] next = this.reorderCache.Add(frame, frameIndex);
            while (next != null)
            {
                this.NewFrameEncodedReceived?.Invoke(this.ownerUserId, next);
                if (!this.justListen)
                {
                    this.frameDispatcher.Enqueue(new TimestampedBuffer() { Payload = next, Timestamp = time });
                }
                next = this.reorderCache.GetNext();
            }

            int pending = this.frameDispatcher.Count();
            // Feedback needs the option on, a queue above the threshold, and more than the
            // interval since the last feedback.
            if (!AdvancedOptions.GetInstance().VideoDecodeSlowFeedbackEnabled || pending <= this.slowFeedbackQueueThreshold)
            {
                return;
            }

            if ((DateTime.Now - this.lastSlowFeedbackTime).TotalSeconds <= this.slowFeedbackIntervalSeconds)
            {
                return;
            }
            this.lastSlowFeedbackTime = DateTime.Now;

            // If the queue has grown by 5 or more since the last notify 16, another is sent and
            // the length recorded; otherwise an I-frame is requested. For example, a last value of
            // 20 with 27 pending sends 16 and stores 27; a later 30 is below 32 and requests an
            // I-frame.
            if (pending >= this.lastFeedbackQueueCount + 5)
            {
                this.lastFeedbackQueueCount = pending;
                this.connectorAgent.SendNotify(this.OwnerID, this.MultimediaDeviceType, 16, null);
            }
            else
            {
                this.RequestIFrame();
            }
        }

        public int GetVideoQuality()
        {
            return this.videoQuality;
        }

        public ulong GetReceivedFrameCount()
        {
            return this.receivedFrameCount;
        }

        public VideoParameters GetRTVideoParameters()
        {
            return this.rtVideoParameters;
        }

        /// <summary>
        /// Maps measured FPS to a 0–10 score. With a maximum of 10 or more, FPS is capped at 10.
        /// Below that, FPS is scaled to the maximum: a maximum of 5 with 3 FPS gives 3 * 10 / 5 =
        /// 6, and 5 FPS or more gives 10.
        /// </summary>
        public override int GetChannelQuality()
        {
            if (this.rtVideoParameters == null)
            {
                return 0;
            }

            if (this.multimediaManager.MaxCameraFrameRate >= 10)
            {
                return this.rtVideoParameters.FPS >= 10 ? 10 : this.rtVideoParameters.FPS;
            }

            if (this.rtVideoParameters.FPS >= this.multimediaManager.MaxCameraFrameRate)
            {
                return 10;
            }
            return this.rtVideoParameters.FPS * 10 / this.multimediaManager.MaxCameraFrameRate;
        }

        /// <summary>
        /// Returns null after disconnect, or before a full frame has arrived since the last
        /// Prepair; the buffer is read as ARGB32 at the current VideoSize.
        /// </summary>
        public SoltadexImage GetCurrentImage()
        {
            if (this.currentImageData == null || !this.Connected)
            {
                return null;
            }
            return GlobalUtil.UiDispatcher.ConstructARGB32Bitmap(this.currentImageData, this.VideoSize.Width, this.VideoSize.Height);
        }
    }
}
