namespace DataSending
{

    using SOLTADEX.Communication.Basic;

    using SOLTADEX.Communication.Plus.Application;

    /// <summary>
    /// Send overloads range from fire and forget to acknowledged, retried and callback forms.
    /// </summary>
    internal interface IDataSender
    {

        void Send(int informationType, byte[] info);

        void Send(string targetID, int informationType, byte[] info);

        byte[] ReceiveBytes(int informationType, byte[] info);

        byte[] ReceiveAsync(int informationType, byte[] info);

        /// <summary>
        /// checkConnected and busyAction decide whether the send goes ahead; the bool result
        /// reports the outcome.
        /// </summary>
        bool Send(string targetID, int informationType, byte[] info, bool checkConnected, ActionTypeOnChannelIsBusy busyAction);

        bool Send(string targetID, int informationType, byte[] info, bool checkConnected, ActionTypeOnChannelIsBusy busyAction, DeliveryMode deliveryMode);

        /// <summary>
        /// Adds a ChannelMode2 choice to the checked send.
        /// </summary>
        bool TrySend(string targetID, int informationType, byte[] info, ChannelMode2 channelMode, bool checkConnected, ActionTypeOnChannelIsBusy busyAction);

        void Post(string targetID, int informationType, byte[] info);

        void SendWithCallback(string targetID, int informationType, byte[] info);

        /// <summary>
        /// handler receives the result, and state is handed back to it unchanged.
        /// </summary>
        void SendWithAck(string targetID, int informationType, byte[] info, ResultHandler handler, object state);

        void SendWithRetry(string targetID, int informationType, byte[] info, int retryCount);

        void SendBlob(string targetID, int informationType, byte[] info, int retryCount, DeliveryMode deliveryMode);

        byte[] Receive(string targetID, int informationType, byte[] info);

        /// <summary>
        /// handler is called with the reply, and state is handed back to it unchanged.
        /// </summary>
        void Request(string targetID, int informationType, byte[] info, CallbackHandler handler, object state);
    }
}
