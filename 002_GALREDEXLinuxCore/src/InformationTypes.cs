namespace GALREDEX.LinuxCore
{
    /// <summary>
    /// NetClient 接收到的信息类型
    /// </summary>
    public static class InformationTypes
    {
        #region 广播聊天信息

        /// <summary>
        /// 广播聊天信息
        /// </summary>
        public const int BroadcastChat = 0;

        /// <summary>
        /// 广播共享桌面消息
        /// </summary>
        public const int BroadcastShareDesk = 1;

        /// <summary>
        /// 广播共享白板消息
        /// </summary>
        public const int BroadcastWhiteBoard = 2;

        #endregion 广播聊天信息

        #region 非聊天信息获取

        /// <summary>
        /// 获取远程屏幕截图信息
        /// </summary>
        public const int ShareDesk = 53;

        /// <summary>
        /// 共享桌面用户的相关命令信息
        /// </summary>
        public const int ControlDesktop = 52;

        /// <summary>
        /// 获取白板截图信息
        /// </summary>
        public const int WhiteBoard = 54;

        /// <summary>
        /// 获取会议室的扩展属性
        /// </summary>
        public const int GetGroupExtension = 101;

        /// <summary>
        /// 获取当前用户摄像头索引位置发生变更
        /// </summary>
        public const int CameraIndexChanged = 102;

        #endregion 非聊天信息获取
    }
}
