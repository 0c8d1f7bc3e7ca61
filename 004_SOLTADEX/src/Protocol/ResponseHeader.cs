using System;
using System.Runtime.CompilerServices;

namespace Protocol
{
    /// <summary>
    /// Six 32-bit integers in declaration order (24 bytes), then Size bytes of Data. Data therefore
    /// starts at byte 24.
    /// </summary>
    internal class ResponseHeader
    {
        public int Id;

        public int Code;

        public int Group;

        public int Weight;

        public int Rank;

        public int Size;

        public byte[] Data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResponseHeader Parse(byte[] buffer, int startIndex)
        {
            int offset = startIndex;
            ResponseHeader header = new ResponseHeader();
            header.Id = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            header.Code = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            header.Group = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            header.Weight = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            header.Rank = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            header.Size = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            // Subtracting avoids overflow in offset plus Size. From startIndex 0, a 30-byte buffer
            // leaves offset 24 and admits up to 6 data bytes. Negative sizes are rejected.
            if (header.Size < 0 || header.Size > buffer.Length - offset)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "Data size exceeds the available data.");
            }
            header.Data = new byte[header.Size];
            Buffer.BlockCopy(buffer, offset, header.Data, 0, header.Size);
            return header;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ToBytes()
        {
            byte[] result = new byte[40];
            int offset = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(Id), 0, result, offset, 4);
            offset += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Code), 0, result, offset, 4);
            offset += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Group), 0, result, offset, 4);
            offset += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Weight), 0, result, offset, 4);
            offset += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Rank), 0, result, offset, 4);
            offset += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Size), 0, result, offset, 4);
            offset += 4;
            // Size comes from the field and Data from its own length, and Parse relies on the two
            // being equal. A null Data throws.
            Buffer.BlockCopy(Data, 0, result, offset, Data.Length);
            return result;
        }
    }
}
