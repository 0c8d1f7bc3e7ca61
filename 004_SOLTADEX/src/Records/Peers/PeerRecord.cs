/*
 * Serializable holder of per-peer data: endpoint, name, timestamp, retry and priority values,
 * traffic counters, flags, port and three latency values, each read and replaced through a plain
 * getter and setter pair.
 */
using System;
using System.Net;

namespace Records.Peers
{
    /// <summary>
    /// Because the class is marked Serializable, formatters that honour this attribute store its
    /// private fields, so renaming or retyping a field affects records that were already stored.
    /// </summary>
    [Serializable]
    class PeerRecord
    {
        /// <summary>
        /// Stays null until SetEndPoint is called; nothing in this class checks for null.
        /// </summary>
        private IPEndPoint endPoint;
        private string name;
        /// <summary>
        /// Holds DateTime.MinValue until SetTimestamp is called.
        /// </summary>
        private DateTime timestamp;
        private int retryCount;
        private int priority;
        /// <summary>
        /// The class never adds to these counters itself; a new total must be passed to the
        /// matching setter.
        /// </summary>
        private ulong bytesSent;
        private ulong bytesReceived;
        private ulong packetsSent;
        private ulong packetsReceived;
        /// <summary>
        /// Stored as a plain bit set; this class defines no meaning for any bit.
        /// </summary>
        private uint flags;
        /// <summary>
        /// Kept apart from endPoint, so setting one does not update the other.
        /// </summary>
        private ushort port;
        /// <summary>
        /// The three latency fields are set independently, so nothing here keeps the minimum at or
        /// below the last and maximum values.
        /// </summary>
        private ulong lastLatency;
        private ulong minLatency;
        private ulong maxLatency;

        public IPEndPoint GetEndPoint()
        {
            return endPoint;
        }

        public void SetEndPoint(IPEndPoint value)
        {
            endPoint = value;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public DateTime GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(DateTime value)
        {
            timestamp = value;
        }

        public int GetRetryCount()
        {
            return retryCount;
        }

        public void SetRetryCount(int value)
        {
            retryCount = value;
        }

        public int GetPriority()
        {
            return priority;
        }

        public void SetPriority(int value)
        {
            priority = value;
        }

        public ulong GetBytesSent()
        {
            return bytesSent;
        }

        public void SetBytesSent(ulong value)
        {
            bytesSent = value;
        }

        public ulong GetBytesReceived()
        {
            return bytesReceived;
        }

        public void SetBytesReceived(ulong value)
        {
            bytesReceived = value;
        }

        public ulong GetPacketsSent()
        {
            return packetsSent;
        }

        public void SetPacketsSent(ulong value)
        {
            packetsSent = value;
        }

        public ulong GetPacketsReceived()
        {
            return packetsReceived;
        }

        public void SetPacketsReceived(ulong value)
        {
            packetsReceived = value;
        }

        public uint GetFlags()
        {
            return flags;
        }

        public void SetFlags(uint value)
        {
            flags = value;
        }

        public ushort GetPort()
        {
            return port;
        }

        public void SetPort(ushort value)
        {
            port = value;
        }

        public ulong GetLastLatency()
        {
            return lastLatency;
        }

        public void SetLastLatency(ulong value)
        {
            lastLatency = value;
        }

        public ulong GetMinLatency()
        {
            return minLatency;
        }

        public void SetMinLatency(ulong value)
        {
            minLatency = value;
        }

        public ulong GetMaxLatency()
        {
            return maxLatency;
        }

        public void SetMaxLatency(ulong value)
        {
            maxLatency = value;
        }
    }
}
