/*
 * Identifies one view by its ID within a destination.
 */
namespace SOLTADEX.Service4Web
{
    public class WhiteBoardViewContract : IBaseContract
    {
        public string? DestID { get; set; } 

        public string? ViewID { get; set; } 
    }
}
