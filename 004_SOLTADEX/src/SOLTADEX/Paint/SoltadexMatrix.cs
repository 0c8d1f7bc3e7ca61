/*
 * Holds a scale factor and integer X and Y offsets as three separate settable values. Nothing here
 * combines or checks them, so a Scale of 0 is kept as given.
 */
using ESBasic;
using ESBasic.Helpers;
using System.Drawing.Drawing2D;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// Omcs坐标系统：放缩比率及X、Y方向上的偏移量。
    /// </summary>
    public class SoltadexMatrix
    {
        /// <summary>
        /// 获取或设置放缩比率。
        /// </summary>
        public float Scale
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置在X方向上的偏移量。
        /// </summary>
        public int OffsetX
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置在Y方向上的偏移量。
        /// </summary>
        public int OffsetY
        {
            get;
            set;
        }

    }
}
