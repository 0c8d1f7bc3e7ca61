using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Passive;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using App.Layout;
using ImageProcessing;
using MultimediaConference;
using PacketWriting;

namespace ScreenCapture
{
    class ScreenVideoCapturer : iNxcBBDlLlTKnhmhvTO.VideoCapturerBase, SOLTADEX.Passive.Core.IVideoCapturer, IDisposable
    {
        private ManualResetEvent captureStoppedEvent = new ManualResetEvent(false);
        private Stopwatch stopwatch = new Stopwatch();
        private int captureInterval = 100;
        private Rectangle captureRect;
        private bool outputOriginDesktopSize = false;
        private bool copyToDesktopFrame = false;
        private Size screenSize;
        private IPacketWriter screenGrabber;
        private volatile bool stopped = true;
        private IAgileLogger logger;
        private Rectangle? selectedScreenRect = null;
        private int screenIndex = 0;
        public event CbGeneric<Size> VideoSizeChanged;
        public event CbGeneric<byte[], bool> VideoCaptured = (data, isKeyFrame) => { };
        public event CbGeneric<byte[]> Yuv420pCaptured;
        public event CbGeneric<Exception> VideoError = ignored => { };
        public bool OutputRGBA { get; set; } = true;
        public bool SupportOutputYuv420p => false;
        protected void OnVideoCaptured(byte[] frameData)
        {
            // Every frame is flagged as a key frame, because raw RGBA frames do not depend on
            // earlier frames.
            VideoCaptured?.Invoke(frameData, true);
        }
        protected void OnVideoError(Exception ex)
        {
            VideoError?.Invoke(ex);
        }
        protected void OnVideoSizeChanged(Size newSize)
        {
            VideoSizeChanged?.Invoke(newSize);
        }

        public bool IsEncodedVideoData => false;

        public int GetApiVersion()
        {
            return 1;
        }

        public ScreenVideoCapturer(int videoRate, int screenIndex, Rectangle? selectedScreenRect, float resizeRate, IAgileLogger logger)
        {
            // Capped at 40 fps, which makes the interval 25 ms. A rate of zero throws
            // DivideByZeroException when the interval is computed.
            frameRate = videoRate > 40 ? 40 : videoRate;
            captureInterval = 1000 / frameRate;
            this.logger = logger;
            ApplyCaptureSource(screenIndex, selectedScreenRect, resizeRate);
        }
        public void ConfigureCapture(int screenIndex, Rectangle? selectedScreenRect, float resizeRate)
        {
            // A zero videoSize width means no size has been set up yet, so the capture area is
            // still rebuilt.
            if(screenIndex == this.screenIndex
                && selectedScreenRect == this.selectedScreenRect
                && resizeRate == this.resizeRate
                && videoSize.Width > 0)
            {
                return;     //如果捕获方式、捕获范围、缩放比都没有发生变化且已经捕获了视频帧，则忽略。
            }
            this.ApplyCaptureSource(screenIndex, selectedScreenRect, resizeRate);
        }

