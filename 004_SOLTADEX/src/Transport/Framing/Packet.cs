using System;

namespace Transport.Framing
{
    /// <summary>
    /// One WebSocket frame (RFC 6455 section 5.2). Parse reads a frame a client sent (masked);
    /// ToBytes writes a frame the server sends (unmasked).
    /// </summary>
    internal class Packet
    {
        private PacketHeader header;
        private byte[] payload;

        /// <summary>
        /// A final binary frame.
        /// </summary>
        public Packet(byte[] payload, bool isFinal)
            : this(payload, 2, isFinal)
        {
        }

        public Packet(byte[] payload, sbyte opcode, bool isFinal)
        {
            this.header = new PacketHeader(opcode, isFinal);
            this.payload = payload;
        }

        public PacketHeader Header
        {
            get { return this.header; }
        }

        /// <summary>
        /// The unmasked payload; null for a frame that is refused.
        /// </summary>
        public byte[] GetPayload()
        {
            return this.payload;
        }

        /// <summary>
        /// Null while the first count bytes do not hold a whole frame. A frame a client sent unmasked,
        /// with reserved bits set or longer than an array can hold is returned without a payload.
        /// </summary>
        public static Packet Parse(byte[] buffer, int count, out int consumed)
        {
            consumed = 0;
            if (count < 2)
            {
                return null;
            }
            bool isFinal = (buffer[0] & 0x80) != 0;
            bool reserved = (buffer[0] & 0x70) != 0;
            sbyte opcode = (sbyte)(buffer[0] & 0x0F);
            bool masked = (buffer[1] & 0x80) != 0;
            long length = buffer[1] & 0x7F;
            int offset = 2;
            if (length == 126)
            {
                if (count < 4)
                {
                    return null;
                }
                length = (buffer[2] << 8) | buffer[3];
                offset = 4;
            }
            else if (length == 127)
            {
                if (count < 10)
                {
                    return null;
                }
                length = 0;
                for (int i = 2; i < 10; i++)
                {
                    length = (length << 8) | buffer[i];
                }
                offset = 10;
            }
            if (!masked || reserved || length < 0 || length > int.MaxValue - 14)
            {
                consumed = offset;
                return new Packet(null, opcode, isFinal);
            }
            if (count < offset + 4 + length)
            {
                return null;
            }
            byte[] mask = new byte[4];
            Buffer.BlockCopy(buffer, offset, mask, 0, 4);
            offset += 4;
            byte[] data = new byte[length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(buffer[offset + i] ^ mask[i % 4]);
            }
            consumed = offset + data.Length;
            return new Packet(data, opcode, isFinal);
        }

        public byte[] ToBytes()
        {
            int length = this.payload.Length;
            int offset = length < 126 ? 2 : (length <= 0xFFFF ? 4 : 10);
            byte[] frame = new byte[offset + length];
            frame[0] = (byte)((this.header.IsFinal() ? 0x80 : 0) | (this.header.GetOpcode() & 0x0F));
            if (length < 126)
            {
                frame[1] = (byte)length;
            }
            else if (length <= 0xFFFF)
            {
                frame[1] = 126;
                frame[2] = (byte)(length >> 8);
                frame[3] = (byte)length;
            }
            else
            {
                frame[1] = 127;
                for (int i = 0; i < 8; i++)
                {
                    frame[9 - i] = (byte)((long)length >> (8 * i));
                }
            }
            Buffer.BlockCopy(this.payload, 0, frame, offset, length);
            return frame;
        }
    }

    internal class PacketHeader
    {
        private sbyte opcode;
        private bool isFinal;

        public PacketHeader(sbyte opcode, bool isFinal)
        {
            this.opcode = opcode;
            this.isFinal = isFinal;
        }

        /// <summary>
        /// 0 continuation, 1 text, 2 binary, 8 close, 9 ping, 10 pong.
        /// </summary>
        public int GetOpcode()
        {
            return this.opcode;
        }

        public bool IsFinal()
        {
            return this.isFinal;
        }
    }
}
