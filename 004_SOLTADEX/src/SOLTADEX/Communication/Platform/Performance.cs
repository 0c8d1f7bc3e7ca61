/*
 * Holds one serializable snapshot of CPU usage, memory usage and when they were last updated. Each
 * property reads and writes only its own backing field, with no range checks or conversion.
 */
using System;

namespace SOLTADEX.Communication.Platform
{
    [Serializable]
    public class Performance
    {
        private float _cpuUsage;

        public float CpuUsage
        {
            get { return _cpuUsage; }
            set { _cpuUsage = value; }
        }

        private float _memoryUsage;

        public float MemoryUsage
        {
            get { return _memoryUsage; }
            set { _memoryUsage = value; }
        }

        private DateTime _lastUpdateTime;

        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set { _lastUpdateTime = value; }
        }
    }
}
