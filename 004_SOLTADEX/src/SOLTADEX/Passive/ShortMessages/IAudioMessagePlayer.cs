using ESBasic;

namespace SOLTADEX.Passive.ShortMessages
{
    /// <summary>
    /// 只有一个该实例与一个IAudioMessageController绑定。它在使用前不需要显式的Initialize操作。关闭IAudioMessageController时，要显式调用Dispose释放资源。
    /// </summary>
    public interface IAudioMessagePlayer
    {
        /// <summary>
        /// True while a message is playing.
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Queued, so playback waits until the current message has finished.
        /// </summary>
        void Play(AudioMessage msg);

        void Stop();

        /// <summary>
        /// 在上一条播放播放完成后才会开始播放传入的消息。
        /// </summary>
        event CbGeneric<AudioMessage> PlayStarted;

        event CbGeneric<AudioMessage> PlayFinished;

        /// <summary>
        /// Raised when Stop ends playback early.
        /// </summary>
        event CbGeneric<AudioMessage> PlayInterrupted;
    }
}
