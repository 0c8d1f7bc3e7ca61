/*
 * Carries a single mouse-move command that holds only the new pointer location. The parameterless
 * constructor sets the location to (0,0), the other constructor stores the given Point, and the
 * setter can replace it later. Coordinates pass through unchecked here, including negative values
 * or values beyond the screen size.
 */
using System.Drawing;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  丢到队列移动鼠标指令的实体
    /// </summary>
    public class MouseMoveContract
    {
        Point location;
        /// <summary>
        ///  鼠标新位置坐标
        /// </summary>
        public Point Location
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return location;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                location = value;
            }
        }

        /// <summary>
        ///  构造函数
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MouseMoveContract()
        {
            location = default(Point);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MouseMoveContract(Point location)
        {
            this.location = location;
        }
    }
}
