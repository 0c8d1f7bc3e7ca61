namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// What the transport reads with, taken from the codec: the binary header's version and fixed size,
	/// and the header or whole message parsed from received bytes.
	/// </summary>
	internal interface ByteReader
	{
		byte GetVersion();

		int GetFixedSize();

		BeaconMessageType ParsePacket(byte[] buffer, int startIndex);

		MessageBuffer WrapPacket(byte[] buffer, int startIndex);
	}
}
