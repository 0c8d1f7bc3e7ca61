/*
 * Converts a fixed-size response record of 32-bit integer fields to and from a byte array, with no
 * payload and no length checks. Deserialize reads ten consecutive integers (40 bytes) from the
 * given offset. Serialize writes eleven, ending with Reserved, into a 44-byte buffer. Fields are
 * laid out in declaration order in host byte order via BitConverter.
 */
using System;
using System.Runtime.CompilerServices;

namespace Protocol
{
    internal class ResponseMessage
    {
        public int Status;
        public int Offset;
        public int Length;
        public int Revision;
        public int Flags;
        public int Count;
        public int Amount;
        public int Mode;
        public int Limit;
        public int Weight;
        /// <summary>
        /// Serialize writes this as the last four bytes, positions 40 to 43. Deserialize does not
        /// read it, so a deserialized message keeps the default 0 here.
        /// </summary>
        public int Reserved;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResponseMessage Deserialize(byte[] data, int offset)
        {
            // Nothing is bounds-checked up front. Each BitConverter.ToInt32 call throws when fewer
            // than four bytes remain, so data needs at least offset + 40 bytes.
            int position = offset;
            ResponseMessage message = new ResponseMessage();
            message.Status = BitConverter.ToInt32(data, position);
            position += 4;
            message.Offset = BitConverter.ToInt32(data, position);
            position += 4;
            message.Length = BitConverter.ToInt32(data, position);
            position += 4;
            message.Revision = BitConverter.ToInt32(data, position);
            position += 4;
            message.Flags = BitConverter.ToInt32(data, position);
            position += 4;
            message.Count = BitConverter.ToInt32(data, position);
            position += 4;
            message.Amount = BitConverter.ToInt32(data, position);
            position += 4;
            message.Mode = BitConverter.ToInt32(data, position);
            position += 4;
            message.Limit = BitConverter.ToInt32(data, position);
            position += 4;
            message.Weight = BitConverter.ToInt32(data, position);
            position += 4;
            return message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Serialize()
        {
            // The size is eleven fields of four bytes each. Each field lands at four times its
            // declaration index, for example Weight at 36 and Reserved at 40.
            byte[] buffer = new byte[44];
            int position = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(Status), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Offset), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Length), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Revision), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Flags), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Count), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Amount), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Mode), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Limit), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Weight), 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(BitConverter.GetBytes(Reserved), 0, buffer, position, 4);
            position += 4;
            return buffer;
        }
    }
}
