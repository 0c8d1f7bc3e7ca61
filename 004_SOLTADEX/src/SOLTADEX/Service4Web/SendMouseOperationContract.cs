/*
 * Holds an owner ID, integer X and Y, and LeftButton and Down flags.
 */
namespace SOLTADEX.Service4Web
{
    public class SendMouseOperationContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public bool LeftButton { get; set; }

        public bool Down { get; set; }
    }
}
