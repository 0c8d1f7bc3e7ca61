/*
 * Holds an owner ID with the IsVisiabled flag, both freely settable.
 */
namespace SOLTADEX.Service4Web
{
    public class CoursewareTransferStateContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public bool IsVisiabled { get; set; }
    }
}
