namespace ChannelClients
{

    using SOLTADEX.Communication.Basic;

    using MessageChannels;

    using System;

    /// <summary>
    /// A message channel client with its own local endpoint and a count of pending messages.
    /// </summary>
    internal interface IChannelClient : IMessageChannel, IDisposable
    {

        [System.Runtime.CompilerServices.SpecialName]
        AgileIPE GetLocalEndPoint();

        [System.Runtime.CompilerServices.SpecialName]
        void SetLocalEndPoint(AgileIPE value);

        [System.Runtime.CompilerServices.SpecialName]
        bool IsChannelOpen();

        /// <summary>
        /// busyAction decides what happens when the channel is busy; the bool result reports
        /// whether the send went ahead.
        /// </summary>
        bool TrySendMessage(Message message, bool checkBusy, ActionTypeOnChannelIsBusy busyAction);

        int GetPendingCount();
    }
}
