using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TcpServerHost
{
    /// <summary>
    /// One accepted connection of a TcpServerBase: its stream and remote end point, whether it is
    /// closed, and how many writes to it are under way.
    /// </summary>
    internal abstract class ClientConnection
    {
        private NetworkStream stream;
        private IPEndPoint remoteEndPoint;
        private volatile bool closed;
        private int pendingWrites;

        protected ClientConnection(NetworkStream stream, IPEndPoint remoteEndPoint)
        {
            this.stream = stream;
            this.remoteEndPoint = remoteEndPoint;
        }

        public NetworkStream GetStream()
        {
            return this.stream;
        }

        public IPEndPoint GetRemoteEndPoint()
        {
            return this.remoteEndPoint;
        }

        public bool IsClosed()
        {
            return this.closed;
        }

        public void SetClosed(bool value)
        {
            this.closed = value;
        }

        /// <summary>
        /// Busy while a write to it is under way.
        /// </summary>
        public bool IsBusy()
        {
            return this.pendingWrites > 0;
        }

        public int GetPendingWrites()
        {
            return this.pendingWrites;
        }

        public void IncrementPendingWrites()
        {
            Interlocked.Increment(ref this.pendingWrites);
        }

        public void DecrementPendingWrites()
        {
            Interlocked.Decrement(ref this.pendingWrites);
        }

        /// <summary>
        /// The pieces written for one message; a connection that frames what it sends overrides this.
        /// </summary>
        public virtual List<byte[]> SplitFrames(byte[] data)
        {
            return new List<byte[]> { data };
        }
    }
}
