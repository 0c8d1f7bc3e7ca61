/*
 * Carries a single mouse-wheel event as a signed integer delta; the parameterless constructor sets
 * it to 0 and the other stores the value as given.
 */
namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  丢到队列的鼠标滚轮事件的实体
    /// </summary>
    public class MouseWheelContract
    {
        /// <summary>
        /// The value is kept unscaled and unclamped, so a delta of -240 stays -240. A delta of 0,
        /// the default, describes no scroll at all.
        /// </summary>
        int delta;
        /// <summary>
        ///  鼠标滚轮滚动的增量值
        /// </summary>
        public int Delta
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return delta;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                delta = value;
            }
        }

        /// <summary>
        ///  构造函数
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MouseWheelContract()
        {
            delta = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MouseWheelContract(int delta)
        {
            this.delta = delta;
        }
    }
}
