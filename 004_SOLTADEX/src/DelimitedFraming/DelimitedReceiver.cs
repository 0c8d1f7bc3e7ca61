using System;
using System.Net;
using ESBasic;
using ESBasic.Arithmetic;
using BufferedReceive;
using SOLTADEX.Communication.Basic;
using Sessions;

namespace DelimitedFraming
{
    /// <summary>
    /// A connection of the text transport: its buffer, as large as the largest message, gathers the
    /// bytes read until the delimiter arrives.
    /// </summary>
    internal sealed class DelimitedReceiver : BufferedReceiver
    {
        public DelimitedReceiver(ConnectionContext context, IPEndPoint endPoint, CbGeneric<AsyncOperation, Message> callback, int maxPending)
            : base(context.GetStream(), endPoint, context.GetBufferOffset(), callback, maxPending)
        {
            this.stream = context;
            this.buffer = this.ReceiveBuffer;
        }

        public byte[] GetBuffer()
        {
            return this.buffer;
        }

        public int ReceivedCount
        {
            get { return this.readCount; }
        }

        public int PendingCount
        {
            // Bytes between the read count and the stream's buffer offset. IsComplete is the case
            // where this is zero.
            get { return this.stream.GetBufferOffset() - this.readCount; }
        }

        public void AddReceived(int length)
        {
            this.readCount += length;
        }

        public string ReadMessage()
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
            return this.stream.GetDecoder().DecodeText(array, 0, array.Length);
        }

        public string ReadPlaceholder()
        {
            return null;
        }

        public bool IsComplete()
        {
            return this.stream.GetBufferOffset() == this.readCount;
        }

        public void ResetReadCount()
        {
            this.readCount = 0;
        }

        private ConnectionContext stream;

        private int readCount;

        private byte[] buffer;

        private int[] kmpNext;
    }
}
