/*
 * Carries a request to add one view, paired with the destination ID it targets.
 */
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 请求增加一个通用的View图形。由通用视图播放器负责图形的解析
    /// </summary>
    public class AddWhiteBoardViewContract : IBaseContract
    {
        public string? DestID { get; set; } 
        public IView? View { get; set; } 
    }
}
