namespace GALREDEX.Core
{
    /// <summary>
    /// 存储云视讯群组扩展参数。
    /// </summary>
    public class GroupExtension
    {
        /// <summary>
        /// 管理员用户ID。
        /// </summary>
        public string ModeratorID { get; set; }

        /// <summary>
        /// 正被共享桌面的用户ID。
        /// </summary>
        public string DesktopSharedUserID { get; set; }

        /// <summary>
        /// 管理员是否正在使用白板。
        /// </summary>
        public bool IsModeratorWhiteBoardNow { get; set; }
    }
}
