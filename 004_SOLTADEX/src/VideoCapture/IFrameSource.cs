using System;
using System.Drawing;
using SOLTADEX.Passive.Core;

namespace VideoCapture
{
    /// <summary>
    /// 获取视频数据的接口
    /// </summary>
    interface IFrameSource : IDisposable
    {
        /// <summary>
        /// Frame handlers get only the source and the frame bytes, without the bool and timestamp
        /// that VideoCaptured adds.
        /// </summary>
        void AddFrameHandler(ESBasic.CbGeneric<IFrameSource, byte[]> handler);

        void RemoveFrameHandler(ESBasic.CbGeneric<IFrameSource, byte[]> handler);

        /// <summary>
        /// 获取音视数据
        /// </summary>
        event ESBasic.CbGeneric<IFrameSource, byte[], bool, DateTime> VideoCaptured;

        /// <summary>
        /// 视频错误的通知接口
        /// </summary>
        event ESBasic.CbGeneric<IFrameSource, Exception> VideoError;

        /// <summary>
        /// 丢掉的视频帧。
        /// </summary>
        event ESBasic.CbGeneric<int, int> FrameDiscarded;

        /// <summary>
        /// 视频大小有变化的通知接口
        /// </summary>
        event ESBasic.CbGeneric<IFrameSource, Size> VideoSizeChanged;

        /// <summary>
        /// 获取视频捕获处理对象
        /// </summary>
        IVideoCapturer GetCapturer();

        /// <summary>
        /// 设置视频捕获处理对象
        /// </summary>
        void SetCapturer(IVideoCapturer capturer);

        /// <summary>
        /// 获取视频的实际宽度和高度
        /// </summary>
        Size VideoSizeRevised { get; }

        /// <summary>
        /// Enabled flag and frame rate are plain get and set pairs.
        /// </summary>
        bool IsEnabled();

        void SetEnabled(bool enabled);

        int GetFrameRate();

        void SetFrameRate(int frameRate);

        /// <summary>
        ///  获取一个值, 指示音视是否正在捕获中.
        /// </summary>
        bool IsCapturing { get; }

        /// <summary>
        ///  开始捕获, 调用后 VideoCaptured 事件会开始被触发.
        /// </summary>
        void Start();

        /// <summary>
        ///  停止捕获, 调用后 VideoCaptured 事件会停止被触发.
        /// </summary>
        void Stop();

        /// <summary>
        ///  暂停获取视频数据
        /// </summary>
        void Pause();

        /// <summary>
        ///  继续获取视频数据
        /// </summary>
        void Resume();
    }
}
