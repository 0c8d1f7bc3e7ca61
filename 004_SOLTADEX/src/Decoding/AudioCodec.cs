using System;

namespace Decoding
{
	/// <summary>
	/// Audio decoding interface: turns one encoded frame back into linear samples.
	/// </summary>
	interface AudioCodec : IDisposable
	{
		byte[] Decode(byte[] data);

		bool IsDisposed { get; }
	}
}
