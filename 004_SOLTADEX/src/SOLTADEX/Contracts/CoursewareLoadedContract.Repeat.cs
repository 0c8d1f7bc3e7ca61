/*
 * Carries the group ID and the courseware file name that is sent once a courseware has finished
 * loading.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 课件加载完成携带的数据。
    /// </summary>
    public class CoursewareLoadedContract
    {
        public CoursewareLoadedContract()
        { 
        }

        public string GroupID { get; set; }

        public string CoursewareFileName { get; set; }
    }
}
