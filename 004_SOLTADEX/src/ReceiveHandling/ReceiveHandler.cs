using System.Net.Sockets;
using System.Net;
using System.Runtime.CompilerServices;
using ESBasic;
using gYn0hGWYmZSDuWfkCS3;
using BB3uqJWuBmCHSFdvCmP;
using SOLTADEX.Communication.Basic;

namespace ReceiveHandling
{
    internal sealed class ReceiveHandler : ReceiverBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetReceiveBuffer()
        {
            return this.receivedBuffer;
        }

		/// <summary>
		/// Allocated once in the constructor with the initial length and never replaced here, so
		/// the getter always returns the same array.
		/// </summary>
		private readonly byte[] receivedBuffer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReceiveHandler(NetworkStream stream, IPEndPoint ipEP, int initReceiveBuffLength, CbGeneric<ClientSession, Message> receivedDataHandler, int localPort)
            : base(stream, ipEP, receivedDataHandler, localPort)
        {
            this.receivedBuffer = new byte[initReceiveBuffLength];
        }
    }
}
