/*
 * Carries an owner ID and a file name or URL as settable IBaseContract properties.
 */
namespace SOLTADEX.Service4Web
{
    public class BaseCoursewareContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public string FileNameOrUrl { get; set; }
    }
}
