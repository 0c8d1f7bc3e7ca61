/*
 * Holds an owner ID, an integer KeyValue and a Down flag.
 */
namespace SOLTADEX.Service4Web
{
    public class SendKeyOperationContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public int KeyValue { get; set; }

        public bool Down { get; set; }
    }
}
