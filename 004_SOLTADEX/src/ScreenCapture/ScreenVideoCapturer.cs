using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;
using static SOLTADEX.GlobalUtil;
using ESBasic;
using ESBasic.Loggers;
using Monitoring;
using Conversion;
using App.Multimedia;

namespace ScreenCapture
{
    class ScreenVideoCapturer : ScreenRegionMapper, IVideoCapturer
    {
        private ManualResetEvent captureExitEvent = new ManualResetEvent(false);
        private Stopwatch stopwatch = new Stopwatch();
        private int frameDuration = 100;                 //duration（perform frame rate）
        private Rectangle captureRegion;       //the screen img rect to capture (it should be in the screen bounds)
        private bool outputOriginDesktopSize;
        private bool needResize;                //where need resize after capturing
        private Size desktopSize; //cache the desktop size
        private PacketWriting.IPacketWriter captureSource;
        private volatile bool isStopped = true;//the thread status
        private IAgileLogger logger;
        private Rectangle? customRegion;      //will be used when captureFullScreen==false; the region to capture(it should be in the screen bounds)
        private int currentScreenIndex = 0;

        public event CbGeneric<Size> VideoSizeChanged;
        public event CbGeneric<byte[], bool> VideoCaptured;
        public event CbGeneric<byte[]> Yuv420pCaptured;
        public event CbGeneric<Exception> VideoError;

        /// <summary>
        /// //if SupportOutputYuv420p=false, always output rgba, else could output either one as configured
        /// </summary>
        public bool OutputRGBA { get; set; } = true;
        public bool SupportOutputYuv420p { get { return false; } }

        protected void OnVideoCaptured(byte[] img)
        {
            VideoCaptured(img, true);
        }

        protected void OnVideoError(Exception ex)
        {
            VideoError(ex);
        }
        protected void OnVideoSizeChanged(Size newSize)
        {
            VideoSizeChanged(newSize);
        }

        public bool IsEncodedVideoData { get { return false; } }

        public int Priority()
        {
            return 1;
        }

        private int frameRate = 10;//Max 40 fps
        private Size videoSize;//video size (rounded to 8x)
        private float scale = 1;//scale
        private Size? scaledVideoSize;//after scaling
        private App.Layout.ViewportInfo scaleRegion = null;//zoom region when scalling
        private App.Layout.ViewportInfo[] scaleRegions = new App.Layout.ViewportInfo[] {
            new App.Layout.ViewportInfo(1,1),
            new App.Layout.ViewportInfo(3,4),
            new App.Layout.ViewportInfo(2,3),
            new App.Layout.ViewportInfo(1,2),
            new App.Layout.ViewportInfo(1,3),
            new App.Layout.ViewportInfo(1,4),
            new App.Layout.ViewportInfo(1,8)
        };
        private long captureDuration = 0;//the capture duration

        public ScreenVideoCapturer(int frameRate,int screenIndex, Rectangle? region, float remoteScale, IAgileLogger outputLogger)
        {
            // Empty handlers let OnVideoCaptured and OnVideoError invoke without a null check.
            // VideoSizeChanged gets none, so OnVideoSizeChanged needs a subscriber.
            VideoCaptured += (img,_)=>{};
            VideoError += exc =>{};

            this.frameRate = frameRate > 40 ? 40 : frameRate;
            // frameRate must be positive. 10 fps gives 100 ms per frame, and the 40 fps cap gives
            // 25 ms.
            this.frameDuration = 1000 / this.frameRate;
            this.logger = outputLogger;

            this.InitCapturingRegion(screenIndex, region, remoteScale);
        }

        public void ChangeCaptureRegion(int screenIndex, Rectangle? region, float remoteScale)
        {
            // A zero video width forces re-initialisation even when the arguments are unchanged.
            if(screenIndex== currentScreenIndex && region == customRegion && remoteScale == scale && videoSize.Width>0)//no changed
                return;

            this.InitCapturingRegion(screenIndex, region, remoteScale);
        }

        private void InitCapturingRegion(int screenIndex, Rectangle? region, float remoteScale)
        {
            //stop the video
            bool isVideo = this.IsVideoCapturing;
            // The grabber and the frame buffers are built from the region when capture starts, so
            // a running capture is stopped and restarted to pick up the new region.
            if(isVideo)
            {
                this.StopVideo();
            }

            //init the region
            this.InitCapturingRegionInner(screenIndex, region, remoteScale);

            //init new video stream
            if(isVideo)
                this.StartVideo();
        }

