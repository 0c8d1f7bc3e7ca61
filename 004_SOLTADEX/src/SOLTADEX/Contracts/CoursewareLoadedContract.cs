/*
 * Names a group and the courseware file for it; both start null.
 */
namespace SOLTADEX.Contracts
{
    public class CoursewareLoadedContract
    {
        public CoursewareLoadedContract()
        {
        }

        public string GroupID { get; set; }

        public string CoursewareFileName { get; set; }
    }
}
