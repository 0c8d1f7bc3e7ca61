/*
 * Carries a changed view with its destination ID; both may be null.
 */
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    public class PassiveViewChangedContract : IBaseContract
    {
        public string? DestID { get; set; } 
        public IView? View { get; set; } 
    }
}
