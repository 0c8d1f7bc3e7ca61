/*
 * Mutable record of one peer session: endpoint, name, connection time, retry limits, byte and
 * packet counters, sequence, MTU, latency, window size and acknowledged bytes. Each field has a
 * getter and a setter that read it or store it exactly as given. Nothing is derived or checked
 * here, so any consistency between fields depends on the callers.
 */
using System;
using System.Net;

namespace Sessions
{
    /// <summary>
    /// The attribute lets attribute-based serializers such as BinaryFormatter write out every field
    /// below, provided each field's type is itself serializable.
    /// </summary>
    [Serializable()]
    class PeerSession
    {
        private IPEndPoint endpoint;
        private string name;
        private DateTime connectedAt;
        /// <summary>
        /// retryCount and maxRetries are independent. Nothing here stops retryCount from going past
        /// maxRetries or either one from being negative.
        /// </summary>
        private int retryCount;
        private int maxRetries;
        /// <summary>
        /// The counters are ulong, so the totals callers set can go far beyond int range.
        /// </summary>
        private ulong bytesSent;
        private ulong bytesReceived;
        private ulong packetsSent;
        private ulong packetsReceived;
        private uint sequence;
        /// <summary>
        /// Because the type is ushort, the MTU cannot exceed 65535.
        /// </summary>
        private ushort mtu;
        private ulong latencyTicks;
        private ulong windowSize;
        private ulong ackedBytes;

        public IPEndPoint GetEndpoint()
        {
            return this.endpoint;
        }

        public void SetEndpoint(IPEndPoint value)
        {
            // Stores the reference, so later changes to the passed IPEndPoint show through
            // GetEndpoint.
            this.endpoint = value;
        }

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public DateTime GetConnectedAt()
        {
            return this.connectedAt;
        }

        public void SetConnectedAt(DateTime value)
        {
            // DateTime is a value type, so the stored time is a copy that the caller cannot change
            // afterwards.
            this.connectedAt = value;
        }

        public int GetRetryCount()
        {
            return this.retryCount;
        }

        public void SetRetryCount(int value)
        {
            this.retryCount = value;
        }

        public int GetMaxRetries()
        {
            return this.maxRetries;
        }

        public void SetMaxRetries(int value)
        {
            this.maxRetries = value;
        }

        public ulong GetBytesSent()
        {
            return this.bytesSent;
        }

        public void SetBytesSent(ulong value)
        {
            this.bytesSent = value;
        }

        public ulong GetBytesReceived()
        {
            return this.bytesReceived;
        }

        public void SetBytesReceived(ulong value)
        {
            this.bytesReceived = value;
        }

        public ulong GetPacketsSent()
        {
            return this.packetsSent;
        }

        public void SetPacketsSent(ulong value)
        {
            this.packetsSent = value;
        }

        public ulong GetPacketsReceived()
        {
            return this.packetsReceived;
        }

        public void SetPacketsReceived(ulong value)
        {
            this.packetsReceived = value;
        }

        public uint GetSequence()
        {
            return this.sequence;
        }

        public void SetSequence(uint value)
        {
            this.sequence = value;
        }

        public ushort GetMtu()
        {
            return this.mtu;
        }

        public void SetMtu(ushort value)
        {
            this.mtu = value;
        }

        public ulong GetLatencyTicks()
        {
            return this.latencyTicks;
        }

        public void SetLatencyTicks(ulong value)
        {
            this.latencyTicks = value;
        }

        public ulong GetWindowSize()
        {
            return this.windowSize;
        }

        public void SetWindowSize(ulong value)
        {
            this.windowSize = value;
        }

        public ulong GetAckedBytes()
        {
            return this.ackedBytes;
        }

        public void SetAckedBytes(ulong value)
        {
            this.ackedBytes = value;
        }
    }
}
