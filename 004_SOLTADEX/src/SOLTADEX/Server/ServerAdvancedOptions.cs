/*
 * Holds process-wide tuning values for the server in one instance reached through Singleton. The
 * three frame-discard thresholds turn negative values into 0 when set. The socket buffer sizes and
 * the heartbeat timeout are stored as given, and DiscardFrameRecoverEnabled is a plain public
 * field. No member takes a lock, so values written from one thread are read by others without
 * synchronization.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Server {
    /// <summary>
    /// 服务器高级选项，用来调优
    /// </summary>
    public class ServerAdvancedOptions {
        /// <summary>
        /// 单例
        /// </summary>
        private static ServerAdvancedOptions _instance = new ServerAdvancedOptions();
        /// <summary>
        /// The instance is created during type initialization and never replaced, so every caller
        /// reads and writes the same settings.
        /// </summary>
        public static ServerAdvancedOptions Singleton { [MethodImpl(MethodImplOptions.NoInlining)] get { return _instance; } }

        /// <summary>
        /// 处理层未完成发送的视频数据包个数阈值，如果超过这个值，则丢弃转发层上的视频数据包
        /// </summary>
        private int _unCompletedCount4DiscardVideoFrame;
        public int UnCompletedCount4DiscardVideoFrame {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _unCompletedCount4DiscardVideoFrame; }
            // Negative input is clamped after storing. For example, setting -5 leaves 0, while 0
            // and positive values are kept unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                _unCompletedCount4DiscardVideoFrame = value;
                if (_unCompletedCount4DiscardVideoFrame < 0) _unCompletedCount4DiscardVideoFrame = 0;
            }
        }

        /// <summary>
        /// 处理层未完成发送的音频数据包个数阈值，如果超过这个值，则丢弃转发层上的音频数据包
        /// </summary>
        private int _unCompletedCount4DiscardAudioFrame;
        public int UnCompletedCount4DiscardAudioFrame {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _unCompletedCount4DiscardAudioFrame; }
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                _unCompletedCount4DiscardAudioFrame = value;
                if (_unCompletedCount4DiscardAudioFrame < 0) _unCompletedCount4DiscardAudioFrame = 0;
            }
        }

        /// <summary>
        /// 处理层未完成发送的桌面数据包个数阈值，如果超过这个值，则丢弃转发层上的桌面数据包
        /// </summary>
        private int _unCompletedCount4DiscardDesktopFrame;
        public int UnCompletedCount4DiscardDesktopFrame {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _unCompletedCount4DiscardDesktopFrame; }
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                _unCompletedCount4DiscardDesktopFrame = value;
                if (_unCompletedCount4DiscardDesktopFrame < 0) _unCompletedCount4DiscardDesktopFrame = 0;
            }
        }


        /// <summary>
        /// A public field with no property, so it is written directly, with no validation.
        /// </summary>
        public bool DiscardFrameRecoverEnabled = false;

        private int _socketSendBuffSize;
        /// <summary>
        /// Unlike the thresholds, no clamp is applied; the value is 0 until set.
        /// </summary>
        public int SocketSendBuffSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return _socketSendBuffSize; }[MethodImpl(MethodImplOptions.NoInlining)] set => _socketSendBuffSize = value; }


        private int _socketReceiveBuffSize;
        /// <summary>
        /// Stored as given, like the send buffer size, and 0 until set.
        /// </summary>
        public int SocketReceiveBuffSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return _socketReceiveBuffSize; }[MethodImpl(MethodImplOptions.NoInlining)] set => _socketReceiveBuffSize = value; }

        /// <summary>
        /// 多少秒没收到心跳报认为是客户端掉线了！
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _HeartbeatTimeoutInSecs = 600;
        /// <summary>
        /// 多少秒没收到心跳报认为是客户端掉线了！
        /// </summary>
        public int HeartbeatTimeoutInSecs { [MethodImpl(MethodImplOptions.NoInlining)] get => _HeartbeatTimeoutInSecs; [MethodImpl(MethodImplOptions.NoInlining)] set => _HeartbeatTimeoutInSecs = value; }

    }
}