        void ApplyCaptureSource(int screenIndex, Rectangle? selectedScreenRect, float resizeRate)
        {
            // The loop allocates its buffers from the current sizes when it starts. Capture is
            // therefore stopped and restarted around the change so the buffers match the new area.
            var isCapturing = IsVideoCapturing;
            if (isCapturing)
            {
                StopVideo();
            }
            InitCaptureArea(screenIndex, selectedScreenRect, resizeRate);
            if (isCapturing)
            {
                StartVideo();
            }
        }
        private void InitCaptureArea(int screenIndex, Rectangle? selectedRect, float resizeRate)
        {
            this.screenIndex = screenIndex;
            Rectangle screenBounds = SOLTADEX.GlobalUtil.UiDispatcher.GetScreenBounds4Capture(this.screenIndex);
            Console.WriteLine($"捕获的屏幕:{screenBounds.Width} X {screenBounds.Height}");
            this.screenSize = screenBounds.Size;
            this.resizeRate = resizeRate;
            //捕获的范围：
            if (screenIndex != 0)
            {
                this.selectedScreenRect = null;
                this.captureRect = screenBounds;
            }
            else
            {
                this.selectedScreenRect = selectedRect;
                this.captureRect = this.selectedScreenRect == null ? screenBounds : this.selectedScreenRect.Value;
            }
            this.outputOriginDesktopSize = AdvancedOptions.lfeQK1tHEQ().OutputOriginDesktopSizeAlways;
            // The video frame keeps the full aligned screen size. A smaller capture region is then
            // pasted into a desktop-sized buffer each frame.
            if (this.outputOriginDesktopSize)
            {
                this.videoSize = this.AlignSize(this.screenSize);
                this.copyToDesktopFrame = this.videoSize != this.captureRect.Size;
            }
            else
            {
                this.videoSize = this.AlignSize(this.captureRect.Size);
                // The capture region is trimmed to the aligned size, so the grabber's buffer and
                // the emitted frame have the same byte length.
                this.captureRect = new Rectangle(this.captureRect.X, this.captureRect.Y, this.videoSize.Width, this.videoSize.Height);
                this.copyToDesktopFrame = false;
            }
            if (this.resizeRate == 1f)
            {
                this.resizeRatio = null;
                this.resizedSize = null;
            }
            else
            {
                this.resizeRatio = this.SelectResizeRatio(this.resizeRate);
                // Scales by current/total with integer division and then aligns again. For
                // 1360x768 at 3/4 this gives 1020x576, which aligns to 1016x576.
                this.resizedSize = new Size?(new Size(this.videoSize.Width * this.resizeRatio.GetCurrent() / this.resizeRatio.GetTotal(), this.videoSize.Height * this.resizeRatio.GetCurrent() / this.resizeRatio.GetTotal()));
                this.resizedSize = new Size?(this.AlignSize(this.resizedSize.Value));
            }
            // Reports the unshrunk size, not VideoSizeRevised.
            if(this.VideoSizeChanged != null)
            {
                this.VideoSizeChanged(this.videoSize);
            }
        }

        private ViewportInfo SelectResizeRatio(float rate)
        {
            // Starts at index 1, so the 1/1 entry is never chosen here. A rate of exactly 1 is
            // handled earlier by clearing resizeRatio. The first entry whose progress is at or
            // below the rate wins, so the list must stay ordered from largest to smallest ratio.
            for (int i = 1; i < this.resizeRatios.Length; i++)
            {
                ViewportInfo ratio = this.resizeRatios[i];
                if (rate >= ratio.GetProgress())
                {
                    return ratio;
                }
            }
            // Rates below every entry fall back to the smallest ratio, 1/8.
            return this.resizeRatios[this.resizeRatios.Length - 1];
        }

        /// <summary>
        /// Rounds each side down to a multiple of eight. 1366x768 becomes 1360x768. A side under
        /// eight becomes zero.
        /// </summary>
        private Size AlignSize(Size size)
        {
            int width = size.Width;
            int height = size.Height;
            if (size.Width % 8 != 0)
            {
                width = size.Width / 8 * 8;
            }
            if (size.Height % 8 != 0)
            {
                height = size.Height / 8 * 8;
            }
            return new Size(width, height);
        }

        public Rectangle GetCaptureRegion()
        {
            return this.captureRect;
        }

        public int GetFrameRate()
        {
            return this.frameRate;
        }

        public Size VideoSizeRevised => this.resizedSize.HasValue ? this.resizedSize.Value : this.videoSize;

        private Size videoSize;
        private float resizeRate = 1;   //resize rate
        private Size? resizedSize = null;
        private ViewportInfo resizeRatio = null;
        private ViewportInfo[] resizeRatios = new ViewportInfo[]
        {
                //放大比例低于1的，采用丢帧的方式进行缩小。
                new ViewportInfo(1, 1),
                new ViewportInfo(3, 4),
                new ViewportInfo(2, 3),
                new ViewportInfo(1, 2),
                new ViewportInfo(1, 3),
                new ViewportInfo(1, 4),
                new ViewportInfo(1, 8),
        };

        public bool IsVideoCapturing => !stopped;
        public void ChangeFrameRate(int videoRate)
        {
            frameRate = videoRate > 40 ? 40 : videoRate;
            captureInterval = 1000 / frameRate;
        }
        int frameRate = 10;
        public void StartVideo()
        {
            if (IsVideoCapturing)
            {
                return;
            }
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // The grabber is created per start and disposed in StopVideo, so each start
                // captures the current captureRect.
                screenGrabber = new ScreenCapture.ScreenGrabber(captureRect);
            }
            else
            {
                screenGrabber = new ScreenCapture.ScreenGrabber(screenIndex, captureRect);
            }
            // The event is cleared before the loop starts, so StopVideo blocks until this run of
            // the loop has exited.
            captureStoppedEvent.Reset();
            stopped = false;
            Task.Run(CaptureLoop);
        }
        public void StopVideo()
        {
            if (!IsVideoCapturing)
            {
                return;
            }
            stopped = true;
            // Waits for the loop to finish its current frame before the grabber is disposed, so
            // the grabber is never used after disposal.
            captureStoppedEvent.WaitOne();
            captureStoppedEvent.Reset();
            screenGrabber.Dispose();
        }

