/*
 * Holds an owner ID with integer X and Y coordinates.
 */
namespace SOLTADEX.Service4Web
{
    public class SendMouseMoveContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
