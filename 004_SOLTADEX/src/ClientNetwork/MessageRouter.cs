namespace ClientNetwork
{
	using Messaging.Handlers;
	using Naming;
	using SOLTADEX.Communication.Basic;
	using SOLTADEX.Communication.Plus.FileTransceiver;

	// In ClientNetwork so that ChatClient finds this before the global MessageRouter (an IMessageSink filter of another role).
	/// <summary>
	/// The server's file message handler: a file message addressed to another user is relayed to
	/// that user, one addressed to the server is handled by the file transfer components.
	/// </summary>
	internal class MessageRouter : FileTransferHandling.FileMessageHandlerBase, IMessageHandler
	{
		public IChannelHandler Channel { get; set; }

		/// <summary>
		/// The receiving side, where data packages, offers and the sender's cancels go.
		/// </summary>
		public void SetCoreTransferManager(ITransferService value)
		{
			this.SetFileSender(value);
		}

		/// <summary>
		/// Relayed messages wait out a busy channel; continue-transfer notices get nothing. No reply
		/// is ever returned.
		/// </summary>
		public Message ProcessMessage(Message message)
		{
			if (!PathUtil.IsEmptyOrStartsWithSeparator(message.Header.DestUserID))
			{
				this.Channel.SendMessage(false, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
				return null;
			}
			if (message.Header.MessageType == this.MessageTypes.ContinueTransFile)
			{
				return null;
			}
			return this.HandleMessage(message);
		}
	}
}
