/*
 * Carries an owner ID with Total and Transfered counts, both unsigned 64-bit, so never negative.
 */
namespace SOLTADEX.Service4Web
{
    public class FileTransProgressContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public ulong Total { get; set; }
        public ulong Transfered { get; set; }
    }
}
