/*
 * Data contract naming a destination and a view, plus the RotateAngle to apply to that view.
 */
namespace SOLTADEX.Service4Web
{
    public class RotateViewContract : IBaseContract
    {
        public string DestID { get; set; }

        /// <summary>
        ///被旋转的视图ID。
        /// </summary>
        public string ViewID { get; set; }

        /// <summary>
        /// 旋转方式。
        /// </summary>
        public RotateAngle RotateAngle { get; set; }
    }
}
