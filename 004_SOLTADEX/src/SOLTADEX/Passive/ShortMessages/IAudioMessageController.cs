using ESBasic;
using System;

namespace SOLTADEX.Passive.ShortMessages
{
    /// <summary>
    /// Records, sends and receives short voice messages.
    /// </summary>
    public interface IAudioMessageController : IDisposable
    {
        event CbGeneric<AudioMessage> AudioMessageReceived;//GUI必须在UI线程捕获本事件

        bool Initialized { get; }

        /// <summary>
        /// 获取当前是否正在录音。
        /// </summary>
        bool IsCapturing { get; }

        /// <summary>
        /// 获取与此Manager绑定的消息回放器。
        /// </summary>
        IAudioMessagePlayer AudioMessagePlayer { get; }

        /// <summary>
        /// Connector不需要调用此方法。
        /// </summary>
        void Initialize();

        /// <summary>
        /// 开始录制语音消息。录制最长时间为IAudioMessageController.Option.MaxDuration(秒)。
        /// </summary>
        void StartCapture();

        /// <summary>
        /// 完成语音消息的录制。若开启了Preview，则自动在本地回放该消息。否则上层应用自动开启回放。
        /// </summary>
        /// <returns></returns>
        AudioMessage StopCapture();

        /// <summary>
        /// Sends a recorded message to a single user.
        /// </summary>
        void Send(AudioMessage audioMessage, string destUserID);
    }
}
