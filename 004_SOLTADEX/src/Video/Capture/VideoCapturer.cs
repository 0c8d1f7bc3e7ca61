using Localization;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SOLTADEX.Passive.Core;
using App.Platform;
using YSnc494zZfxjvvmVNfG;
using a1uffFDpqfrcHYtTYGE;
using VideoCapture;
using RenderSurfaces;
using ImageProcessing;

namespace Video.Capture
{
    internal class VideoCapturer : IVideoCapturer, IDisposable
    {
        private CaptureDeviceBase captureDevice;
        private bool isCapturing;
        private RenderSurface renderSurface;
        private IAgileLogger logger;
        private int deviceIndex;
        private CaptureState captureState;
        private byte[] rawBuffer;//原始视频格式的缓冲区。视频回调时用于缓存
        private byte[] rgbBuffer;
        private int bufferCount;          
        private Circle<byte[]> rgbaBufferCircle;
        private Circle<byte[]> yuvBufferCircle;
        private Size videoSize;
        private int frameRate;

        public event CbGeneric<byte[]> Yuv420pCaptured;
        public event CbGeneric<byte[], bool> VideoCaptured;
        public event CbGeneric<Exception> VideoError;
        public event CbGeneric<Size> VideoSizeChanged;
        public bool IsEncodedVideoData => false;
        public bool IsVideoCapturing => isCapturing;
        public Size VideoSizeRevised => videoSize;
        public Size GetVideoSize() => videoSize;
        public int GetFrameRate() => frameRate;
        public bool OutputRGBA { set; get; } = false;
        public bool SupportOutputYuv420p => true;
        public void ChangeFrameRate(int frameRate)
        {
            this.frameRate = frameRate;
            captureDevice.ChangeFrameRate(frameRate);
        }      

        public void ChangeVideoSize(Size size)
        {
            if (size == videoSize)
            {
                return;
            }

            // The device is rebuilt for the new size, so capture must stop first and is restarted
            // only if it was running before.
            bool wasCapturing = IsVideoCapturing;
            if (wasCapturing)
            {
                StopVideo();
            }

            if (renderSurface != null)
            {
                renderSurface.Release();
                renderSurface = null;
            }

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                captureDevice = new FrameGrabber(logger);
            }
            else
            {
                captureDevice = new VideoCapture3.VideoCapturer();
            }

            captureDevice.AddFrameReceived(OnFrameReceived);
            captureDevice.AddError(OnDeviceError);
            captureState = captureDevice.Initialize(deviceIndex, size, frameRate);
            // If initialization fails, the method returns before videoSize and the buffers change,
            // and capture is not restarted even if it was running.
            if (captureState == CaptureState.uncertain)//有可能设备也支持视频采集，但是采集格式不是我们能处理的格式。这样会初始化失败
            {                   
                string msg = string.Format(ResourceCipher.ReadEmbeddedString(14522), deviceIndex, size);
                VideoError?.Invoke(new Exception(msg));
                return;
            }

            if (captureState == CaptureState.rawRGB)
            {
                renderSurface = new RenderSurface(size);
            }

            // The pooled buffers were sized for the old frame size. Clearing them makes the
            // Get*Buffer methods and ConvertFrame reallocate them at the new size on the next
            // frame.
            rgbaBufferCircle = null;
            yuvBufferCircle = null;
            rgbBuffer = null;

            //改变视频大小
            videoSize = size;
            // The raw buffer is sized for 4 bytes per pixel, the largest format handled here.
            // Marshal.Copy in OnFrameReceived throws if the device reports a longer frame.
            rawBuffer = new byte[videoSize.Width * videoSize.Height * 4];
            VideoSizeChanged?.Invoke(size);

            if (wasCapturing)
            {
                StartVideo();
            }
        }    

        private void OnDeviceError(Exception ex) => VideoError?.Invoke(ex);
        /// <summary>
        /// Runs on the capture device's callback. Exceptions are logged here and not rethrown, so
        /// one bad frame does not break the device callback.
        /// </summary>
        private void OnFrameReceived(nint data, int length)
        {            
            try
            {
                byte[] rgbaFrame = null;
                if (OutputRGBA)
                {
                    // The RGBA buffer is only taken when RGBA output is on. A null rgbaFrame tells
                    // ConvertFrame to skip the RGBA conversion.
                    rgbaFrame = GetRgbaBuffer();
                }

                Marshal.Copy(data, rawBuffer, 0, length);
                byte[] yuvFrame = GetYuvBuffer();
                bool converted = ConvertFrame(rawBuffer, rgbaFrame, yuvFrame);
                if (converted)
                {
                    if (rgbaFrame != null)
                    {
                        this.VideoCaptured?.Invoke(rgbaFrame, true);
                    }
                    this.Yuv420pCaptured?.Invoke(yuvFrame);
                }                
            }
            catch (Exception ex)
            {
                logger.Log(ex, ResourceCipher.ReadEmbeddedString(14622), ErrorLevel.High);
            }
        }
        public void StartVideo()
        {
            bool lockTaken = false;
            try
            {
                // Locking on this serializes StartVideo and StopVideo, including calls from
                // StopVideoAsync.
                Monitor.Enter(this, ref lockTaken);
                if (captureState == CaptureState.uncertain)
                {
                    return;
                }

                bool started = captureDevice.Start();
                // isCapturing stays false when Start fails, so a later StopVideo does nothing.
                if (!started)
                {
                    logger.LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(14672), deviceIndex));
                    return;
                }