        //the region is within ONE screen
        private void InitCapturingRegionInner(int screenIndex, Rectangle? region, float remoteScale)
        {
            this.currentScreenIndex = screenIndex;
            Rectangle screenBounds = UiDispatcher.GetScreenBounds4Capture(this.currentScreenIndex);
            
            Console.WriteLine($"capture screen size: [{screenBounds.Width},{screenBounds.Height}]");
            this.desktopSize = screenBounds.Size;

            this.scale = remoteScale;
            // Only screen 0 honours a custom region. Other screens always capture their full
            // bounds.
            if(screenIndex != 0)
            {
                this.customRegion = null;
                this.captureRegion = screenBounds;
            }
            else
            {
                this.customRegion = region;
                this.captureRegion = this.customRegion == null ? screenBounds : this.customRegion.Value;
            }

            this.outputOriginDesktopSize = AdvancedOptions.GetInstance().OutputOriginDesktopSizeAlways;

            if(this.outputOriginDesktopSize)
            {
                // The output keeps the desktop size, and the captured region is copied into it
                // whenever the sizes differ.
                this.videoSize = MakeVideoSize(this.desktopSize);
                this.needResize = this.videoSize != this.captureRegion.Size;
            }
            else
            {
                this.videoSize = MakeVideoSize(this.captureRegion.Size);
                // The capture region is trimmed from its right and bottom edges to the rounded
                // size, e.g. 1366x768 becomes 1360x768 at the same X,Y.
                this.captureRegion = new Rectangle(this.captureRegion.X, this.captureRegion.Y, this.videoSize.Width, this.videoSize.Height);
                this.needResize = false;
            }

            if (this.scale == 1)
            {
                this.scaleRegion = null;
                this.scaledVideoSize = null;
            }
            else
            {
                this.scaleRegion = this.GetScaleRegion(this.scale);
                // For example, 1920x1080 with GetCurrent()=1 and GetTotal()=2 gives 960x540, which
                // rounds down to 960x536.
                this.scaledVideoSize = new Size(this.videoSize.Width * this.scaleRegion.GetCurrent() / this.scaleRegion.GetTotal(),
                    this.videoSize.Height * this.scaleRegion.GetCurrent() / this.scaleRegion.GetTotal());
                this.scaledVideoSize = this.MakeVideoSize(this.scaledVideoSize.Value);//make it be 8x
            }

            // Reports the unscaled size, not VideoSizeRevised.
            this.VideoSizeChanged?.Invoke(this.videoSize);
        }

        private App.Layout.ViewportInfo GetScaleRegion(float scale)
        {
            // Starts at 1, so the first entry is never chosen. The first later entry whose
            // GetProgress() does not exceed scale wins, else the last.
            for (int i = 1; i < this.scaleRegions.Length; i++)
                if (scale >= this.scaleRegions[i].GetProgress())
                    return this.scaleRegions[i];

            return this.scaleRegions[this.scaleRegions.Length - 1];
        }

        /// <summary>
        /// make the size has 8x width/height (to be friendly with video codec)
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private Size MakeVideoSize(Size size)
        {
            // Rounds down, so sizes under 8 become 0.
            int width=size.Width, height=size.Height;

            if(size.Width % 8 != 0)
                width = size.Width / 8 * 8;
            if(size.Height % 8 != 0)
                height = size.Height / 8 * 8;

            return new Size(width, height);
        }

        public Rectangle GetCaptureRegion()
        {
            return this.captureRegion;
        }

        public int GetFrameRate()
        {
            return this.frameRate;
        }

        /// <summary>
        /// the size after scaling
        /// </summary>
        public Size VideoSizeRevised
        {
            get { return this.scaledVideoSize==null?this.videoSize:this.scaledVideoSize.Value; }//forced with 8x
        }

        public bool IsVideoCapturing
        {
            get { return !this.isStopped; }
        }

        public void ChangeFrameRate(int frameRate)
        {
            this.frameRate = frameRate > 40 ? 40 : frameRate;
            this.frameDuration = 1000 / this.frameRate;
        }

        public void StartVideo()
        {
            // Calling this while capture is already running does nothing.
            if (!this.isStopped)
                return;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux the grabber also gets the screen index. Elsewhere it gets only the
                // region.
                this.captureSource = new FrameGrabber(this.currentScreenIndex, this.captureRegion);
            }
            else
            {
                // The other systems' screen grabber is declared nowhere in the tree.
                throw new PlatformNotSupportedException();
            }
            
            // Reset before starting the task, so StopVideo waits for this run's own signal.
            this.captureExitEvent.Reset();
            this.isStopped = false;
            Task.Run(() => this.TaskEntry());
        }

        public void StopVideo()
        {
            if (this.isStopped)
                return;
            this.isStopped = true;
            // The wait can last a full frame duration, or a second longer after a capture error.
            this.captureExitEvent.WaitOne();//we must wait for the task thread to exit
            this.captureExitEvent.Reset();
            // Disposed only after the loop has exited, so no frame is in flight.
            captureSource.Dispose();
        }

