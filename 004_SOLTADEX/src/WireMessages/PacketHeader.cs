/*
 * Holds mutable per-packet metadata, reached only through paired Get and Set methods that store
 * values as given, without checks. Unlike the payload types, it writes no bytes itself. The
 * Serializable attribute lets .NET runtime serialization process its private fields.
 */
namespace WireMessages
{
    using System;
    using System.Net.Sockets;
    using System.Net;

    [Serializable]
    internal class PacketHeader
    {
        private byte priority;

        /// <summary>
        /// The endpoint is stored by reference, so a caller that changes the IPEndPoint after
        /// SetRemoteEndPoint also changes the header's value.
        /// </summary>
        private IPEndPoint remoteEndPoint;

        private string label;

        private DateTime timestamp;

        private ulong sequenceNumber;

        private ulong checksum;

        private int retryCount;

        private uint flags;

        public byte GetPriority() => priority;
        public void SetPriority(byte value) => priority = value;

        public IPEndPoint GetRemoteEndPoint() => remoteEndPoint;
        public void SetRemoteEndPoint(IPEndPoint value) => remoteEndPoint = value;

        public string GetLabel() => label;
        public void SetLabel(string value) => label = value;

        public DateTime GetTimestamp() => timestamp;
        public void SetTimestamp(DateTime value) => timestamp = value;

        public ulong GetSequenceNumber() => sequenceNumber;
        public void SetSequenceNumber(ulong value) => sequenceNumber = value;

        public ulong GetChecksum() => checksum;
        public void SetChecksum(ulong value) => checksum = value;

        public int GetRetryCount() => retryCount;
        public void SetRetryCount(int value) => retryCount = value;

        public uint GetFlags() => flags;
        public void SetFlags(uint value) => flags = value;
    }
}
