using SOLTADEX.Communication.Basic;

namespace MessageDispatch
{
	/// <summary>
	/// The dispatcher an engine takes once its build date has passed: connections are still accepted,
	/// but no message is processed or answered.
	/// </summary>
	internal class ChannelHandler : IMessageDispatcher
	{
		public Message DispatchMessage(Message message)
		{
			return null;
		}
	}
}
