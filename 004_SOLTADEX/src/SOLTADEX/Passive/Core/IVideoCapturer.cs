using ESBasic;
using System;
using System.Drawing;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Video source that reports frames, errors and size changes by events.
    /// </summary>
    public interface IVideoCapturer : IDisposable
    {
        bool IsEncodedVideoData { get; }
        Size VideoSizeRevised { get; }

        /// <summary>
        /// The bool travels with each frame; its meaning is set by each implementation.
        /// </summary>
        event CbGeneric<byte[], bool> VideoCaptured;

        event CbGeneric<byte[]> Yuv420pCaptured;//当SupportOutputYuv420p=true时才抛出该事件

        event CbGeneric<Exception> VideoError;

        event CbGeneric<Size> VideoSizeChanged;

        bool IsVideoCapturing { get; }

        //截屏时用
        bool OutputRGBA { get; set; }

        /// <summary>
        /// Only when this is true is Yuv420pCaptured ever raised.
        /// </summary>
        bool SupportOutputYuv420p { get; }

        void StartVideo();//所有的Capturer都必须实现RGB->YUV。因为编码器指定VideoSize，保正Codec能够工作

        void StopVideo();

        /// <summary>
        /// Width and height must both be multiples of 16, so 640x480 passes and 650x480 throws.
        /// </summary>
        void ChangeVideoSize(Size newSize);//必须保证宽高是16的倍数，否则抛出异常。若相等则不变。

        void ChangeFrameRate(int fps);
    }
}
