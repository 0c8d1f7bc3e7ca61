using System.Text;

/// <summary>
/// The text encoding of the user IDs in a message header (UTF-8); a null text is written as no bytes.
/// </summary>
internal class EncodingRegistry
{
	private static readonly EncodingRegistry instance = new EncodingRegistry();

	public static EncodingRegistry GetInstance()
	{
		return instance;
	}

	public string DecodeText(byte[] buffer, int offset, int count)
	{
		return System.Text.Encoding.UTF8.GetString(buffer, offset, count);
	}

	public byte[] EncodeText(string text)
	{
		return text == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(text);
	}
}
