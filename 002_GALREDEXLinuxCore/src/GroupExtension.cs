namespace GALREDEX.LinuxCore
{
    /// <summary>
    /// 会议室扩展属性（目前主要用于白板功能）
    /// </summary>
    public class GroupExtension
    {
        /// <summary>
        /// 白板所有者（会议室主持人）
        /// </summary>
        public string ModeratorID { get; set; }

        /// <summary>
        /// 当前共享桌面的用户 ID
        /// </summary>
        public string DesktopSharedUserID { get; set; }

        /// <summary>
        /// 当前是否是白板显示
        /// </summary>
        public bool IsModeratorWhiteBoardNow { get; set; }
    }
}
