/*
 * Holds an owner ID, file name and Cause string, the same shape as DownloadingStateContract.
 */
namespace SOLTADEX.Service4Web
{
    public class TransferDisrupttedContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public string FileName { get; set; }
        public string Cause { get; set; }
    }
}
