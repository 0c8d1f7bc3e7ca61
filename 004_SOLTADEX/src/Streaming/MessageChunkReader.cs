using System.Collections.Generic;
using System.Net;
using ESBasic;
using Transport;

namespace Streaming
{
    /// <summary>
    /// A connection of the text-contract session: the text its source gives is cut into messages,
    /// each ending with (and holding) one of the contract's end tokens.
    /// </summary>
    internal class MessageChunkReader : TcpServerHost.ClientConnection
    {
        private NetworkChunkSource source;
        private CbGeneric<TcpServerHost.ClientConnection, byte[]> dataReceived;
        private int clientId;
        private List<byte> text = new List<byte>();

        public MessageChunkReader(NetworkChunkSource source, IPEndPoint remoteEndPoint, CbGeneric<TcpServerHost.ClientConnection, byte[]> dataReceived, int clientId)
            : base(source.GetStream(), remoteEndPoint)
        {
            this.source = source;
            this.dataReceived = dataReceived;
            this.clientId = clientId;
        }

        public byte[] Data()
        {
            return this.source.Data();
        }

        public int Position()
        {
            return this.source.Position();
        }

        public int RemainingBytes()
        {
            return this.source.RemainingBytes();
        }

        public void Advance(int read)
        {
            this.source.Advance(read);
        }

        public bool IsFinished()
        {
            return this.source.IsFinished();
        }

        /// <summary>
        /// No message can end before the buffer or the text gathered reaches the largest size.
        /// </summary>
        public bool IsAtEnd()
        {
            return this.source.IsAtEnd() || this.text.Count >= this.source.GetMaxBufferSize();
        }

        /// <summary>
        /// The next whole message, end token included; null until one has arrived.
        /// </summary>
        public byte[] ReadMessage()
        {
            while (true)
            {
                int end = this.FindEnd();
                if (end > 0)
                {
                    byte[] message = this.text.GetRange(0, end).ToArray();
                    this.text.RemoveRange(0, end);
                    return message;
                }
                byte[] chunk = this.source.ReadChunk();
                if (chunk == null)
                {
                    return null;
                }
                this.text.AddRange(chunk);
            }
        }

        public override List<byte[]> SplitFrames(byte[] data)
        {
            return this.source.Wrap(data);
        }

        /// <summary>
        /// The length up to the end of the first end token found; 0 when there is none.
        /// </summary>
        private int FindEnd()
        {
            int best = 0;
            foreach (byte[] token in this.source.GetEndTokens())
            {
                for (int i = 0; i + token.Length <= this.text.Count && (best == 0 || i + token.Length < best); i++)
                {
                    int j = 0;
                    while (j < token.Length && this.text[i + j] == token[j])
                    {
                        j++;
                    }
                    if (j == token.Length)
                    {
                        best = i + token.Length;
                        break;
                    }
                }
            }
            return best;
        }
    }
}
