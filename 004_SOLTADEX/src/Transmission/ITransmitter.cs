namespace Transmission
{

    using SOLTADEX.Communication.Basic;

    using System.Collections.Generic;

    /// <summary>
    /// Transmits a message from a user to one receiver or to many.
    /// </summary>
    internal interface ITransmitter
    {

        /// <summary>
        /// The multi-receiver form returns nothing, so per-receiver failures are not reported here.
        /// </summary>
        void Transmit(string userID, Message message, IEnumerable<string> receivers, bool checkBusy, ActionTypeOnChannelIsBusy busyAction);

        bool Transmit(string userID, Message message, string receiverID, bool checkBusy, ActionTypeOnChannelIsBusy busyAction);

        bool Transmit(string userID, Message message, string receiverID, string text, int informationType, bool option);

        /// <summary>
        /// Sends the whole message on to the cluster and returns whether the send went out.
        /// </summary>
        bool Forward(string userID, Message message);
    }
}
