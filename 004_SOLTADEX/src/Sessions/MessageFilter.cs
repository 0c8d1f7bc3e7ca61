using System.Net;
using ConnectionStatus;
using SOLTADEX.Communication.Basic;

namespace Sessions
{
	/// <summary>
	/// Asked by the transport before each received message is dispatched; false drops the message.
	/// </summary>
	internal interface MessageFilter
	{
		bool ShouldDispatchMessage(IPEndPoint remoteEndPoint, MessageKind kind, Message message);
	}
}
