/*
 * Holds an owner ID with integer NewWidth and NewHeight values.
 */
namespace SOLTADEX.Service4Web
{
    public class WindowSizeChangedContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public int NewWidth { get; set; }

        public int NewHeight { get; set; }
    }
}
