using tfvxOy5aMpcWiVcgpFP;
using System.Net.Sockets;

namespace ConnectionStreaming
{
    /// <summary>
    /// Per-connection settings read by PatternReader: the delimiter pattern, the decoder for
    /// complete frames, and the buffer offset it compares against its read count.
    /// </summary>
    internal sealed class ConnectionStream
    {
        public TextDecoder GetDecoder()
        {
            return this.decoder;
        }

        public void SetDecoder(TextDecoder value)
        {
            this.decoder = value;
        }

        public NetworkStream GetStream()
        {
            return this.networkStream;
        }

        public void SetStream(NetworkStream value)
        {
            this.networkStream = value;
        }

        public byte[] GetPattern()
        {
            return this.pattern;
        }

        public void SetPattern(byte[] value)
        {
            this.pattern = value;
        }

        public int GetBufferOffset()
        {
            return this.bufferOffset;
        }

        public void SetBufferOffset(int value)
        {
            this.bufferOffset = value;
        }

        private TextDecoder decoder;

        private NetworkStream networkStream;

        private byte[] pattern;

        private int bufferOffset;
    }
}
