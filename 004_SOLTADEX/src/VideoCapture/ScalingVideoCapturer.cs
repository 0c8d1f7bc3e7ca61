/*
 * Wraps another video capturer and republishes its YUV420p frames, shrunk by dropping rows and
 * columns so the output fits the widest size any registered consumer asked for. Each registration
 * change marks a reset as needed. CheckSize then waits until five seconds have passed since the
 * last RefreshTimestamp, picks a viewport from the candidate list, and swaps in the new viewport,
 * output size and buffer under frameLocker before raising VideoSizeChanged. OnInnerYuv420pCaptured
 * reads the viewport under the same lock, decimates each frame into the shared buffer or passes it
 * through, and raises Yuv420pCaptured.
 */
using SOLTADEX.Passive.Core;
using System;
using System.Drawing;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using System.Threading;
using App.Layout;

namespace VideoCapture
{
    internal class ScalingVideoCapturer : IVideoCapturer, IDisposable
    {

        /// <summary>
        /// Restarts the five-second quiet period that CheckSize waits for, so repeated calls keep
        /// holding off a pending size change.
        /// </summary>
        public void RefreshTimestamp()
        {
            this.lastActiveTime = DateTime.Now;
        }

        #region "IVideoCapturer接口成员"

        public event CbGeneric<Size> VideoSizeChanged;

        public event CbGeneric<byte[], bool> VideoCaptured;

        public event CbGeneric<byte[]> Yuv420pCaptured;

        public event CbGeneric<Exception> VideoError;

        public Size GetSourceSize()
        {
            return this.sourceSize;
        }

        /// <summary>
        /// The old inner capturer is unsubscribed first, so it must be non-null; the viewport and
        /// buffer are kept, and scaling still assumes the original sourceSize.
        /// </summary>
        public void ReplaceCapturer(IVideoCapturer capturer)
        {
            this.innerCapturer.Yuv420pCaptured -= this.OnInnerYuv420pCaptured;
            this.innerCapturer = capturer;
            this.innerCapturer.Yuv420pCaptured += this.OnInnerYuv420pCaptured;
        }

