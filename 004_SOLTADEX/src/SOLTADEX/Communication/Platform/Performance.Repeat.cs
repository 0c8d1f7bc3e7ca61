/*
 * Holds a snapshot of CPU and memory usage values together with the time they were last updated.
 */
using System;

namespace SOLTADEX.Communication.Platform
{
    /// <summary>
    /// 性能信息。CPU及内存。
    /// </summary>
    [Serializable]
    public class Performance
    {
        public float CpuUsage { get; set; }
        public float MemoryUsage { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
