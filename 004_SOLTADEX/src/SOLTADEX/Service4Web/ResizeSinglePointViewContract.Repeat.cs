/*
 * Asks to move one indexed point of a single view to a new end position.
 */
namespace SOLTADEX.Service4Web
{
    public class ResizeSinglePointViewContract : IBaseContract
    {
        public string? DestID { get; set; } 

        public string? ViewID { get; set; } 

        public int SinglePointIndex { get; set; } 

        public int EndX { get; set; } 

        public int EndY { get; set; } 
    }
}
