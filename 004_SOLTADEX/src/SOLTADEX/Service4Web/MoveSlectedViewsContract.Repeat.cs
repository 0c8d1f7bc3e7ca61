/*
 * Asks to shift the selected views by an X and a Y offset.
 */
namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 请求移动选择的Views
    /// </summary>
    public class MoveSlectedViewsContract : IBaseContract
    {
        public string? DestID { get; set; } 

        public int DeltX { get; set; } 

        public int DeltY { get; set; } 
    }
}
