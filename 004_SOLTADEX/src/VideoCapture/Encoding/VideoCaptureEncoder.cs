using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ESBasic;
using ESBasic.Loggers;
using ESBasic.Threading;
using ESBasic.Helpers;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;


namespace VideoCapture.Encoding
{
    /// <summary>
    /// Throttles capturer frames to the frame interval and either encodes them or passes through
    /// data the capturer already encoded. Results are raised through VideoCaptured.
    /// </summary>
    internal class VideoCaptureEncoder : IDisposable
    {
        private bool useCapturedFrames;
        private IAgileLogger logger;

        private CaptureContext captureContext;


        private volatile bool disposed = false;
       
        private Capture.FrameSourceKind frameSourceKind;
        private IVideoEncoder videoEncoder = null;
        private IVideoCodecFactory videoCodecFactory;
        private int frameRate;
        private int frameInterval;
        private object locker = new object();
        private CbGeneric<VideoCaptureEncoder, byte[]> yuv420pHandler = delegate { };
        public event CbGeneric<VideoCaptureEncoder, byte[], bool, DateTime> VideoCaptured; 
        public event CbGeneric<VideoCaptureEncoder, Exception> VideoError = delegate { };
        public event CbGeneric<VideoCaptureEncoder, Size> VideoSizeChanged = delegate { };


        private IVideoCapturer videoCapturer;
        private int quantCoef;

        private bool encodingEnabled;//如果为true：使用输入的yuv数据进行编码；否则，使用capturer编码好的数据。


        private DateTime lastYuvTime = DateTime.Now;
        private DateTime lastCaptureTime = DateTime.Now;
        public event CbGeneric<int, int> FrameDiscarded;
   
        //用于FileCaptured事件通知层，防止编码太快而通知层不能及时传输，而内存暴涨。
        DateTime lastRawFrameTime = DateTime.Now;

        private byte[] pendingEncodeFrame;
        private byte[] pendingRawFrame;
        private volatile bool keyFrameRequested;

        public VideoCaptureEncoder(bool useCapturedFrames, IAgileLogger logger, IVideoCapturer videoCapturer, CaptureContext captureContext, IVideoCodecFactory videoCodecFactory, int quantCoef, int frameRate)
        {
            this.useCapturedFrames = useCapturedFrames;
            this.logger = logger;
            this.captureContext = captureContext;
            this.videoCodecFactory = videoCodecFactory;
            this.quantCoef = quantCoef;
            this.frameRate = frameRate;
            this.frameInterval = 1000 / frameRate;
            this.videoCapturer = videoCapturer;
            this.videoCapturer.VideoCaptured += new CbGeneric<byte[], bool>(this.OnVideoCaptured);
            this.videoCapturer.Yuv420pCaptured += new CbGeneric<byte[]>(this.OnYuv420pCaptured);
            this.videoCapturer.VideoError += new CbGeneric<Exception>(this.OnCapturerError);
            this.videoCapturer.VideoSizeChanged += new CbGeneric<Size>(this.OnVideoSizeChanged);
            new Thread(this.EncodeLoop) { IsBackground = true }.Start();
            new Thread(this.NotifyLoop) { IsBackground = true }.Start();
        }

