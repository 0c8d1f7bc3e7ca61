using Messages;
using System.Net.Sockets;

namespace DelimitedFraming
{
    /// <summary>
    /// Per-connection settings read by DelimitedReceiver: the delimiter pattern, the decoder for
    /// complete frames, and the buffer offset (the buffer's size) it compares against its read count.
    /// </summary>
    internal sealed class ConnectionContext
    {
        public ConnectionContext(NetworkStream networkStream, int bufferOffset, byte[] pattern, ConnectionKind decoder)
        {
            this.networkStream = networkStream;
            this.bufferOffset = bufferOffset;
            this.pattern = pattern;
            this.decoder = decoder;
        }

        public ConnectionKind GetDecoder()
        {
            return this.decoder;
        }

        public void SetDecoder(ConnectionKind value)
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

        private ConnectionKind decoder;

        private NetworkStream networkStream;

        private byte[] pattern;

        private int bufferOffset;
    }
}
