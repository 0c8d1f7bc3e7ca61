/*
 * Converts a block of six 32-bit integer header fields plus a variable-length byte payload to and
 * from a byte array. Deserialize reads the header in field order from a given offset, checks the
 * declared payload length against the bytes left, and copies that many bytes into a new array.
 * Serialize writes the same order into a buffer of 24 header bytes plus the payload. Integers use
 * BitConverter in host byte order.
 */
using System;
using System.Runtime.CompilerServices;

namespace Messages
{
    internal class DataBlock
    {
        public int Code;
        public int Offset;
        public int Size;
        public int Tag;
        public int Checksum;
        /// <summary>
        /// This is the declared payload size. Serialize writes this value into the header but
        /// copies Payload.Length bytes, so the two must match for Deserialize to read the output
        /// back.
        /// </summary>
        public int PayloadLength;
        public byte[] Payload;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataBlock Deserialize(byte[] data, int offset)
        {
            int position = offset;
            DataBlock block = new DataBlock();
            block.Code = BitConverter.ToInt32(data, position);
            position += 4;
            block.Offset = BitConverter.ToInt32(data, position);
            position += 4;
            block.Size = BitConverter.ToInt32(data, position);
            position += 4;
            block.Tag = BitConverter.ToInt32(data, position);
            position += 4;
            block.Checksum = BitConverter.ToInt32(data, position);
            position += 4;
            block.PayloadLength = BitConverter.ToInt32(data, position);
            position += 4;
            // The header reads above throw from BitConverter if fewer than four bytes remain.
            // Comparing against data.Length - position avoids the int overflow that adding could
            // cause. For example, a 30-byte array at offset 0 leaves 6 bytes after the 24-byte
            // header, so 6 passes and 7 or -1 throws.
            if (block.PayloadLength < 0 || block.PayloadLength > data.Length - position)
            {
                throw new ArgumentException("Payload length exceeds the available data.", nameof(data));
            }
            block.Payload = new byte[block.PayloadLength];
            Buffer.BlockCopy(data, position, block.Payload, 0, block.PayloadLength);
            position += block.PayloadLength;
            return block;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Serialize()
        {
            byte[] buffer = new byte[24 + Payload.Length];
            int position = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(Code), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Offset), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Size), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Tag), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Checksum), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(PayloadLength), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(Payload, 0, buffer, position, Payload.Length);
            position += Payload.Length;
            return buffer;
        }
    }
}
