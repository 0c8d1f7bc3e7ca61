namespace Streaming.Transport
{
	/// <summary>
	/// Why the transport refused a received message before reading its body.
	/// </summary>
	internal enum InvalidMessage
	{
		HeaderParseFailed,
		TokenMismatch,
		MessageSizeOverflow
	}
}
