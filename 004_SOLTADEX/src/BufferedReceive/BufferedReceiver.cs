using System.IO;
using System.Net;
using ESBasic;
using SOLTADEX.Communication.Basic;
using Sessions;

namespace BufferedReceive
{
	/// <summary>
	/// A connection of the binary transport: a buffer the size of the fixed header that each read
	/// starts with, and a flag set once the connection is closed.
	/// </summary>
	internal class BufferedReceiver : ClientSession
	{
		private volatile bool closed;

		public BufferedReceiver(Stream stream, IPEndPoint endPoint, int headerSize, CbGeneric<AsyncOperation, Message> callback, int maxPending)
			: base(stream, endPoint, callback, maxPending)
		{
			this.ReceiveBuffer = new byte[headerSize];
		}

		public byte[] ReceiveBuffer { get; private set; }

		public bool IsClosed()
		{
			return this.closed;
		}

		/// <summary>
		/// Marks the connection closed; false when it was already closed.
		/// </summary>
		public bool SetClosed()
		{
			lock (this)
			{
				if (this.closed)
				{
					return false;
				}
				this.closed = true;
				return true;
			}
		}
	}
}
