namespace GALREDEX.Core
{
    /// <summary>
    /// 定义信息类型。
    /// </summary>
    public static class InformationTypes
    {
        /// <summary>
        /// 广播聊天信号。
        /// </summary>
        public const int BroadcastChat = 0;

        /// <summary>
        /// 广播桌面共享信号。
        /// </summary>
        public const int BroadcastShareDesk = 1;

        /// <summary>
        /// 广播白板共享信号。
        /// </summary>
        public const int BroadcastWhiteBoard = 2;
        /// <summary>
        /// 控制共享者桌面信号。
        /// </summary>
        public const int ControlDesktop = 52;

        /// <summary>
        /// 桌面共享信号。
        /// </summary>
        public const int ShareDesk = 53;

        /// <summary>
        /// 白板共享信号。
        /// </summary>
        public const int WhiteBoard = 54;

        /// <summary>
        /// 管理员获取群组扩展参数信号。
        /// </summary>
        public const int GetGroupExtension = 101;

        /// <summary>
        /// 管理员切换视频窗口信号。
        /// </summary>
        public const int CameraIndexChanged = 102;
    }
}
