namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// The codec as a transport takes it (SetCompressor): a binary transport reads headers with it as a
	/// ByteReader, a text transport parses with it as a text codec.
	/// </summary>
	internal interface ClientOptions
	{
	}
}
