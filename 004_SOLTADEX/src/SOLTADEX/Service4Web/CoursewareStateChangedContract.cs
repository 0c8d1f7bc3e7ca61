/*
 * Pairs an owner ID and courseware file name with a WhiteBoard CoursewareProcessState value.
 */
namespace SOLTADEX.Service4Web
{
    public class CoursewareStateChangedContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public string CoursewareFileName { get; set; }
        public SOLTADEX.Passive.WhiteBoard.CoursewareProcessState State { get; set; }
    }
}
