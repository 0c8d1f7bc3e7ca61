using System;
using ESBasic.Arithmetic;
using ConnectionStreaming;
using BB3uqJWuBmCHSFdvCmP;

namespace PatternReading
{
    internal sealed class PatternReader : ReceiverBase
    {
        public byte[] GetBuffer()
        {
            return this.buffer;
        }

        public int GetReadCount()
        {
            return this.readCount;
        }

        public int GetRemaining()
        {
            // Bytes between the read count and the stream's buffer offset. IsFull is the case
            // where this is zero.
            return this.stream.GetBufferOffset() - this.readCount;
        }

        public void AddReadCount(int length)
        {
            this.readCount += length;
        }

        public string ReadUntilPattern()
        {
            // Searches only the first readCount bytes. A negative result means the pattern has not
            // arrived yet, and the bytes stay buffered.
            int num = GenericKMP.ExecuteKMP<byte>(this.buffer, 0, this.readCount, this.stream.GetPattern(), this.kmpNext);
            if (num < 0)
            {
                return null;
            }
            // The returned text includes the pattern. A match at index 5 with a 2-byte pattern
            // gives 7 bytes.
            byte[] array = new byte[num + this.stream.GetPattern().Length];
            Buffer.BlockCopy(this.buffer, 0, array, 0, array.Length);
            if (this.readCount != array.Length)
            {
                // Leftover bytes move to the front so the next search starts at index 0.
                Buffer.BlockCopy(this.buffer, array.Length, this.buffer, 0, this.readCount - array.Length);
            }
            this.readCount -= array.Length;
            return this.stream.GetDecoder().GetString(array, 0, array.Length);
        }

        public string ReadPlaceholder()
        {
            return null;
        }

        public bool IsFull()
        {
            return this.stream.GetBufferOffset() == this.readCount;
        }

        public void ResetReadCount()
        {
            this.readCount = 0;
        }

        private ConnectionStream stream;

        private int readCount;

        private byte[] buffer;

        private int[] kmpNext;
    }
}
