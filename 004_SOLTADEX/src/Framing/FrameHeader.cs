/*
 * Reads and writes a 4-byte frame header: a kind byte, a flags byte, then a 16-bit payload length
 * in the machine's byte order. Parse returns null unless the buffer holds both the header and the
 * declared payload. WriteTo lays the same fields out in the same order, so a header it writes
 * parses back to the same values.
 */
using System;
using System.Text;

namespace Framing
{
    internal partial class FrameHeader
    {
        private byte kind;
        private byte flags;
        private ushort length;

        public byte GetKind()
        {
            return this.kind;
        }

        public void SetKind(byte value)
        {
            this.kind = value;
        }

        public byte GetFlags()
        {
            return this.flags;
        }

        public void SetFlags(byte value)
        {
            this.flags = value;
        }

        public ushort GetLength()
        {
            return this.length;
        }

        public void SetLength(ushort value)
        {
            this.length = value;
        }

        public static FrameHeader Parse(byte[] bytes)
        {
            // Fewer than 4 bytes cannot hold the header, so the result is null rather than an
            // exception.
            if (bytes.Length < 4)
            {
                return null;
            }
            
            byte headerKind = bytes[0];
            byte headerFlags = bytes[1];
            ushort headerLength = BitConverter.ToUInt16(bytes, 2);
            // headerLength is promoted to int before adding 4, so the sum cannot wrap. For
            // example, a 10-byte buffer accepts a length of 6 (6 + 4 = 10) and rejects 7.
            if (headerLength + 4 > bytes.Length)
            {
                return null;
            }
            FrameHeader header = new FrameHeader(headerKind, headerFlags, headerLength);
            return header;
        }

        public void WriteTo(byte[] bytes)
        {
            bytes[0] = this.kind;
            bytes[1] = this.flags;
            // GetBytes on a ushort yields two bytes in the same order that ToUInt16 reads them,
            // which keeps WriteTo and Parse consistent. The target buffer must have at least 4
            // elements or an IndexOutOfRangeException is thrown.
            byte[] lengthBytes = BitConverter.GetBytes(this.length);
            bytes[2] = lengthBytes[0];
            bytes[3] = lengthBytes[1];
        }
    }
}
