using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Transport.Framing;

namespace Transport
{
    /// <summary>
    /// The bytes read from one connection of the text-contract session. A connection that opens
    /// with an HTTP GET is a browser's WebSocket: it is answered with the handshake and its frames
    /// are unwrapped; any other connection (telnet) is read as plain bytes.
    /// </summary>
    internal class NetworkChunkSource
    {
        private NetworkStream stream;
        private int maxBufferSize;
        private List<byte[]> endTokens;
        private byte[] buffer;
        private int count;
        private bool? isWebSocket;
        private bool finished;

        public NetworkChunkSource(NetworkStream stream, int maxBufferSize, List<byte[]> endTokens)
        {
            this.stream = stream;
            this.maxBufferSize = maxBufferSize;
            this.endTokens = endTokens;
            this.buffer = new byte[Math.Min(4096, maxBufferSize)];
        }

        public NetworkStream GetStream()
        {
            return this.stream;
        }

        public List<byte[]> GetEndTokens()
        {
            return this.endTokens;
        }

        public int GetMaxBufferSize()
        {
            return this.maxBufferSize;
        }

        public byte[] Data()
        {
            return this.buffer;
        }

        public int Position()
        {
            return this.count;
        }

        public int RemainingBytes()
        {
            return this.buffer.Length - this.count;
        }

        /// <summary>
        /// Counts the bytes a read put at Position; a full buffer grows, up to the largest size.
        /// </summary>
        public void Advance(int read)
        {
            this.count += read;
            if (this.count == this.buffer.Length && this.buffer.Length < this.maxBufferSize)
            {
                byte[] larger = new byte[Math.Min(this.buffer.Length * 2, this.maxBufferSize)];
                Buffer.BlockCopy(this.buffer, 0, larger, 0, this.count);
                this.buffer = larger;
            }
        }

        /// <summary>
        /// The buffer is full at its largest size and holds nothing that can be taken out.
        /// </summary>
        public bool IsAtEnd()
        {
            return this.count == this.buffer.Length;
        }

        /// <summary>
        /// The browser closed, or sent a frame that is refused.
        /// </summary>
        public bool IsFinished()
        {
            return this.finished;
        }

        /// <summary>
        /// The next bytes of text that arrived, null when nothing more is ready.
        /// </summary>
        public byte[] ReadChunk()
        {
            if (!this.isWebSocket.HasValue)
            {
                int known = Math.Min(this.count, 4);
                if (System.Text.Encoding.ASCII.GetString(this.buffer, 0, known) != "GET ".Substring(0, known))
                {
                    this.isWebSocket = false;
                }
                else if (this.count < 4)
                {
                    return null;
                }
                else
                {
                    string request = System.Text.Encoding.ASCII.GetString(this.buffer, 0, this.count);
                    int end = request.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (end < 0)
                    {
                        return null;
                    }
                    this.isWebSocket = true;
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes(new ReportBuilder(request.Substring(0, end + 4)).BuildSummary());
                    this.stream.Write(reply, 0, reply.Length);
                    this.Discard(end + 4);
                }
            }

            if (!this.isWebSocket.Value)
            {
                if (this.count == 0)
                {
                    return null;
                }
                byte[] chunk = new byte[this.count];
                Buffer.BlockCopy(this.buffer, 0, chunk, 0, this.count);
                this.count = 0;
                return chunk;
            }

            while (!this.finished)
            {
                int consumed;
                Packet frame = Packet.Parse(this.buffer, this.count, out consumed);
                if (frame == null)
                {
                    return null;
                }
                this.Discard(consumed);
                int opcode = frame.Header.GetOpcode();
                if (frame.GetPayload() == null || opcode == 8)
                {
                    this.finished = true;
                    return null;
                }
                if (opcode == 9)
                {
                    byte[] pong = new Packet(frame.GetPayload(), 10, true).ToBytes();
                    this.stream.Write(pong, 0, pong.Length);
                }
                else if (opcode != 10)
                {
                    return frame.GetPayload();
                }
            }
            return null;
        }

        /// <summary>
        /// What is written for one message: a text frame to a browser, the bytes as they are to
        /// anything else.
        /// </summary>
        public List<byte[]> Wrap(byte[] data)
        {
            if (this.isWebSocket == true)
            {
                return new List<byte[]> { new Packet(data, 1, true).ToBytes() };
            }
            return new List<byte[]> { data };
        }

        private void Discard(int length)
        {
            Buffer.BlockCopy(this.buffer, length, this.buffer, 0, this.count - length);
            this.count -= length;
        }
    }
}
