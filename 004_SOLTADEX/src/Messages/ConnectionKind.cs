namespace Messages
{
	/// <summary>
	/// The text encoding of a text-protocol connection: a received frame's bytes become its text, and a
	/// message's text becomes the bytes sent.
	/// </summary>
	internal interface ConnectionKind
	{
		string DecodeText(byte[] buffer, int offset, int count);

		byte[] EncodeText(string text);
	}
}
