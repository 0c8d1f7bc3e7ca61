/*
 * Receives encoded video frames for one owner and device type from the meeting client, restores
 * their order and decodes them through a bounded work queue. OnConnectSucceed sets the size
 * through Prepair, builds the queue, and then registers the frame, notify and heartbeat handlers.
 * The packet overload of HandleVideoPackage filters, reorders and enqueues, and the queue's
 * worker, the FrameBuffer overload, decodes. Decoded buffers from Decode or from the decoder's
 * FrameDecoded event both pass through RenderDecodedFrame, which checks the length, draws unless
 * GPU rendering is on, and raises the frame events. Size and output notifications go through
 * HandleVideoParameters, and OnDisconnect undoes the setup.
 */
using System;
using System.Collections.Concurrent;
using ESBasic.Network;
using System.Runtime;
using System.Drawing;
using ESBasic;
using System.ComponentModel;
using WorkQueues;
using Media.FrameBuffers;
using PropertySerialization;
using SOLTADEX.Passive.Video;
using SOLTADEX.Passive.RemoteDesktop;
using ESBasic.ObjectManagement;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// 实现人机交互组件的视频监听功能。
    /// </summary>
    public abstract class VideoConnector : BaseConnectorComponent
    {
        #region 视频解码数据
        /// <summary>
        /// Left null in listen mode, and when the owner is the local user with
        /// UseOriginImage4Myself set; the members that use it check it first.
        /// </summary>
        private IVideoDecoder decoder;            //解码器

        #endregion

        #region 解码队列与统计
        /// <summary>
        /// Holds packets awaiting decoding, with HandleVideoPackage(FrameBuffer) as its worker. It
        /// is null before connect and after disconnect, and its count feeds both the statistics and
        /// the slow-decoding feedback.
        /// </summary>
        private BoundedWorkQueue<FrameBuffer> frameDataExecutor;

        /// <summary>
        /// volatile because the packet handler writes it and the heartbeat refresh and
        /// GetVideoQuality read it without a lock.
        /// </summary>
        private volatile int videoQuality;
        /// <summary>
        /// Counts each packet that passes the owner, device and state checks, before reordering, so
        /// the statistics include packets dropped later.
        /// </summary>
        private ulong TotalReceivedFrameCount = 0;

        /// <summary>
        /// Holds the last decoded frame with the full expected length; GetCurrentImage reads it,
        /// and Prepair and OnDisconnect clear it.
        /// </summary>
        private byte[] lastestDecoded = null;
        /// <summary>
        /// Starts at construction time, so no slow-decoding feedback goes out before the interval
        /// has passed once.
        /// </summary>
        private DateTime lastFeedBackTime = DateTime.Now;
        private int slowQueueThreshold;
        private int feedbackIntervalSeconds;
        /// <summary>
        /// Holds the queue length when notify 16 was last sent; another one needs growth of 5 or
        /// more beyond it.
        /// </summary>
        private int lastFeedbackQueueCount;
        #endregion

        protected Point cursorLoaction;

        #region 重要事件
        /// <summary>
        /// 当检测到Owner采集的视频大小发生变化时，触发此事件。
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

        #endregion

        #region 事件/回调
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
        public event CbGeneric<string, byte[], DateTime> ImageRendered;
        #endregion

        #region 设置参数、属性
        protected MultimediaDeviceType multimediaDeviceType;

        /// <summary>
        /// 目标多媒体设备的类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("目标多媒体设备的类型。")]
        public override MultimediaDeviceType MultimediaDeviceType
        {
            get
            {
                return this.multimediaDeviceType;
            }
        }

        private bool ownerOutput;
        /// <summary>
        /// Owner是否输出了视频。【对应于Owner端的多媒体管理器的OutputVideo属性】
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner是否输出了视频。【对应于Owner端的多媒体管理器的OutputVideo属性】")]
        public bool OwnerOutput
        {
            get
            {
                return this.ownerOutput;
            }
        }

        private MachineType ownerMachineType;
        /// <summary>
        /// Owner端的机器类型。初始值为Unknown，连接对方摄像头成功后，才会返回正确的机器类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner端的机器类型。初始值为Unknown，连接对方摄像头成功后，才会返回正确的机器类型。")]
        public MachineType OwnerMachineType
        {
            get
            {
                return this.ownerMachineType;
            }
        }

        /// <summary>
        /// Expected decoded length, width * height * 4, set in Prepair; RenderDecodedFrame drops
        /// buffers of any other length.
        /// </summary>
        private int m_FrameBufferSize = 0;

        private Size videoSize = new Size();
        /// <summary>
        /// 视频的尺寸。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("视频的尺寸。")]
        public Size VideoSize
        {
            get
            {
                return this.videoSize;
            }
        }

        private bool displayVideoParameters = false;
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
        /// Holds the snapshot built on each heartbeat, or null while disconnected.
        /// </summary>
        private VideoParameters videoParameters;
        private ulong lastReceivedFrameCount;
        /// <summary>
        /// Byte sum since the last heartbeat; RefreshVideoParameters zeroes it after each snapshot.
        /// </summary>
        private ulong totalBytesCount;

        /// <summary>
        /// Runs on every heartbeat and turns the running counters into one VideoParameters
        /// snapshot. For example, a total of 500 against 470 at the previous heartbeat gives 30
        /// frames for this period, together with the byte sum and the current queue length.
        /// </summary>
        private void RefreshVideoParameters()
        {
            if (!this.Connected)
            {
                this.videoParameters = null;
                return;
            }

            ulong frameCount = this.TotalReceivedFrameCount - this.lastReceivedFrameCount;
            this.lastReceivedFrameCount = this.TotalReceivedFrameCount;
            this.videoParameters = new VideoParameters(this.videoSize, (int)frameCount, this.videoQuality, (int)this.totalBytesCount, this.frameDataExecutor.GetCount());
            this.totalBytesCount = 0;
        }

        private bool justListen;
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
                // A different value is refused while connected because Prepair decides at connect
                // time whether to build a decoder.
                if (value != this.justListen && this.Connected)
                    throw new Exception("请先关闭连接，然后再修改该选项。");
                this.justListen = value;
            }
        }

        private bool postBackDataWhenGpuRendering = false;
        /// <summary>
        /// 当使用GPU解码渲染时，是否将解码后的数据从显存拷贝回内存。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当使用GPU解码渲染时，是否将解码后的数据从显存拷贝回内存。")]
        public bool PostBackDataWhenGpuRendering
        {
            get
            {
                return this.postBackDataWhenGpuRendering;
            }
            set
            {
                this.postBackDataWhenGpuRendering = value;
            }
        }

        /// <summary>
        /// Restores index order of incoming packets; it is reset on sequence 0 and in Prepair.
        /// </summary>
        private ReorderCache<byte[]> reorderCache = new ReorderCache<byte[]>();
        #endregion

        #region 视频图像显示
        /// <summary>
        /// Adopts a new video size and, outside listen mode, drops old packets and rebuilds the
        /// decoder; it runs at connect and whenever a size notification differs from the current
        /// size.
        /// </summary>
        protected virtual void Prepair(Size vSize)
        {
            this.videoSize = vSize;
            this.lastestDecoded = null;
            // Four bytes per pixel to match the ARGB32 bitmap in GetCurrentImage: 1280×720 gives
            // 1280 * 720 * 4 = 3,686,400 bytes.
            this.m_FrameBufferSize = this.videoSize.Height * this.videoSize.Width * 4;

            // Listen mode keeps only the size fields; no decoder is created, and the reorder cache
            // and queue are left as they are.
            if (this.justListen)
                return;

            // Old-size packets must not reach the new decoder; the queue is still null on the
            // first call from OnConnectSucceed.
            this.reorderCache.Reset();
            if (this.frameDataExecutor != null)
                this.frameDataExecutor.Clear();

            // For the local user's own stream, UseOriginImage4Myself leaves the decoder null, so
            // queued data then goes on undecoded.
            bool needDecode = true;
            if (this.ownerUserId == this.meetingClient.GetLocalUserId())
            {
                needDecode = !this.multimediaManager.Advanced.UseOriginImage4Myself;
            }

            if (!needDecode)
                return;

            if (this.decoder != null)
            {
                this.decoder.Close();
                this.decoder = null;
            }

            // A configured codec factory wins; otherwise the built-in decoder draws into the
            // handle and region the subclass supplies, and the subclass learns whether GPU
            // rendering was chosen.
            if (this.multimediaManager.VideoCodecFactory != null)
            {
                this.decoder = this.multimediaManager.VideoCodecFactory.CreateVideoDecoder(this.videoSize, false);
            }
            else
            {
                var renderRegion = Rectangle.Empty;
                IntPtr handle = this.GetWindowHandle(ref renderRegion);
                this.decoder = MediaCapture.VideoCodecFactory.CreateVideoDecoder(this.soltadexLogger, this.videoSize, handle);
                this.decoder.ChangeRenderRegion(renderRegion.X, renderRegion.Y, renderRegion.Width, renderRegion.Height);
                this.PrepairRendering(this.decoder.GpuRendering);
            }

            // Frames the decoder pushes on its own also end in RenderDecodedFrame.
            this.decoder.FrameDecoded += this.OnFrameDecoded;
        }

        /// <summary>
        /// 请求对方机器发一个I帧。
        /// <remarks>
        /// 当我方对接收到的图片不满意时，可调用该方法，让对方立即发送一个I帧。
        /// </remarks>
        /// </summary>
        public void RequestIFrame()
        {
            // Nothing is sent when there is no decoder outside listen mode, or while
            // connectionState holds its default value.
            if (this.decoder == null && !this.justListen)
                return;

            if (this.connectionState == default)
                return;

            // A camera uses notify 6, and any other device uses 15.
            if (this.MultimediaDeviceType == MultimediaDeviceType.Camera)
                this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, 6, null);
            else
                this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, 15, null);
        }

        /// <summary>
        /// 根据控件窗体的句柄，获取底层渲染窗体的句柄。
        /// <remarks>当使用DXVA渲染时使用（此时需对Direct3D的创建过程有所了解）。</remarks>
        /// </summary>
        /// <param name="rect">渲染域。</param>
        /// <returns></returns>
        protected virtual IntPtr GetWindowHandle(ref Rectangle rect)
        {
            return IntPtr.Zero;
        }

        protected virtual void PrepairRendering(bool useGpuRendering)
        {
        }

        protected void ChangeRenderRegion(Rectangle rect)
        {
            if (this.decoder != null)
                this.decoder.ChangeRenderRegion(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 当ui刷新后调用此函数。
        /// </summary>
        protected void RenderOnUIRefreshed()
        {
            if (this.decoder != null)
                this.decoder.RenderOnUIRefreshed();
        }

        /// <summary>
        /// 当改变控件窗体的句柄时，需要相应的调用这个方法，以便同步底层窗体的句柄。
        /// </summary>
        /// <param name="hwnd"></param>
        protected void ChangeDxva2HWND(IntPtr hwnd)
        {
            // Moves the decoder to the new handle and reports the rendering mode to the subclass
            // again.
            if (this.decoder != null)
            {
                this.decoder.ChangeDxva2HWND(hwnd);
                this.PrepairRendering(this.decoder.GpuRendering);

                if (this.decoder.GpuRendering)//渲染器才会重新创建解码器，需要请求图像
                    this.RequestIFrame();
            }
        }
        #endregion

        /// <summary>
        /// Subclasses call this after a successful connection. Prepair runs before the queue
        /// exists, and the handlers are registered only after the queue is built, so incoming
        /// packets find it. The I-frame request is last so that decoding can start from a key
        /// frame.
        /// </summary>
        protected void OnConnectSucceed(MachineType _ownerMachineType, bool _ownerOutput, Size videoSize)
        {
            this.lastestDecoded = null;
            this.TotalReceivedFrameCount = 0;
            this.lastReceivedFrameCount = 0;
            this.ownerOutput = _ownerOutput;
            this.ownerMachineType = _ownerMachineType;

            this.Prepair(videoSize);
            // The worker is the FrameBuffer overload of HandleVideoPackage; buffers the queue
            // discards are only logged with their length.
            this.frameDataExecutor = new BoundedWorkQueue<FrameBuffer>(this.HandleVideoPackage, 300, 10, false);
            this.frameDataExecutor.AddDiscardedHandler(this.OnFrameDiscarded);
            // The six-argument overload of HandleVideoPackage is the one registered here.
            this.meetingClient.AddVideoFrameHandler(this.HandleVideoPackage);
            this.meetingClient.AddNotifyHandler(this.HandleVideoParameters);
            this.meetingClient.AddHeartbeatHandler(this.RefreshVideoParameters);
            this.RequestIFrame();
        }

        private void OnFrameDiscarded(FrameBuffer frame)
        {
            soltadexLogger.LogWithTime(("收到报文包数量:" + frame.Data.Length));
        }

        protected virtual void OnNotifyReceived(string ownerID, MultimediaDeviceType deviceType, int notifyType, byte[] content)
        {
            
        }

        /// <summary>
        /// Ignores other owners and devices. A _switch of 0 carries the owner's size, read as a
        /// camera or desktop contract; a new size rebuilds the decoder before OwnerVideoSizeChanged
        /// fires. A _switch of 1 carries the output flag in the first byte of pData. All other
        /// cases, including 0 for other device types, go to OnNotifyReceived.
        /// </summary>
        private void HandleVideoParameters(string ownerID, MultimediaDeviceType deviceType, int _switch, byte[] pData)
        {
            if (ownerID != this.ownerUserId)
                return;

            if (deviceType != this.MultimediaDeviceType)
                return;

            if (this.MultimediaDeviceType == MultimediaDeviceType.Camera && _switch == 0)
            { 
                CameraInfoContract info = Serializer.GetInstance().Deserialize<CameraInfoContract>(pData, 0);
                //如果原来的视频大小与新的不同，则更新视频大小
                if (info.VideoSize == this.videoSize)
                    return;

                this.Prepair(info.VideoSize);

                if (this.OwnerVideoSizeChanged != null)
                    this.OwnerVideoSizeChanged(this.ownerUserId, info.VideoSize);
                return;
            }
            else if (this.MultimediaDeviceType == MultimediaDeviceType.Desktop && _switch == 0)
            {
                DesktopInfoContract info = DesktopInfoContract.DeserializeCompatitable(pData);
                //如果原来的视频大小与新的不同，则更新视频大小
                if (info.SrceenSize == this.videoSize)
                    return;

                this.Prepair(info.SrceenSize);

                if (this.OwnerVideoSizeChanged != null)
                    this.OwnerVideoSizeChanged(this.ownerUserId, info.SrceenSize);
                return;
            }

            if (_switch == 1)//OwnerOutput改变
            {
                this.ownerOutput = BitConverter.ToBoolean(pData, 0);
                // With output turned off, undecoded packets are dropped from the queue.
                if (!this.ownerOutput)
                {
                    this.frameDataExecutor.Clear();
                }

                if (this.OwnerOutputChanged != null)
                    this.OwnerOutputChanged(this.ownerUserId);
            }
            else
            {
                this.OnNotifyReceived(ownerID, deviceType, _switch, pData);
            }
        }

 

        #region 处理视频服务器下发的包

        protected override void OnDisconnect()
        {
            this.lastestDecoded = null;
            this.ownerOutput = false;

            // Handlers come off first so that no packet reaches the decoder or queue while they
            // are released; delegates built on the same instance and method compare equal, so
            // removal matches the registered ones.
            this.meetingClient.RemoveVideoFrameHandler(this.HandleVideoPackage);
            this.meetingClient.RemoveNotifyHandler(this.HandleVideoParameters);
            this.meetingClient.RemoveHeartbeatHandler(this.RefreshVideoParameters);

            if (this.decoder != null)
            {
                this.decoder.Close();
            }

            this.decoder = null;

            if (this.frameDataExecutor != null)
            {
                this.frameDataExecutor.Stop();
                this.frameDataExecutor = null;
            }
        }

        /// <summary>
        /// This is the queue's worker. With no decoder the data goes on unchanged; a null from
        /// Decode means there is nothing to render. Exceptions are logged here and do not leave the
        /// method.
        /// </summary>
        private void HandleVideoPackage(FrameBuffer frameData)
        {
            try
            {
                byte[] decoded = frameData.Data;

                if (this.decoder != null)
                {
                    // Asks for a copy back to memory when GPU rendering is off, or always when
                    // PostBackDataWhenGpuRendering is set.
                    decoded = this.decoder.Decode(frameData.Data, this.postBackDataWhenGpuRendering ? (true) : (!this.decoder.GpuRendering));
                }

                if (decoded == null)
                    return;

                this.RenderDecodedFrame(decoded, frameData.Timestamp);
            }
            catch (Exception ee)
            {
                this.soltadexLogger.Log(ee, ("解码出错!"), ESBasic.Loggers.ErrorLevel.High);
            }
        }

        /// <summary>
        /// Frames the decoder pushes itself carry the current time instead of the receive time.
        /// </summary>
        private void OnFrameDecoded(byte[] decoded)
        {
            this.RenderDecodedFrame(decoded, DateTime.Now);
        }

        private void RenderDecodedFrame(byte[] decoded, DateTime time)
        {
            try
            {
                if (decoded.Length != this.m_FrameBufferSize)//不是一个完整的Frame，不能渲染
                  return;

                // Only a full-length buffer replaces the image that GetCurrentImage returns.
                this.lastestDecoded = decoded;

                // DrawFrame is skipped while the decoder renders on the GPU; both events still
                // fire.
                if (this.decoder == null || !this.decoder.GpuRendering)
                    this.DrawFrame(decoded);

                if (this.NewFrameReceived != null)
                    this.NewFrameReceived(this.ownerUserId, decoded);

                if (this.ImageRendered != null)
                {
                    this.ImageRendered(this.ownerUserId, decoded, time);
                }
            }
            catch (Exception ee)
            {
                this.soltadexLogger.Log(ee, (string.Format(("图像解码后渲染失败！。Width={0}, Height={1},解码后图像buffer大小={2}"), this.videoSize.Width, this.videoSize.Height, decoded.Length)), ESBasic.Loggers.ErrorLevel.High);
            }
        }

        protected virtual void DrawFrame(byte[] decoded)
        {

        }

        /// <summary>
        /// 处理视频服务器下发的包。
        /// <remarks>
        /// 按序号整理视频数据，放入解码队列，并在解码跟不上时通知发送端。
        /// </remarks>
        /// </summary>
        /// <param name="ownerID"></param>
        /// <param name="deviceType"></param>
        /// <param name="sequenceNum"></param>
        /// <param name="quality"></param>
        /// <param name="pkgData"></param>
        /// <param name="time"></param>
        private void HandleVideoPackage(string ownerID, MultimediaDeviceType deviceType, short sequenceNum, byte quality, byte[] pkgData, DateTime time)
        {
            //必须和发送视频的用户一对一匹配
            if (deviceType != this.MultimediaDeviceType || ownerID != this.ownerUserId)
                return;

            // Packets that arrive while connectionState holds its default value are ignored.
            if (this.connectionState == default)
                return;

            byte[] frameData = pkgData;
            // Desktop packets wrap the frame with the mouse position, which is kept for
            // subclasses.
            if (this.multimediaDeviceType == MultimediaDeviceType.Desktop)
            {
                DesktopFrameContract videoFrameContract = Serializer.GetInstance().Deserialize<DesktopFrameContract>(pkgData, 0);
                frameData = videoFrameContract.FrameData;
                this.cursorLoaction = videoFrameContract.MousePosition;
            }

            this.TotalReceivedFrameCount++;
            this.totalBytesCount += (ulong)frameData.Length;
            this.videoQuality = quality;

            // Sequence 0 starts over, so the reorder cache and the undecoded queue are flushed.
            if (sequenceNum == 0)
            {
                this.reorderCache.Reset();
                this.frameDataExecutor.Clear();
            }

            // Until the cache has a previous index, any packet other than sequence 0 is dropped,
            // so decoding starts at the beginning of a sequence.
            if (!this.reorderCache.PreObjectIndex.HasValue && sequenceNum != 0)
                return;

            // Drains every frame the cache releases in order. Each one is reported in encoded form
            // and, outside listen mode, queued with the packet's receive time.
            byte[] frame = this.reorderCache.Add(frameData, sequenceNum);
            while (frame != null)
            {
                if (this.NewFrameEncodedReceived != null)
                    this.NewFrameEncodedReceived(this.ownerUserId, frame);

                if (!this.justListen)
                    this.frameDataExecutor.Enqueue(new FrameBuffer { Data = frame, Timestamp = time });

                frame = this.reorderCache.GetNext();
            }

            //接受到帧后队列的大小
            int currentIndex = this.frameDataExecutor.GetCount();

            // Feedback needs the option on and a queue longer than slowQueueThreshold.
            if (!AdvancedOptions.GetInstance().VideoDecodeSlowFeedbackEnabled || currentIndex <= this.slowQueueThreshold)
                return;

            TimeSpan ts = DateTime.Now - this.lastFeedBackTime;
            if (ts.TotalSeconds > this.feedbackIntervalSeconds)
            {
                this.lastFeedBackTime = DateTime.Now;
                // Growth of 5 or more since the last notify 16 sends another one and records the
                // length; smaller growth requests an I-frame instead. For example, a last value of
                // 40 with 45 queued sends 16 and stores 45; a later 47 requests an I-frame.
                if (currentIndex >= this.lastFeedbackQueueCount + 5)
                {
                    this.lastFeedbackQueueCount = currentIndex;
                    this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, 16, null);
                }
                else
                {
                    this.RequestIFrame();
                }
            }
        }
 

        #endregion

        #region 获取视频控制台参数
        /// <summary>
        /// 获取视频的质量。
        /// </summary>
        /// <returns></returns>
        public int GetVideoQuality()
        {
            return this.videoQuality;
        }

        /// <summary>
        /// 获取接收到的总帧数。
        /// </summary>
        /// <returns></returns>
        public ulong GetReceivedFrameCount()
        {
            return this.TotalReceivedFrameCount;
        }

        /// <summary>
        /// 获取当前的视频解码参数，即VideoParameters对象。
        /// </summary>
        /// <returns></returns>
        public VideoParameters GetRTVideoParameters()
        {
            return this.videoParameters;
        }

        /// <summary>
        /// 获取信道链路质量，0-10分。
        /// </summary>
        /// <returns></returns>
        public override int GetChannelQuality()
        {
            // Scores the channel from 0 to 10 using the last snapshot's FPS. With a maximum rate
            // of 10 or more, FPS is capped at 10. Below that, FPS is scaled to the maximum: a
            // maximum of 8 with 6 FPS gives 6 * 10 / 8 = 7 by integer division, and 8 FPS or more
            // gives 10.
            int channelQuality;
            if (this.videoParameters == null)
                channelQuality = 0;
            else if (this.multimediaManager.MaxCameraFrameRate >= 10)
            {
                if (this.videoParameters.FPS >= 10)
                    channelQuality = 10;
                else
                    channelQuality = this.videoParameters.FPS;
            }
            else if (this.videoParameters.FPS >= this.multimediaManager.MaxCameraFrameRate)
            {
                channelQuality = 10;
            }
            else
            {
                channelQuality = this.videoParameters.FPS * 10 / this.multimediaManager.MaxCameraFrameRate;
            }
        
            return channelQuality;
        }

        /// <summary>
        /// 获取当前的图像。
        /// </summary>
        /// <returns></returns>
        public SoltadexImage GetCurrentImage()
        {
            // Returns null while disconnected, or before a full frame has arrived since the last
            // Prepair; the buffer is read as ARGB32 at the current VideoSize.
            if (this.lastestDecoded != null && this.Connected)
            {
                return GlobalUtil.UiDispatcher.ConstructARGB32Bitmap(this.lastestDecoded, this.VideoSize.Width, this.VideoSize.Height);
            }
            else
                return null;
        }
        #endregion
    }
}
