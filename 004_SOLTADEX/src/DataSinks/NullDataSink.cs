using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace DataSinks
{
    /// <summary>
    /// Packet writer that discards every packet and holds nothing to release.
    /// </summary>
    internal class NullDataSink : PacketWriting.IPacketWriter, IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WritePacket(byte[] data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