                isCapturing = true;
            }
            finally
            {
                if (lockTaken)
                Monitor.Exit(this);
            }
        }

        public void StopVideo()
        {    
            try
            {
                Monitor.Enter(this);            
                if(!isCapturing)
                {
                    return;
                }   
                //线程在运行则停止
                isCapturing = false;    
                captureDevice.Stop();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        public void StopVideoAsync()
        {
            Task.Run(StopVideo);
        }
        private bool ConvertFrame(byte[] raw, byte[] rgba, byte[] yuv)
        {
            if (captureState == CaptureState.yuv420)
            {
                //回调YUV
                System.Buffer.BlockCopy(raw, 0, yuv, 0, yuv.Length);
                if (rgba != null)
                {
                    PlatformLocator.Platform().CopyAudioSamples(raw, rgba, videoSize.Width, videoSize.Height);
                }
                return true;
            }

            if (captureState == CaptureState.rawBGR)
            {
                PlatformLocator.Platform().ScaleImage(videoSize.Width, videoSize.Height, raw, rgba, yuv, true, captureDevice.IsSupported(), captureDevice.IsBusy());
                return true;
            }

            if (captureState == CaptureState.rawRGB)
            {
                return renderSurface.RenderFrame(raw, captureDevice.IsBusy(), rgba, yuv);
            }

            //unknown,rgb com
            if (rgbBuffer == null)
            {
                rgbBuffer = new byte[videoSize.Width * videoSize.Height * 3];
            }
            BitmapTransforms.FlipVertical(raw, videoSize.Width, videoSize.Height, rgbBuffer);
            if (rgba != null)
            {
                ConvertRgbToRgba(rgbBuffer, videoSize.Width, videoSize.Height, rgba);
            }
            //回调YUV
            if (this.Yuv420pCaptured != null)
            {
                PlatformLocator.Platform().ResampleAudio(videoSize.Width, videoSize.Height, rgbBuffer, yuv);
            }
            return true;
        }     
         /// <summary>
        /// convert rgbcomponent to rgba
        /// </summary>
        private static void ConvertRgbToRgba(byte[] com, int w, int h, byte[] rgba)
        {            
            // Each 3-byte RGB pixel goes into a 4-byte slot, and alpha is set to 255, fully
            // opaque.
            for(int i=0;i<w*h;i++)
            {                
                System.Buffer.BlockCopy(com, i*3, rgba, i*4, 3);
                rgba[i * 4 + 3] = 255;
            }
        }   
        private byte[] GetRgbaBuffer()
        {
            if (rgbaBufferCircle == null)
            {
                rgbaBufferCircle = new Circle<byte[]>();
                int i = 0;
                // With a bufferCount of zero the circle stays empty, so MoveNext and Current have
                // nothing to return.
                while (i < bufferCount)
                {
                    // RGBA uses 4 bytes per pixel. For 640x480 that is 1228800 bytes.
                    byte[] buffer = new byte[videoSize.Width * videoSize.Height * 4];
                    rgbaBufferCircle.Append(buffer);
                    i++;
                }
            }

            // Advancing before reading hands listeners a different buffer each frame, so a frame
            // still being consumed is not overwritten until the circle wraps around.
            rgbaBufferCircle.MoveNext();
            return rgbaBufferCircle.Current;
        }   
        private byte[] GetYuvBuffer()
        {
            if (yuvBufferCircle == null)
            {
                yuvBufferCircle = new Circle<byte[]>();
                int i = 0;
                while (i < bufferCount)
                {
                    // Each YUV 4:2:0 buffer is a full-size luma plane plus two quarter-size chroma
                    // planes, so width*height*3/2 bytes. For 640x480 that is 307200 + 2*76800 =
                    // 460800.
                    byte[] buffer = new byte[videoSize.Width * videoSize.Height * 3 / 2];
                    yuvBufferCircle.Append(buffer);
                    i++;
                }
            }

            yuvBufferCircle.MoveNext();
            return yuvBufferCircle.Current;
        }
        #region IDisposable Members
        /// <summary>
        /// 由于该类可能会在窗体关闭时被置为null,除此之外只能在Dispose中进行释放资源
        /// </summary>
        public void Dispose()
        {
            // Capture is stopped before the device is closed, so no frame callback arrives after
            // Close.
            StopVideo();
            captureDevice.Close();

            rgbaBufferCircle = null;
            if (renderSurface != null)
            {
                renderSurface.Release();
                renderSurface = null;
            }
        }

 #endregion
    }
}
