using System;

namespace Protocol
{
    internal partial class AckBatch : PayloadWriterBase
    {
        private ulong senderID;

        private ulong baseSequence;

        private ulong[] sequences;

        public ulong SenderID
        {
            get { return senderID; }
            set { senderID = value; }
        }

        public ulong BaseSequence
        {
            get { return baseSequence; }
            set { baseSequence = value; }
        }

        public ulong[] Sequences
        {
            get { return sequences; }
            set { sequences = value; }
        }

        public int Length
        {
            get { return sequences.Length * 8 + 16 + 4; }
        }

        public void WriteTo(byte[] buffer, int offset)
        {
            byte[] senderBytes = BitConverter.GetBytes(senderID);
            byte[] baseBytes = BitConverter.GetBytes(baseSequence);
            byte[] countBytes = BitConverter.GetBytes(sequences.Length);
            Buffer.BlockCopy(senderBytes, 0, buffer, offset, 8);
            Buffer.BlockCopy(baseBytes, 0, buffer, offset + 8, 8);
            Buffer.BlockCopy(countBytes, 0, buffer, offset + 16, 4);
            for (int i = 0; i < sequences.Length; i++)
            {
                byte[] sequenceBytes = BitConverter.GetBytes(sequences[i]);
                Buffer.BlockCopy(sequenceBytes, 0, buffer, offset + 20 + 8 * i, 8);
            }
        }

        public static AckBatch Parse(byte[] buffer, int offset, int length)
        {
            ulong parsedSender = BitConverter.ToUInt64(buffer, offset);
            ulong parsedBase = BitConverter.ToUInt64(buffer, offset + 8);
            int count = BitConverter.ToInt32(buffer, offset + 16);
            if (count < 0 || (long)count * 8 > (long)buffer.Length - offset - 20)
            {
                throw new ArgumentOutOfRangeException("buffer", "Sequence count exceeds the available data.");
            }
            ulong[] parsedSequences = new ulong[count];
            for (int i = 0; i < count; i++)
            {
                parsedSequences[i] = BitConverter.ToUInt64(buffer, offset + 20 + i * 8);
            }
            return new AckBatch(parsedSender, parsedBase, parsedSequences);
        }
    }
}