        public long GetCaptureDuration()
        {
            return this.captureDuration;
        }

        /// <summary>
        /// 线程方法：不停地采集图象
        /// </summary>
        private void TaskEntry()
        {
            try
            {
                // Buffers are allocated once per run and reused for every frame. Listeners receive
                // the same array each time and must copy any frame they keep.
                byte[] rgbaOrigin = new byte[this.captureRegion.Width*this.captureRegion.Height*4];//non scaled screen pixels
                byte[] rgbaNonScalled = this.needResize ? new byte[this.videoSize.Width * this.videoSize.Height * 4] : null;//if video size != screen size, need non scaled image
                byte[] rgbaScalled = !this.scaledVideoSize.HasValue ? null : new byte[this.scaledVideoSize.Value.Width*this.scaledVideoSize.Value.Height*4];//local scaled screen pixels

                while (!this.isStopped)
                {
                    this.stopwatch.Reset();
                    this.stopwatch.Start();

                    try
                    {
                        this.captureSource.WritePacket(rgbaOrigin);

                        byte[] finalImage = rgbaOrigin;

                        //resize the rgba img
                        if(this.needResize)
                        {
                            ImageTransformer.CopyRegion(false, videoSize, rgbaNonScalled, captureRegion, rgbaOrigin);
                            finalImage = rgbaNonScalled;
                        }

                        if (this.scaledVideoSize != null)//need further scale the image in time to reduce the memory using
                        {
                            this.CopyScalledImgBits(finalImage, this.videoSize.Width, this.videoSize.Height, this.scaleRegion.GetCurrent(), this.scaleRegion.GetTotal(),
                                this.scaledVideoSize.Value.Width, this.scaledVideoSize.Value.Height, rgbaScalled);
                            finalImage = rgbaScalled;
                        }

                        this.OnVideoCaptured(finalImage);

                    }
                    catch (Exception ex)
                    {
                        // Throttles a failing grabber to about one error report per second. This
                        // time counts against the frame budget, so the following sleep is skipped.
                        Thread.Sleep(1000);
                        this.OnVideoError(ex);
                    }

                    this.stopwatch.Stop();

                    if (AdvancedOptions.GetInstance().GetPreferSoftwareEncoding())
                        ((MultimediaManager)MultimediaManagerFactory.GetSingleton()).GetLogger().LogWithTime(string.Format("[图像采集耗时]:{0}ms", this.stopwatch.ElapsedMilliseconds));

                    // The remaining frame budget: with 100 ms per frame and a 30 ms capture, the
                    // task sleeps 70 ms.
                    long ms = this.frameDuration - this.stopwatch.ElapsedMilliseconds;
                    if (ms > 0)
                        Thread.Sleep((int)ms);

                    // Holds the slack rather than the capture time, and goes negative when a frame
                    // overruns.
                    this.captureDuration = ms;//effective duration
                }
                // Set only after the loop has ended, which releases StopVideo.
                this.captureExitEvent.Set();
                this.stopwatch.Reset();
            }
            catch (Exception ex)
            {
                StopVideo();
                OnVideoError(ex);
            }
        }

        public void Dispose()
        {
            this.StopVideo();
        }      

        public void ChangeVideoSize(Size size)
        {
        }

        #region scale param image
        /// <summary>
        /// Decimates by dropping pixels rather than averaging. Within every scaleY source rows the
        /// first scaleX are kept, and within every scaleY source columns the first scaleX pixels
        /// are kept. With scaleX=3 and scaleY=4, dest rows 0,1,2,3 come from source rows 0,1,2,4.
        /// </summary>
        private bool CopyScalledImgBits(byte[] src,int srcWidth, int srcHeight, int scaleX, int scaleY, int destWidth,int destHeight, byte[] dest)
        {
            int pixelSize = 4;//rgba
            int destImgSize = destWidth * destHeight;

            int srcRow = 0;
            int destRow = 0;
            while (destRow < destHeight)
            {
                // srcRow only moves forward, and the mapped source row rises with destRow, so each
                // dest row is matched exactly once.
                if(srcRow == destRow / scaleX * scaleY + destRow % scaleX)
                {
                    for(int j = 0; j < destWidth; j += scaleX)
                    {
                        // Keeps every scaleX-pixel block write inside dest.
                        if((destWidth*destRow + j + scaleX) >= destImgSize)
                            break;

                        Buffer.BlockCopy(src, (srcWidth * srcRow + j * scaleY / scaleX) * pixelSize, dest, (destWidth * destRow + j) * pixelSize, scaleX * pixelSize);
                    }
                    destRow++;
                }
                srcRow++;
            }
            return true;
        }
        #endregion
    }
}
