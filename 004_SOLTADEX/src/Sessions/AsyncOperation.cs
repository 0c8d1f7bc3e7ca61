using System.IO;
using System.Net;

namespace Sessions
{
	/// <summary>
	/// One connection of the server transport, as the transport's read loop sees it: its stream and
	/// the client's endpoint.
	/// </summary>
	internal interface AsyncOperation
	{
		Stream GetStream();

		IPEndPoint GetRemoteEndPoint();
	}
}
