/*
 * Reports, for one group's courseware file, the total user count and the count of users that have
 * completed loading it.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 课件加载完成消息通知契约。
    /// </summary>
    public class CoursewareLoadedNotifyContract
    {
        public string GroupID { get; set; }
        public string CoursewareFileName { get; set; }
        public int TotalUserCount { get; set; }
        public int CompletedUserCount { get; set; }
    }
}
