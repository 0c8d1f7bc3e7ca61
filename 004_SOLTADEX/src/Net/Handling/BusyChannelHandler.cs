/*
 * Handles messages that arrive while a channel is busy. It forwards a message through the sender
 * when PathResolver.IsEmptyOrRooted returns false for its destination user ID, drops
 * continue-transfer messages, and passes the rest to the inherited HandleMessage. SetSender must
 * be called before any forward.
 */
using Channels3;
using FileTransferHandling;
using Messages;
using SOLTADEX.Communication.Basic;
using TextUtilities;

namespace Net.Handling
{
	internal class BusyChannelHandler : FileMessageProcessor, IMessageHandler
	{
		private IChannel sender;

		public void SetSender(IChannel value)
		{
			sender = value;
		}

		public Message ProcessMessage(Message message)
		{
			bool forward = !PathResolver.IsEmptyOrRooted(message.Header.DestUserID);
			if (forward)
			{
				sender.SendMessage(false, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
				return null;
			}

			bool isContinue = message.Header.MessageType == messageTypes.ContinueTransFile;
			if (isContinue)
			{
				return null;
			}

			return HandleMessage(message);
		}
	}
}
