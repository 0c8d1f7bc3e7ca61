/*
 * Converts a packet of eight 32-bit integer header fields plus a variable-length payload to and
 * from a byte array. Deserialize walks the header from a given offset and rejects a declared
 * payload length that is negative or longer than the remaining bytes. It then copies the payload
 * into its own array. Serialize lays out the same 32-byte header and appends Payload. Integers go
 * through BitConverter in host byte order.
 */
using System;
using System.Runtime.CompilerServices;

namespace Records
{
    internal class MessagePacket
    {
        public int Version;
        public int Flags;
        public int SourceId;
        public int DestinationId;
        public int Checksum;
        public int Timestamp;
        public int Priority;
        /// <summary>
        /// This is read as the eighth header field, at offset + 28. Serialize writes it unchanged
        /// and copies Payload.Length bytes, so the two must be equal for the output to read back.
        /// </summary>
        public int PayloadLength;
        public byte[] Payload;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MessagePacket Deserialize(byte[] data, int offset)
        {
            int position = offset;
            MessagePacket packet = new MessagePacket();
            packet.Version = BitConverter.ToInt32(data, position);
            position += 4;
            packet.Flags = BitConverter.ToInt32(data, position);
            position += 4;
            packet.SourceId = BitConverter.ToInt32(data, position);
            position += 4;
            packet.DestinationId = BitConverter.ToInt32(data, position);
            position += 4;
            packet.Checksum = BitConverter.ToInt32(data, position);
            position += 4;
            packet.Timestamp = BitConverter.ToInt32(data, position);
            position += 4;
            packet.Priority = BitConverter.ToInt32(data, position);
            position += 4;
            packet.PayloadLength = BitConverter.ToInt32(data, position);
            position += 4;
            // The subtraction form cannot overflow the way position + PayloadLength could. For
            // example, with a 40-byte array and offset 4, position is 36 here, so only 0 to 4
            // payload bytes pass.
            if (packet.PayloadLength < 0 || packet.PayloadLength > data.Length - position)
            {
                throw new ArgumentException("Payload length exceeds the available data.", nameof(data));
            }
            packet.Payload = new byte[packet.PayloadLength];
            Buffer.BlockCopy(data, position, packet.Payload, 0, packet.PayloadLength);
            position += packet.PayloadLength;
            return packet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Serialize()
        {
            // Payload must be non-null because its length sizes the buffer. For example, a 10-byte
            // payload gives a 42-byte buffer.
            byte[] buffer = new byte[32 + Payload.Length];
            int position = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(Version), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Flags), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(SourceId), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(DestinationId), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Checksum), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Timestamp), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Priority), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(PayloadLength), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(Payload, 0, buffer, position, Payload.Length);
            position += Payload.Length;
            return buffer;
        }
    }
}