        public void AddYuv420pHandler(CbGeneric<VideoCaptureEncoder, byte[]> handler)
        {
            // Lock-free add. Delegates are immutable, so a combined one is built and swapped in
            // only if the field still holds the value read. Otherwise the loop retries, and a
            // concurrent add or remove is never lost.
            CbGeneric<VideoCaptureEncoder, byte[]> current = this.yuv420pHandler;
            CbGeneric<VideoCaptureEncoder, byte[]> previous;
            do
            {
                previous = current;
                CbGeneric<VideoCaptureEncoder, byte[]> combined = (CbGeneric<VideoCaptureEncoder, byte[]>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.yuv420pHandler, combined, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        public void RemoveYuv420pHandler(CbGeneric<VideoCaptureEncoder, byte[]> handler)
        {
            // Same compare-and-swap loop as AddYuv420pHandler. Removing a handler that was never
            // added leaves the delegate unchanged.
            CbGeneric<VideoCaptureEncoder, byte[]> current = this.yuv420pHandler;
            CbGeneric<VideoCaptureEncoder, byte[]> previous;
            do
            {
                previous = current;
                CbGeneric<VideoCaptureEncoder, byte[]> remaining = (CbGeneric<VideoCaptureEncoder, byte[]>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.yuv420pHandler, remaining, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }
        public IVideoCapturer GetCapturer()
        {
            return this.videoCapturer;
        }
        public void SetCapturer(IVideoCapturer capturer)
        {
            IVideoCapturer old = this.videoCapturer;
            // A new delegate instance still unsubscribes, because delegate equality compares
            // target and method.
            old.VideoCaptured -= new CbGeneric<byte[], bool>(this.OnVideoCaptured);
            old.Yuv420pCaptured -= new CbGeneric<byte[]>(this.OnYuv420pCaptured);
            old.VideoError -= new CbGeneric<Exception>(this.OnCapturerError);
            old.VideoSizeChanged -= new CbGeneric<Size>(this.OnVideoSizeChanged);
            this.videoCapturer = capturer;
            this.videoCapturer.VideoCaptured += new CbGeneric<byte[], bool>(this.OnVideoCaptured);
            this.videoCapturer.Yuv420pCaptured += new CbGeneric<byte[]>(this.OnYuv420pCaptured);
            this.videoCapturer.VideoError += new CbGeneric<Exception>(this.OnCapturerError);
            this.videoCapturer.VideoSizeChanged += new CbGeneric<Size>(this.OnVideoSizeChanged);
            // The size event fires only when the new capturer's size differs. That event also
            // rebuilds any live encoder at the new size.
            if (this.videoCapturer.VideoSizeRevised != old.VideoSizeRevised)
            {
                this.OnVideoSizeChanged(this.videoCapturer.VideoSizeRevised);
            }
        }
        public int GetQuantCoef()
        {
            if (this.videoEncoder != null)
            {
                return this.videoEncoder.QuantCoef;
            }
            return this.quantCoef;
        }
        public void SetQuantCoef(int coef)
        {
            if (this.videoEncoder != null)
            {
                this.videoEncoder.QuantCoef = coef;
                // The value is read back from the encoder, so GetQuantCoef and later encoders use
                // what the encoder actually holds.
                this.quantCoef = this.videoEncoder.QuantCoef;
            }
            else
            {
                this.quantCoef = coef;
            }
        }
        public Size VideoSizeRevised
        {
            get
            {
                return this.videoCapturer.VideoSizeRevised;
            }
        }
        public bool IsCapturing
        {
            get
            {
                return this.videoCapturer.IsVideoCapturing;
            }
        }
        public bool GetEnabled()
        {
            return this.encodingEnabled;
        }
        public void SetEnabled(bool enabled)
        {
            this.encodingEnabled = enabled;
        }
        private void OnYuv420pCaptured(byte[] data)
        {
            TimeSpan timeSpan = DateTime.Now - this.lastYuvTime;
            // Drops a frame that arrives within 80% of the frame interval since the last kept one.
            // With frameInterval 40 this cutoff is 32 ms, so a frame 20 ms later is dropped and
            // one 35 ms later is kept. A zero or negative gap, as after the clock moves back, is
            // never dropped.
            if (timeSpan.TotalMilliseconds > 0.0 && timeSpan.TotalMilliseconds <= this.frameInterval * 0.8)
            {
                return;
            }
            this.lastYuvTime = DateTime.Now;
            if (!this.useCapturedFrames)
            {
                this.pendingEncodeFrame = data;
            }
        }
        private void OnVideoSizeChanged(Size size)
        {
            // An encoder exists only between Start and Stop. When none exists, Start picks up the
            // new size from the capturer instead.
            if (this.videoEncoder != null)
            {
                this.videoEncoder.Dispose();
                this.videoEncoder = this.CreateEncoder(size);
            }
            this.VideoSizeChanged(this, size);
        }
        private IVideoEncoder CreateEncoder(Size size)
        {
            IVideoEncoder result;
            if (this.videoCodecFactory == null)
            {
                result = MediaCapture.VideoCodecFactory.CreateVideoEncoder(this.logger, this.frameSourceKind, size, this.frameRate, this.quantCoef);
            }
            else
            {
                result = this.videoCodecFactory.CreateVideoEncoder(size);
            }

            return result;
        }
        private void OnCapturerError(Exception ex)
        {
            this.VideoError(this, ex);
        }
        private void OnVideoCaptured(byte[] data, bool isKeyFrame)
        {
            TimeSpan timeSpan = DateTime.Now - this.lastRawFrameTime;
            if (timeSpan.TotalMilliseconds > 0.0 && timeSpan.TotalMilliseconds <= this.frameInterval * 0.8)
            {
                return;
            }
            this.lastRawFrameTime = DateTime.Now;
            // Data the capturer has not encoded goes to the raw slot for NotifyLoop, and to the
            // encode slot when useCapturedFrames is set. Data the capturer already encoded is
            // raised at once without touching the encoder.
            if (!this.videoCapturer.IsEncodedVideoData)
            {
                this.pendingRawFrame = data;
                if (this.useCapturedFrames)
                {
                    this.pendingEncodeFrame = data;
                }
                return;
            }
            if (this.VideoCaptured != null)
            {
                this.VideoCaptured(this, data, isKeyFrame, DateTime.Now);
            }
        }
        private void EncodeLoop()
        {
            while (!this.disposed)
            {
                // pendingEncodeFrame is a single slot. A newer frame overwrites one not yet taken,
                // so only the latest frame is encoded and older ones are dropped.
                byte[] frame = this.pendingEncodeFrame;
                if (!this.videoCapturer.IsVideoCapturing || frame == null)
                {
                    // Both loops poll every 5 ms while capture is stopped or no frame is waiting.
                    Thread.Sleep(5);
                    continue;
                }
                // The slot is cleared as soon as the frame is taken. Every later exit in this
                // iteration, including inactive calls, discards that frame.
                this.pendingEncodeFrame = null;
                try
                {
                    if (!this.captureContext.IsActive() || !this.captureContext.IsVideoWanted())
                    {
                        continue;
                    }
                    // The timestamp is set 5 ms before now and is raised with the encoded frame.
                    DateTime captureTime = DateTime.Now.AddMilliseconds(-5);
                    if (this.videoEncoder == null)
                    {
                        continue;
                    }
                    EncodedResult encodedResult = null;
                    // The request flag is read once, so the same value drives both the encode call
                    // and the reset below.
                    bool keyFrame = this.keyFrameRequested;
                    if (this.encodingEnabled)
                    {
                        DateTime start = DateTime.Now;
                        if (this.useCapturedFrames)
                        {
                            encodedResult = this.videoEncoder.Encode(frame, keyFrame);
                        }
                        else
                        {
                            encodedResult = this.videoEncoder.EncodeYuv420p(frame, keyFrame);
                        }
                        // Encode timing is logged only when software encoding is preferred.
                        if (AdvancedOptions.GetInstance().GetPreferSoftwareEncoding())
                        {
                            TimeSpan timeSpan = DateTime.Now - start;
                            string frameType = encodedResult == null ? "" : (encodedResult.IsIFrame ? Resources.ResourceStringDecoder.DecodeResourceString(14452) : Resources.ResourceStringDecoder.DecodeResourceString(14446));
                            string sourceKind = this.frameSourceKind == default(Capture.FrameSourceKind) ? Resources.ResourceStringDecoder.DecodeResourceString(14466) : Resources.ResourceStringDecoder.DecodeResourceString(14458);
                            ((App.Multimedia.MultimediaManager)(object)MultimediaManagerFactory.GetSingleton()).GetLogger().LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(14476), sourceKind, frameType, (int)timeSpan.TotalMilliseconds));
                        }
                    }
                    if (keyFrame)
                    {
                        this.keyFrameRequested = false;
                    }
                    // Every encoder returns its frame (IVideoEncoder) and also raises it through
                    // FrameEncoded; the returned one is raised here, with the capture time, and the
                    // event is not taken, so no frame goes out twice.
                    if (this.VideoCaptured != null && encodedResult != null)
                    {
                        this.VideoCaptured(this, encodedResult.Data, encodedResult.IsIFrame, captureTime);
                    }
                }
                catch (Exception ex)
                {
                    if (this.VideoError != null)
                    {
                        this.VideoError(this, ex);
                    }
                }
            }
        }
        private void NotifyLoop()
        {
            while (!this.disposed)
            {
                byte[] frame = this.pendingRawFrame;
                if (!this.videoCapturer.IsVideoCapturing || frame == null)
                {
                    Thread.Sleep(5);
                    continue;
                }
                this.pendingRawFrame = null;
                try
                {
                    this.yuv420pHandler(this, frame);
                }
                catch (Exception ex)
                {
                    if (this.VideoError != null)
                    {
                        this.VideoError(this, ex);
                    }
                }
            }
        }
        public void BeginStop()
        {
            // Runs Stop on the thread pool and returns at once. The caller is not told when
            // stopping ends.
            Task.Run(new Action(this.Stop));
        }
        /// <summary>
        /// 为了立即生成关键帧
        /// </summary>
        public void RequestKeyFrame()
        {
            // Blocks the caller 200 ms before the flag is set. The next frame EncodeLoop encodes
            // after that is requested as a key frame.
            Thread.Sleep(200);
            this.keyFrameRequested = true;
        }
        public void Start()
        {
            // Start and Stop share this lock, so encoder creation and disposal never interleave.
            lock (this.locker)
            {
                // Clears frames left from an earlier run so they are not encoded or raised after
                // restart.
                this.pendingEncodeFrame = null;
                this.pendingRawFrame = null;
                this.videoEncoder = this.CreateEncoder(this.videoCapturer.VideoSizeRevised);
                this.videoCapturer.StartVideo();
            }
        }
        public void Stop()
        {
            lock (this.locker)
            {
                this.pendingEncodeFrame = null;
                this.pendingRawFrame = null;
                this.videoCapturer.StopVideo();
                if (this.videoEncoder != null)
                {
                    this.videoEncoder.Dispose();
                    this.videoEncoder = null;
                }
            }
        }
        public void Dispose()
        {
            // Set first so EncodeLoop and NotifyLoop leave their loops.
            this.disposed = true;
            this.Stop();
            this.videoCapturer.Dispose();
        }
    }
}
