namespace MessageChannels
{

    using ESBasic;

    using ESBasic.Loggers;

    using System;

    using System.Net;

    /// <summary>
    /// Core channel contract; Initialize and Shutdown bracket its use, and Dispose ends it.
    /// </summary>
    internal interface IMessageChannel : IDisposable
    {

        /// <summary>
        /// The return type is ChannelState, whatever the name says.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ChannelState GetSecurityContext();

        /// <summary>
        /// The return type is ConnectionMode.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ConnectionMode GetTransportInfo();

        [System.Runtime.CompilerServices.SpecialName]
        DateTime GetLastActiveTime();

        int Port { get; }

        /// <summary>
        /// Write-only here; GetRetryCount and SetRetryCount form a separate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void SetMaxRetries(int value);

        [System.Runtime.CompilerServices.SpecialName]
        string GetRemoteAddress();

        [System.Runtime.CompilerServices.SpecialName]
        void SetRemoteAddress(string value);

        [System.Runtime.CompilerServices.SpecialName]
        IAgileLogger GetLogger();

        [System.Runtime.CompilerServices.SpecialName]
        void SetLogger(IAgileLogger value);

        [System.Runtime.CompilerServices.SpecialName]
        int GetBufferSize();

        [System.Runtime.CompilerServices.SpecialName]
        void SetBufferSize(int value);

        [System.Runtime.CompilerServices.SpecialName]
        int GetTimeout();

        [System.Runtime.CompilerServices.SpecialName]
        void SetTimeout(int value);

        [System.Runtime.CompilerServices.SpecialName]
        int GetRetryCount();

        [System.Runtime.CompilerServices.SpecialName]
        void SetRetryCount(int value);

        [System.Runtime.CompilerServices.SpecialName]
        Dispatcher GetDispatcher();

        [System.Runtime.CompilerServices.SpecialName]
        void SetDispatcher(Dispatcher value);

        /// <summary>
        /// A separate method from SetDispatcher that also takes a Dispatcher.
        /// </summary>
        void AttachDispatcher(Dispatcher dispatcher);

        /// <summary>
        /// The return type is ClientOptions.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ClientOptions GetCompressor();

        [System.Runtime.CompilerServices.SpecialName]
        void SetCompressor(ClientOptions value);

        [System.Runtime.CompilerServices.SpecialName]
        bool IsConnected();

        [System.Runtime.CompilerServices.SpecialName]
        int GetMaxMessageSize();

        [System.Runtime.CompilerServices.SpecialName]
        void SetMaxMessageSize(int value);

        void Initialize();

        void Shutdown();


        /// <summary>
        /// Listeners receive the channel itself, so one handler can serve several channels.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddStateListener(CbGeneric<IMessageChannel> value);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveStateListener(CbGeneric<IMessageChannel> value);
        event CbGeneric<Message> MessageReceived;

        /// <summary>
        /// MessageSent reports the endpoint together with the message.
        /// </summary>
        event CbGeneric<IPEndPoint, Message> MessageSent;

        /// <summary>
        /// Invalid messages come with the endpoint they arrived from.
        /// </summary>
        event CbGeneric<IPEndPoint, InvalidMessage> InvalidMessageReceived;
    }
}
