/*
 * Carries one captured desktop frame together with the cursor position at capture time. It is a
 * plain mutable holder with no validation. The parameterless constructor leaves it empty, with the
 * cursor at (0,0) and no frame bytes, so the properties can fill it later; the two-argument
 * constructor sets both at once.
 */
using System.Drawing;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  队列传送的桌面数据帧实体
    /// </summary>
    public class DesktopFrameContract
    {
        Point mousePosition;
        /// <summary>
        ///  桌面鼠标光标位置
        /// </summary>
        public Point MousePosition
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return mousePosition;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                mousePosition = value;
            }
        }

        /// <summary>
        /// Only the array reference is stored, and neither the constructor nor the setter copies
        /// it, so later writes to the caller's buffer show up in this frame. The parameterless
        /// constructor leaves it null, so readers must check for null before using the bytes.
        /// </summary>
        byte[] frameData;
        /// <summary>
        ///  桌面镜象数据
        /// </summary>
        public byte[] FrameData
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return frameData;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                frameData = value;
            }
        }

        /// <summary>
        ///  构造函数
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DesktopFrameContract()
        {
            mousePosition = default(Point);
            frameData = null;
        }

        public DesktopFrameContract(Point mousePosition, byte[] frameData)
        {
            this.mousePosition = mousePosition;
            this.frameData = frameData;
        }
    }
}
