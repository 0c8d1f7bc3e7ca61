/*
 * Carries one mouse-button transition: the direction, whether it is the left button, and where it
 * happened. Down is a single bool, so one instance describes either a press or a release. A full
 * click therefore takes two instances, one with Down true and one with Down false. LeftBuffon is
 * also one bool, so only two button cases can be expressed.
 */
using System.Drawing;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  丢到队列移动鼠标点击的实体
    /// </summary>
    public class MousePressCommandContract
    {
        bool down;
        /// <summary>
        ///  true:按下 false :弹起
        /// </summary>
        public bool Down
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return down;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                down = value;
            }
        }

        /// <summary>
        /// LeftBuffon false carries no further detail about which other button was meant.
        /// </summary>
        bool leftBuffon;
        /// <summary>
        ///  是否左键
        /// </summary>
        public bool LeftBuffon
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return leftBuffon;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                leftBuffon = value;
            }
        }

        Point location;
        /// <summary>
        ///  鼠标点击位置坐标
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
        /// An instance built this way and never filled describes a release (Down false), with
        /// LeftBuffon false, at the origin (0,0).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MousePressCommandContract()
        {
        }

        /// <summary>
        /// Arguments are stored without checks. Example: (true, true, new Point(100, 50)) describes
        /// a press with LeftBuffon set at x = 100, y = 50.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MousePressCommandContract(bool down, bool leftBuffon, Point location)
        {
            this.down = down;
            this.leftBuffon = leftBuffon;
            this.location = location;
        }
    }
}
