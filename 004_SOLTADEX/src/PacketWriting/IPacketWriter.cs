namespace PacketWriting
{

    using System;

    /// <summary>
    /// Writes packets as byte arrays; dispose it when done writing.
    /// </summary>
    internal interface IPacketWriter : IDisposable
    {

        void WritePacket(byte[] data);

    }
}
