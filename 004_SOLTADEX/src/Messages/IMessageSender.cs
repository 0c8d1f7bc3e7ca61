using SOLTADEX.Communication.Basic;

namespace Messages
{
	/// <summary>
	/// Sends to a user over his P2P channel (the P2P connection manager; NullMessageChannel when there is none).
	/// </summary>
	internal interface IMessageSender
	{
		bool SendMessage(string destID, Message message, bool isCompress, ActionTypeOnChannelIsBusy act);

		bool IsP2PChannelExist(string destID);
	}
}
