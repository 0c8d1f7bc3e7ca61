using System.Drawing;

namespace Handles
{
    /// <summary>
    /// 控制点辅助类
    /// </summary>
    internal class HandleHelper
    {
        /// <summary>
        /// 控制点边长的一半
        /// </summary>
        public static readonly int HandleHalfSize = 3;

        /// <summary>
        /// 获取以某点为中心的控制点区域
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Rectangle GetHandleBounds(Point point)
        {
            // The size 6 is twice HandleHalfSize, so the point is the centre: (10,10) gives a
            // square from 7 to 13 on each axis.
            return new Rectangle(point.X - HandleHalfSize, point.Y - HandleHalfSize, 6, 6);
        }
    }
}