        private void OnInnerYuv420pCaptured(byte[] yuv420pData)
        {
            // Frames that arrive while CheckSize swaps the viewport are dropped.
            if (this.resetting) return;

            lock (this.frameLocker)
            {
                ViewportInfo viewport = this.currentViewport;
                // Until CheckSize has chosen a viewport, no frame is forwarded.
                if (viewport != null)
                {
                    // The same scaledFrame array is reused for every frame, so subscribers see its
                    // contents overwritten by the next frame.
                    byte[] data = this.scaledFrame;
                    // When progress is exactly 1, the inner frame is forwarded unchanged, without
                    // copying.
                    if (viewport.GetProgress() != 1.0f)
                    {
                        this.ScaleYuv420p(yuv420pData, this.sourceSize.Width, this.sourceSize.Height, viewport.GetCurrent(), viewport.GetTotal(), viewport.GetSize().Width, viewport.GetSize().Height, data);
                    }
                    else
                    {
                        data = yuv420pData;
                    }

                    // The event is raised while frameLocker is held, so a slow handler also holds
                    // off CheckSize's swap.
                    if (this.Yuv420pCaptured != null)
                    {
                        this.Yuv420pCaptured(data);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early unless a registration has changed since the last reset and
        /// RefreshTimestamp has not been called for at least five seconds.
        /// </summary>
        private void CheckSize(object state)
        {
            if (!this.needReset)
            {
                return;
            }

            TimeSpan ts = DateTime.Now - this.lastActiveTime;
            if (ts.TotalSeconds < 5)
            {
                return;
            }

            // needReset is cleared before the size comparison, so a selection that yields the
            // current size is not retried until registrations change again.
            this.needReset = false;
            ViewportInfo viewport = this.SelectRegion();
            if (this.currentSize == viewport.GetSize())
            {
                return;
            }

            // From here until 50 ms after VideoSizeChanged is raised, the frame handler drops
            // every frame, including frames already at the new size.
            this.resetting = true;
            lock (this.frameLocker)
            {
                this.currentViewport = viewport;
                this.currentSize = viewport.GetSize();
                // YUV420p needs width*height luma bytes plus two quarter-size chroma planes; for
                // 640x360 that is 345600 bytes.
                this.scaledFrame = new byte[this.currentSize.Width * this.currentSize.Height * 3 / 2];
            }
            if (this.VideoSizeChanged != null)
            {
                this.VideoSizeChanged(this.currentSize);
            }

            Thread.Sleep(50);
            this.resetting = false;
        }

        public void Dispose()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        #endregion

        #region "缩放"

        /// <summary>
        /// Stores only the width the source would have when shrunk to fit inside size with its
        /// aspect ratio kept. For a 1280x720 source and a 1280x360 request, hRate 0.5 is below
        /// wRate 1, so the width becomes 640. For a 640x480 request, hRate 0.667 is not below wRate
        /// 0.5, so 640 is kept.
        /// </summary>
        public void RegisterSize(string id, Size size)
        {
            if (size == Size.Empty)
            {
                return;
            }

            int width = size.Width;

            //保存原始宽高比的情况下缩小
            float hRate = (float)size.Height / this.sourceSize.Height;
            float wRate = (float)size.Width / this.sourceSize.Width;
            if (hRate < wRate)
            {
                width = (int)(this.sourceSize.Width * hRate);
            }

            this.desiredWidths.Add(id, width);
            this.needReset = true;
        }

        /// <summary>
        /// Removing an id also marks a reset, so the output can change to fit the remaining
        /// registrations.
        /// </summary>
        public void UnregisterSize(string id)
        {
            this.desiredWidths.Remove(id);
            this.needReset = true;
        }

        /// <summary>
        /// With no positive desired width, or when no candidate is wide enough, returns a 1-of-1
        /// viewport at source size. Otherwise it scans candidates from the last index down and
        /// returns the first whose width times widthMultiple reaches the widest request.
        /// </summary>
        public ViewportInfo SelectRegion()
        {
            ViewportInfo defaultViewport = new ViewportInfo(1, 1);
            defaultViewport.SetSize(this.sourceSize);
            ViewportInfo result = defaultViewport;

            int maxWidth = 0;//所有希望分辨率的最大宽度
            foreach (int temp in this.desiredWidths.GetAllReadonly())
            {
                // The loop body runs at most once per value, so this just keeps the maximum.
                while (maxWidth < temp)
                {
                    maxWidth = temp;
                }
            }

            if (maxWidth <= 0)
            {
                return result;
            }

            ViewportInfo candidate;
            Size size;
            for (int i = this.candidateViewports.Length - 1; i >= 0; --i)
            {
                candidate = this.candidateViewports[i];
                size = candidate.GetSize();

                if (size.Width * this.widthMultiple >= maxWidth)//找到
                {
                    result = this.candidateViewports[i];
                    break;
                }
            }

            return result;
        }

        #endregion

        #region "帧率"

        public void StartVideo()
        {
            this.innerCapturer.StartVideo();
        }

        public void StopVideo()
        {
            this.innerCapturer.StopVideo();
        }

        public void ChangeVideoSize(Size videoSize)
        {
        }

        public void ChangeFrameRate(int frameRate)
        {
        }

        #endregion

        /// <summary>
        /// SelectRegion multiplies candidate widths by this factor before comparing them with the
        /// widest requested width.
        /// </summary>
        private float widthMultiple;
        private Size sourceSize;
        private ViewportInfo[] candidateViewports;
        /// <summary>
        /// Per-id widths written by RegisterSize and read by SelectRegion.
        /// </summary>
        private ObjectManager<string, int> desiredWidths;
        private Timer timer;
        private IVideoCapturer innerCapturer;
        private Size currentSize;
        private byte[] scaledFrame;
        private volatile bool resetting;
        private readonly object frameLocker = new object();
        private ViewportInfo currentViewport;
        /// <summary>
        /// Read and written outside frameLocker by the registration methods and CheckSize.
        /// </summary>
        private volatile bool needReset;
        private DateTime lastActiveTime;

        public bool IsEncodedVideoData
        {
            get { return false; }
        }

        /// <summary>
        /// Before any viewport is chosen this is the source size; afterwards it is the size of the
        /// frames being published.
        /// </summary>
        public Size VideoSizeRevised
        {
            get
            {
                return this.currentViewport == null ? this.sourceSize : this.currentViewport.GetSize();
            }
        }

        public bool IsVideoCapturing => this.innerCapturer.IsVideoCapturing;

        public bool OutputRGBA
        {
            get
            {
                return this.innerCapturer.OutputRGBA;
            }
            set
            {
                this.innerCapturer.OutputRGBA = value;
            }
        }

        public bool SupportOutputYuv420p => true;

        /// <summary>
        /// 创建经Resize的yuv420p视频帧
        /// </summary>
        /// <param name="pOriginalYUV420P">原始YUV420P</param>
        /// <param name="pNV12_width_original">原始宽度</param>
        /// <param name="pNV12_height_original">原始高度</param>
        /// <param name="current">每组中保留的数量</param>
        /// <param name="total">每组的总数量</param>
        /// <param name="pNV12_width_resized">resized后宽度</param>
        /// <param name="pRNV12_height_resized">resized后高度</param>
        /// <param name="pNV12_buffer">用于输出的缓冲区</param>
        /// <returns></returns>
        private bool ScaleYuv420p(byte[] pOriginalYUV420P
            , int pNV12_width_original
            , int pNV12_height_original
            , int current
            , int total
            , int pNV12_width_resized
            , int pRNV12_height_resized
            , byte[] pNV12_buffer)
        {
            // Keeps the first current of every total rows and columns. Resized row r maps to
            // original row r / current * total + r % current; with current 2 and total 3, rows
            // 0,1,2,3 come from 0,1,3,4. The while loop advances originalRow and copies only when
            // it reaches the mapped row.
            int frameSize = pNV12_width_resized * pRNV12_height_resized;

            int originalRow = 0;
            int resizedRow = 0;
            while (resizedRow < pRNV12_height_resized)
            {
                if (originalRow == resizedRow / current * total + resizedRow % current)
                {
                    // Columns are copied in runs of current bytes. Because x is a multiple of
                    // current, x * total / current is the run's start in the original; with
                    // current 2 and total 3, x 0, 2, 4 read from 0, 3, 6.
                    for (int x = 0; x < pNV12_width_resized; x += current)
                    {
                        // This stops before a run whose end would pass frameSize.
                        if (pNV12_width_resized * resizedRow + x + current > frameSize)
                        {
                            break;
                        }

                        System.Buffer
                            .BlockCopy(pOriginalYUV420P, pNV12_width_original * originalRow + x * total / current,
                            pNV12_buffer, pNV12_width_resized * resizedRow + x, current);
                    }

                    ++resizedRow;
                }

                ++originalRow;
            }

            // In planar YUV420p, U follows the w*h luma plane and V follows the quarter-size U
            // plane, in both source and output.
            int startPos_U = pNV12_width_original * pNV12_height_original;
            int startPos_V = pNV12_width_original * pNV12_height_original + pNV12_width_original * pNV12_height_original / 4;
            int resizedPos_U = frameSize;
            int resizedPos_V = frameSize + frameSize / 4;

            originalRow = 0;
            resizedRow = 0;
            // The chroma planes are half width and half height, so the same row and run mapping is
            // applied with halved sizes, copying matching U and V runs together.
            while (resizedRow < pRNV12_height_resized / 2)
            {
                if (originalRow == resizedRow / current * total + resizedRow % current)
                {
                    for (int x = 0; x < pNV12_width_resized / 2; x += current)
                    {
                        // Each chroma plane holds frameSize / 4 bytes, so this bound matches the
                        // luma one.
                        if (pNV12_width_resized / 2 * resizedRow + x + current > frameSize / 4)
                        {
                            break;
                        }

                        System.Buffer
                            .BlockCopy(pOriginalYUV420P, pNV12_width_original / 2 * originalRow + (x * total / current + startPos_U),
                            pNV12_buffer, pNV12_width_resized / 2 * resizedRow + x + resizedPos_U, current);

                        System.Buffer
                            .BlockCopy(pOriginalYUV420P, pNV12_width_original / 2 * originalRow + (x * total / current + startPos_V),
                            pNV12_buffer, pNV12_width_resized / 2 * resizedRow + x + resizedPos_V, current);
                    }

                    ++resizedRow;
                }

                ++originalRow;
            }

            return true;
        }

        private bool ScaleNv12(byte[] pOriginalNV12
            , int pNV12_width_original
            , int pNV12_height_original
            , int current
            , int total
            , int pNV12_width_resized
            , int pRNV12_height_resized
            , byte[] pNV12_buffer)
        {
            // Same decimation for NV12, copying one byte at a time with the mapping applied
            // separately to x and y. NV12 has a luma plane followed by one interleaved UV plane,
            // so each chroma sample is two bytes, U then V, at offset (row * width/2 + x) * 2.
            int frameSize = pNV12_width_resized * pRNV12_height_resized;

            for (int y = 0; y < pRNV12_height_resized; ++y)
            {
                int originalY = y / current * total + y % current;
                for (int x = 0; x < pNV12_width_resized; ++x)
                {
                    int originalX = x / current * total + x % current;
                    pNV12_buffer[pNV12_width_resized * y + x] = pOriginalNV12[pNV12_width_original * originalY + originalX];
                }
            }

            int startPos_UV = pNV12_width_original * pNV12_height_original;
            for (int y = 0; y < pRNV12_height_resized / 2; ++y)
            {
                int originalY = y / current * total + y % current;
                for (int x = 0; x < pNV12_width_resized / 2; ++x)
                {
                    int originalX = x / current * total + x % current;
                    pNV12_buffer[frameSize + (pNV12_width_resized / 2 * y + x) * 2] = pOriginalNV12[startPos_UV + (pNV12_width_original / 2 * originalY + originalX) * 2];
                    pNV12_buffer[frameSize + (pNV12_width_resized / 2 * y + x) * 2 + 1] = pOriginalNV12[startPos_UV + (pNV12_width_original / 2 * originalY + originalX) * 2 + 1];
                }
            }

            return true;
        }
    }
}
