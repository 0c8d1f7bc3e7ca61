using Callbacks;

namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// A client's way out to the server: sends a message on its channel, or sends it and waits for the
	/// reply (ChannelProxy implements it; the client engine's files also call it Channel).
	/// </summary>
	internal interface ChannelManager
	{
		bool Send(Message message, bool needSendTimes, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy);

		bool? Connected { get; }

		bool IsP2PChannelExist(string serviceType);

		bool SendP2P(Message request, bool bg, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy);

		bool SendToPeer(Message request, Messages.MessageKind p2PType, bool bg, string serviceType, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy);

		Message SendAndAwaitReply(Message request, int? ms);

		Message SendP2PAndAwaitReply(Message request, int? ms);

		void SendWithCallback(Message request, int cacheMS, ResponseCallback callback, object callbackState);

		void SendP2PWithCallback(Message request, int cacheMS, ResponseCallback callback, object callbackState);

		ResponseQueues.IResponseQueue GetResponseStore();
	}
}
