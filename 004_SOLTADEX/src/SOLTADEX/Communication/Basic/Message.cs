using System.Net;

namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// A message of the protocol: a header and a body, with the endpoint it came from (null for one
	/// built here to be sent).
	/// </summary>
	internal interface Message
	{
		MessageHeader Header { get; }

		IPEndPoint GetSourceEndPoint();

		/// <summary>
		/// The header's bytes followed by the body's.
		/// </summary>
		byte[] ToBytes();
	}
}
