namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// A client's way out to the server: sends a message on its channel (ChannelAdapter implements it).
	/// </summary>
	internal interface ChannelManager
	{
		bool Send(Message message, bool needSendTimes, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy);
	}
}
