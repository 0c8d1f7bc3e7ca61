/*
 * Holds an owner ID, a file name and a Cause string as settable properties.
 */
namespace SOLTADEX.Service4Web
{
    public class DownloadingStateContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public string FileName { get; set; }
        public string Cause { get; set; }
    }
}
