/*
 * Carries a group, a courseware file name, and total and completed user counts.
 */
namespace SOLTADEX.Contracts
{
    public class CoursewareLoadedNotifyContract
    {
        public string GroupID { get; set; }

        public string CoursewareFileName { get; set; }

        public int TotalUserCount { get; set; }

        public int CompletedUserCount { get; set; }

    }
}
