using System.IO;

namespace Streaming.Transport
{
	/// <summary>
	/// Blocking reads of an exact number of bytes from a connection's stream.
	/// </summary>
	internal static class NetworkUtil
	{
		/// <summary>
		/// Reads count bytes into buffer at offset; the peer closing first raises IOException.
		/// </summary>
		public static void ReadFully(Stream stream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int read = stream.Read(buffer, offset, count);
				if (read <= 0)
				{
					throw new IOException("The connection was closed in the middle of a message.");
				}
				offset += read;
				count -= read;
			}
		}

		public static byte[] ReadExactBytes(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			ReadFully(stream, buffer, 0, count);
			return buffer;
		}
	}
}
