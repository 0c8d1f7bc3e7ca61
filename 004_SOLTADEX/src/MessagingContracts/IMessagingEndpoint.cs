namespace MessagingContracts
{

    using ChannelClients;

    using MessageChannels;

    using System;

    using System.Net;

    /// <summary>
    /// Combines the client, channel and disposable contracts with sending to an explicit
    /// IPEndPoint.
    /// </summary>
    internal interface IMessagingEndpoint : IChannelClient, IMessageChannel, IDisposable, IChannelBase
    {

        void SendMessage(Message message, IPEndPoint remoteEndPoint);

        /// <summary>
        /// Takes the same arguments as SendMessage but forwards the message instead.
        /// </summary>
        void ForwardMessage(Message message, IPEndPoint remoteEndPoint);
    }
}
