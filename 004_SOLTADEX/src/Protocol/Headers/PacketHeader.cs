/*
 * Holds a four-byte packet header made of a type code, a channel and a 16-bit sequence, and
 * converts it to and from a byte array: Parse reads bytes 0 to 3 and WriteTo writes the same
 * layout.
 */
using System;

namespace Protocol.Headers
{
    partial class PacketHeader
    {
        private byte typeCode;
        private byte channel;
        private ushort sequence;

        public PacketHeader(byte typeCode, byte channel, ushort sequence)
        {
            this.typeCode = typeCode;
            this.channel = channel;
            this.sequence = sequence;
        }

        public byte GetTypeCode()
        {
            return typeCode;
        }

        public void SetTypeCode(byte value)
        {
            typeCode = value;
        }

        public byte GetChannel()
        {
            return channel;
        }

        public void SetChannel(byte value)
        {
            channel = value;
        }

        public ushort GetSequence()
        {
            return sequence;
        }

        public void SetSequence(ushort value)
        {
            sequence = value;
        }

        public static PacketHeader Parse(byte[] data)
        {
            if (data.Length < 4)
            {
                return null;
            }
            byte parsedTypeCode = data[0];
            byte parsedChannel = data[1];
            // BitConverter uses the machine's byte order, so this matches WriteTo only when both
            // sides share that order.
            ushort parsedSequence = BitConverter.ToUInt16(data, 2);
            // The sequence is checked as a count of bytes that must follow the header; the sum is
            // computed as int, so 65535 cannot wrap. With 10 bytes of data, sequence 6 passes (6 +
            // 4 = 10) and sequence 7 returns null.
            if (parsedSequence + 4 > data.Length)
            {
                return null;
            }
            return new PacketHeader(parsedTypeCode, parsedChannel, parsedSequence);
        }

        /// <summary>
        /// Overwrites only the first four bytes, so the buffer must hold at least four.
        /// </summary>
        public void WriteTo(byte[] buffer)
        {
            byte[] bytes = BitConverter.GetBytes(sequence);
            buffer[0] = typeCode;
            buffer[1] = channel;
            buffer[2] = bytes[0];
            buffer[3] = bytes[1];
        }
    }
}
