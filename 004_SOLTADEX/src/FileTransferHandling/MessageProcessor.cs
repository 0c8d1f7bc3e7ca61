namespace FileTransferHandling
{
	using SOLTADEX.Communication.Basic;

	/// <summary>
	/// The client's file message handler: every file message the server relays to this user goes to
	/// the file transfer components, as the server's own file messages go there in
	/// ClientNetwork.MessageRouter; continue-transfer notices get nothing and no reply is returned.
	/// </summary>
	internal class MessageProcessor : FileTransferHandling.FileMessageHandlerBase, IMessageHandler
	{
		public Message ProcessMessage(Message message)
		{
			if (message.Header.MessageType == this.MessageTypes.ContinueTransFile)
			{
				return null;
			}
			return this.HandleMessage(message);
		}
	}
}
