using SOLTADEX.Communication.Basic;

namespace Messages
{
	/// <summary>
	/// The sending side under a client's channel (P2PMessageSender): to the server, or to a user over
	/// his P2P channel first.
	/// </summary>
	internal interface ChannelBase
	{
		bool? Connected { get; }

		bool IsP2PChannelExist(string destID);

		/// <summary>
		/// forceServer sends to the server even when the destination is a user.
		/// </summary>
		bool SendMessage(Message package, bool forceServer, bool isCompress, ActionTypeOnChannelIsBusy act);

		bool SendViaChannel(Message package, MessageKind channelType, bool isCompress, string destID, ActionTypeOnChannelIsBusy act);
	}
}