        public long GetLastFrameDelay()
        {
            return lastFrameDelay;
        }
        long lastFrameDelay = 0;

        private void CaptureLoop()
        {
            try
            {
                // Buffers are allocated once per run and reused for every frame. A listener that
                // keeps a frame array will see it overwritten by the next frame.
                byte[] array = new byte[this.captureRect.Width * this.captureRect.Height * 4];
                byte[] array2 = this.copyToDesktopFrame ? new byte[this.videoSize.Width * this.videoSize.Height * 4] : null;
                byte[] array3 = (this.resizedSize == null) ? null : new byte[this.resizedSize.Value.Width * this.resizedSize.Value.Height * 4];
                while (!stopped)
                {
                    stopwatch.Reset();
                    stopwatch.Start();
                    try
                    {
                        screenGrabber.WritePacket(array);
                        if (this.copyToDesktopFrame)
                        {
                            BitmapTransforms.CopyRectangleBytes(false, this.videoSize, array2, this.captureRect, array);
                        }
                        byte[] array4 = this.copyToDesktopFrame ? array2 : array;
                        if (this.resizedSize != null)
                        {
                            this.ShrinkFrame(array4, this.videoSize.Width, this.videoSize.Height, this.resizeRatio.GetCurrent(), this.resizeRatio.GetTotal(), this.resizedSize.Value.Width, this.resizedSize.Value.Height, array3);
                            array4 = array3;
                        }
                        this.OnVideoCaptured(array4);
                    }
                    catch (Exception ex)
                    {
                        // Pausing for a second limits repeated errors to about one per second
                        // while the grabber keeps failing.
                        Thread.Sleep(1000);
                        this.OnVideoError(ex);
                    }
                    stopwatch.Stop();
                    if (AdvancedOptions.lfeQK1tHEQ().ObOQDkB1jm())
                    {
                        ((ConferenceManager)MultimediaManagerFactory.GetSingleton()).GetLogger().LogWithTime($"Capture elapsed: {stopwatch.ElapsedMilliseconds}.");
                    }
                    // The time spent capturing is subtracted so frames keep the interval. With a
                    // 100 ms interval and 30 ms of work, the loop sleeps 70 ms.
                    var sleeptime = this.captureInterval - stopwatch.ElapsedMilliseconds;
                    if (sleeptime > 0)
                    {
                        Thread.Sleep((int)sleeptime);
                    }
                    // A negative value means the frame took longer than the interval.
                    lastFrameDelay = sleeptime;
                }
                captureStoppedEvent.Set();
                stopwatch.Reset();
            }
            catch (Exception e)
            {
                StopVideo();
                this.OnVideoError(e);
            }
        }

        public void Dispose()
        {
            StopVideo();
        }

        /// <summary>
        /// Size comes only from the capture area and the resize rate, so requests are ignored.
        /// </summary>
        public void ChangeVideoSize(Size newSize)
        {
            //视频大小只能是固定的
        }

        private bool ShrinkFrame(byte[] source, int sourceWidth, int sourceHeight, int current, int total, int targetWidth, int targetHeight, byte[] target)
        {
            const int uint_len = 4;
            int count = targetWidth * targetHeight;
            int row = 0;
            int s = 0;
            while (s < targetHeight)
            {
                // Keeps the first "current" rows of every "total" source rows. For 3/4, target
                // rows 0,1,2,3,4 come from source rows 0,1,2,4,5, so every fourth row is dropped.
                if (row == s / current * total + s % current)
                {
                    // Within a kept row, each block of "current" pixels is copied from source
                    // column x*total/current. For 3/4, target x=3 reads source x=4, so one pixel
                    // in four is dropped horizontally.
                    for (int x = 0; x < targetWidth; x += current)
                    {
                        // Stops before a block that would reach the end of the target buffer, so
                        // the last block of the frame is never copied.
                        if (targetWidth * s + x + current >= count)
                        {
                            break;
                        }
                        // Offsets are in pixels times 4 because each pixel is RGBA, one byte per
                        // channel.
                        Buffer.BlockCopy(source, (sourceWidth * row + x * total / current) * uint_len, target, (targetWidth * s + x) * uint_len, current * uint_len);
                    }
                    ++s;
                }
                ++row;
            }
            return true;
        }
    }
}
