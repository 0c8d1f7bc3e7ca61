/*
 * Carries a snapshot of three load figures: CPU usage, memory usage and an online count, each a
 * plain get/set property.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class PerformanceContract
    {
        private float _CpuUsage;
        private float _MemoryUsage;
        private int _OnlineCount;
        /// <summary>
        /// Stored as given, with no range check or unit conversion, so the scale is whatever the
        /// caller used.
        /// </summary>
        public float CpuUsage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _CpuUsage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _CpuUsage = value;
            }
        }
        public float MemoryUsage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _MemoryUsage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _MemoryUsage = value;
            }
        }
        /// <summary>
        /// An int with no lower bound, so a negative count is stored as given.
        /// </summary>
        public int OnlineCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _OnlineCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _OnlineCount = value;
            }
        }
    }
}
