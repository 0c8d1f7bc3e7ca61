/*
 * Holds an owner ID, a file name and an IsDownload flag, all freely settable.
 */
namespace SOLTADEX.Service4Web
{
    public class CoursewareTransferCompletedContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public string FileName { get; set; }
        public bool IsDownload { get; set; }
    }
}
