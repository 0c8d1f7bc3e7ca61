using ESBasic;
using SOLTADEX.Communication.Plus.FileTransceiver;

namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    /// <summary>
    /// Members are numbered implicitly from RejectAccepting = 0 to Timeout4FirstPackage = 11. Add
    /// new ones at the end so the existing numbers stay the same.
    /// </summary>
    public enum FileTransDisrupttedType
    {
        /// <summary>
        /// 用户拒绝接收。
        /// </summary>
        RejectAccepting,

        /// <summary>
        /// 自己主动中断。
        /// </summary>
        ActiveCancel,

        /// <summary>
        /// 对方主动中断。
        /// </summary>
        DestCancel,

        /// <summary>
        /// 对方下线。
        /// </summary>
        DestOffline,

        /// <summary>
        /// Reliable p2p 通道断开。
        /// </summary>
        ReliableP2PChannelClosed,

        /// <summary>
        /// 自己下线。
        /// </summary>
        SelfOffline,

        /// <summary>
        /// 发生内部错误。
        /// </summary>
        InnerError,

        /// <summary>
        /// 对方内部错误。
        /// </summary>
        DestInnerError,

        /// <summary>
        /// 对方网速太慢。
        /// </summary>
        NetworkSpeedSlow,

        ReadFileBlocked,

        SendThreadNotStarted,

        /// <summary>
        /// 4秒钟没有收到第一个包（第一个包用于校验文件是否存在）
        /// </summary>
        Timeout4FirstPackage,
    }
}
