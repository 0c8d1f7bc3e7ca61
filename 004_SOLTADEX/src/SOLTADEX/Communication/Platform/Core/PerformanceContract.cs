/*
 * Holds a snapshot of a server's load: CPU usage, memory usage and online count, all as plain
 * settable values.
 */
namespace SOLTADEX.Communication.Platform.Core
{
	/// <summary>
	/// 服务器的即时性能数据
	/// </summary>
    public class PerformanceContract
	{
		public PerformanceContract()
		{
		}

		public PerformanceContract(float cpuUsage, float memoryUsage, int onlineCount)
		{
			this.CpuUsage = cpuUsage;
			this.MemoryUsage = memoryUsage;
			this.OnlineCount = onlineCount;
		}

        /// <summary>
        /// CPU的使用率(保留 1 位小数，范围[0,100])
        /// </summary>
        private float cpuUsage;

        /// <summary>
        /// CPU的使用率(保留 1 位小数，范围[0,100])
        /// </summary>
        public float CpuUsage
        {
            get { return cpuUsage; }
            // The setter neither rounds to one decimal nor clamps to [0,100], so the caller must
            // supply a value already in that form.
            set { cpuUsage = value; }
        }

        /// <summary>
        /// 内存的使用率(保留 1 位小数，范围[0,1000]，即允许 10 倍的超负荷使用)
        /// </summary>
        private float memoryUsage;

        /// <summary>
        /// 内存的使用率(保留 1 位小数，范围[0,100])
        /// </summary>
        public float MemoryUsage
        {
            get { return memoryUsage; }
            // Stored unchanged. The field's note allows values up to 1000, so a reading of 250.0
            // would mean 2.5 times normal use.
            set { memoryUsage = value; }
        }
        
        /// <summary>
        /// 当前在线人数
        /// </summary>
        private int onlineCount;

        /// <summary>
        /// 获取或设置当前在线人数
        /// </summary>
        public int OnlineCount
        {
            get { return onlineCount; }
            set { onlineCount = value; }
        }
    }
}
