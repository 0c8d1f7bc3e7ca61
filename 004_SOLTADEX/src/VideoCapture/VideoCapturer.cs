using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Passive.Core;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VideoCapture
{
    class VideoCapturer : IVideoCapturer, IDisposable
    {
        CameraCapture.CameraDeviceBase cameraDevice;
        bool isCapturing;
        RenderSurfaces.RenderSurface renderSurface;
        IAgileLogger logger;

        int deviceIndex = 0;

        CameraCapture.CameraImageType imageType;
        byte[] rawFrame;
        byte[] rgb24Buffer;

        /// <summary>
        /// Each ring hands out its 50 buffers in turn, so a subscriber holding an array sees it
        /// overwritten 50 frames later.
        /// </summary>
        int bufferCount = 50;
        ESBasic.ObjectManagement.Circle<byte[]> rgbaBuffers;
        ESBasic.ObjectManagement.Circle<byte[]> yuvBuffers;

        System.Drawing.Size videoSize = new Size(176,144);
        int frameRate = 30; //帧率

        public event ESBasic.CbGeneric<byte[]> Yuv420pCaptured;

        public VideoCapturer(Size videoSize, int frameRate, int deviceIndex, IAgileLogger logger)
        {
            this.frameRate = frameRate;
            this.deviceIndex = deviceIndex;
            this.logger = logger;
            // Cleared so that any asked size, the initial one included, configures the device.
            this.videoSize = Size.Empty;
            this.ChangeVideoSize(videoSize);
        }

        public event CbGeneric<byte[], bool> VideoCaptured = delegate { };
        public event CbGeneric<Exception> VideoError = delegate { };
        public event CbGeneric<Size> VideoSizeChanged = delegate { };

        /// <summary>
        /// 是否是已经编码的视频数据。
        /// </summary>
        public bool IsEncodedVideoData
        {
            get { return false; }
        }

        /// <summary>
        /// 是否正在采集视频。
        /// </summary>
        public bool IsVideoCapturing
        {
            get { return this.isCapturing; }
        }

        public Size VideoSizeRevised
        {
            get { return this.videoSize; }
        }

        public Size GetVideoSize()
        {
            return videoSize;
        }

        public int GetFrameRate()
        {
            return frameRate;
        }

        bool outputRGBA = false;
        public bool OutputRGBA { get => outputRGBA; set => outputRGBA = value; }
        public bool SupportOutputYuv420p => true;

        public void ChangeFrameRate(int a)
        {
            // The rate is kept so the next resize configures the new device with it.
            this.frameRate = a;
            this.cameraDevice.ChangeFrameRate(a);
        }

        public void ChangeVideoSize(System.Drawing.Size a)
        {
            // An equal size returns at once, so only a call with a size other than the current one
            // creates cameraDevice. StartVideo, ChangeFrameRate and Dispose all need that device.
            if (a == this.videoSize)
            {
                return;
            }

            bool v1 = this.IsVideoCapturing;
            if (v1)
            {
                StopVideo();
            }

            if (renderSurface != null)
            {
                renderSurface.Release();
                renderSurface = null;
            }

            bool v3 = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            if (v3)
            {
                this.cameraDevice = new CameraCapture.CameraCapacityReader();
            }
            else
            {
#if WINDOWS
                this.cameraDevice = new Sources.FrameGrabber(logger);
#else
                // The other OS's grabber (Sources.FrameGrabber) is not in this Linux build.
                throw new PlatformNotSupportedException();
#endif
            }

            this.cameraDevice.AddFrameListener(OnFrameCaptured);
            this.cameraDevice.AddErrorListener(OnCaptureError);

            // Each resize builds a new device with the stored frame rate, so a rate set earlier
            // survives. On FormatInconformity this returns before videoSize changes, and capture
            // stopped above stays stopped.
            this.imageType = this.cameraDevice.Configure(this.deviceIndex, a, frameRate);
            bool v0 = this.imageType == CameraCapture.CameraImageType.Unknown;
            if (v0)
            {
                string sq = string.Format(Resources.ResourceStringDecoder.DecodeResourceString(14522), this.deviceIndex, a);
                this.VideoError(new Exception(sq));
                return;
            }

            if (this.imageType == CameraCapture.CameraImageType.MJPG)
            {
                renderSurface = new RenderSurfaces.RenderSurface(a);
            }

            // Dropping the rings makes the next frame rebuild them at the new size.
            this.rgbaBuffers = null;
            this.yuvBuffers = null;

            this.videoSize = a;
            // Four bytes per pixel bounds the largest raw frame accepted; at 176x144 that is
            // 101376 bytes.
            rawFrame = new byte[this.videoSize.Width * this.videoSize.Height * 4];
            this.VideoSizeChanged(a);

            if (v1)
            {
                StartVideo();
            }
        }

        private void OnCaptureError(Exception a)
        {
            this.VideoError(a);
        }

        /// <summary>
        /// 视频RGB32输出
        /// </summary>
        private void OnFrameCaptured(IntPtr a, int b)
        {
            try
            {
                byte[] rgba = null;
                if (this.OutputRGBA)
                {
                    rgba = NextRgbaBuffer();
                }

                // A frame longer than rawFrame throws here, and the catch below only logs it.
                Marshal.Copy(a, rawFrame, 0, b);

                byte[] yuvData = NextYuvBuffer();

                // Only the Yuy2 path can report failure; a failed frame raises no events.
                bool v1 = ConvertFrame(rawFrame, rgba, yuvData);
                if (v1)
                {
                    if (rgba != null)
                    {
                        VideoCaptured?.Invoke(rgba, true);
                    }

                    var v3 = Yuv420pCaptured;
                    if ((v3 != null))
                    {
                        v3(yuvData);
                    }
                }
            }
            catch (Exception ee)
            {
                // Per-frame failures are logged, not raised through VideoError, so capture goes
                // on.
                logger.Log(ee, Resources.ResourceStringDecoder.DecodeResourceString(14622), ErrorLevel.High);
            }
        }

        public void StartVideo()
        {
            lock (this)
            {
                // Starting is a no-op until a supported format is configured.
                if (imageType == CameraCapture.CameraImageType.Unknown)
                {
                    return;
                }

                bool v0 = this.cameraDevice.Start();
                if (!v0)
                {
                    // If the device refuses to start, isCapturing stays false.
                    logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(14672), this.deviceIndex));
                    return;
                }

                isCapturing = true;
            }
        }

        public void StopVideo()
        {
            lock (this)
            {
                if (!isCapturing)
                {
                    return;
                }

                // The flag is cleared before the device stops; the lock keeps this ordered against
                // StartVideo.
                isCapturing = false;
                this.cameraDevice.Stop();
            }
        }

        //异步停止采集。该方法会立即返回。
        public void StopVideoAsync()
        {
            Task.Run(() =>
            {
                StopVideo();
            });
        }

        bool ConvertFrame(byte[] a, byte[] b, byte[] c)
        {
            bool v0 = true;

            if (this.imageType == CameraCapture.CameraImageType.I420)
            {
                // I420 frames already match the output layout, so exactly c.Length bytes are
                // copied.
                System.Buffer.BlockCopy(a, 0, c, 0, c.Length);
                if (b != null)
                {
                    App.Platform.PlatformLocator.Platform().CopyAudioSamples(a, b, this.videoSize.Width, this.videoSize.Height);
                }
            }
            else if (this.imageType == CameraCapture.CameraImageType.YUY2)
            {
                App.Platform.PlatformLocator.Platform().ScaleImage(this.videoSize.Width, this.videoSize.Height, a, b, c, true, this.cameraDevice.IsStreamingPaused, this.cameraDevice.IsCaptureBlocked);
            }
            else if (this.imageType == CameraCapture.CameraImageType.MJPG)
            {
                // renderSurface exists only when ChangeVideoSize configured MJPG, which is the
                // only case this branch runs.
                v0 = renderSurface.RenderFrame(a, this.cameraDevice.IsCaptureBlocked, b, c);
            }
            else
            {
                // Any other format is handled as 24-bit RGB, three bytes per pixel.
                if (rgb24Buffer == null)
                {
                    rgb24Buffer = new byte[this.videoSize.Width * this.videoSize.Height * 3];
                }

                Conversion.ImageTransformer.MirrorRows(a, this.videoSize.Width, this.videoSize.Height, rgb24Buffer);
                bool v3 = b != null;
                if (v3 == true)
                {
                    Rgb24ToRgba(rgb24Buffer, this.videoSize.Width, this.videoSize.Height, b);
                }

                // YUV conversion is skipped with no subscriber, since the buffer would not be
                // raised.
                if (Yuv420pCaptured != null)
                {
                    App.Platform.PlatformLocator.Platform().ResampleAudio(this.videoSize.Width, this.videoSize.Height, rgb24Buffer, c);
                }
            }

            return v0;
        }

        /// <summary>
        /// Pixel i moves from byte 3i to byte 4i with alpha 255 appended: pixel 2 reads bytes 6..8,
        /// writes 8..10 and sets byte 11.
        /// </summary>
        static void Rgb24ToRgba(byte[] a, int b, int c, byte[] d)
        {
            int i = 0;
            while (i < b * c)
            {
                System.Buffer.BlockCopy(a, i * 3, d, i * 4, 3);
                d[i * 4 + 3] = 255;
                i++;
            }
        }

        byte[] NextRgbaBuffer()
        {
            if (rgbaBuffers == null)
            {
                rgbaBuffers = new ESBasic.ObjectManagement.Circle<byte[]>();
                int i = 0;
                while (i < bufferCount)
                {
                    byte[] v1 = new byte[this.videoSize.Width * this.videoSize.Height * 4];
                    rgbaBuffers.Append(v1);

                    i++;
                }
            }

            rgbaBuffers.MoveNext();
            return rgbaBuffers.Current;
        }

        byte[] NextYuvBuffer()
        {
            if (yuvBuffers == null)
            {
                yuvBuffers = new ESBasic.ObjectManagement.Circle<byte[]>();
                int i = 0;
                while (i < bufferCount)
                {
                    // YUV420p holds a full luma plane plus two quarter-size chroma planes: 176x144
                    // gives 25344 + 2 x 6336 = 38016 bytes.
                    byte[] v1 = new byte[this.videoSize.Width * this.videoSize.Height * 3 / 2];
                    yuvBuffers.Append(v1);

                    i++;
                }
            }

            yuvBuffers.MoveNext();
            return yuvBuffers.Current;
        }

        public void Dispose()
        {
            this.StopVideo();
            this.cameraDevice.Close();
            this.rgbaBuffers = null;
            if (renderSurface != null)
            {
                this.renderSurface.Release();
                renderSurface = null;
            }
        }
    }
}
