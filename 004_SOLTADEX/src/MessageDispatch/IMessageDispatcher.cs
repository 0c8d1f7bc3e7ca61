using SOLTADEX.Communication.Basic;

namespace MessageDispatch
{
	/// <summary>
	/// What the transport hands each received message to; a reply it returns goes back on the same
	/// connection.
	/// </summary>
	internal interface IMessageDispatcher
	{
		Message DispatchMessage(Message message);
	}
}
