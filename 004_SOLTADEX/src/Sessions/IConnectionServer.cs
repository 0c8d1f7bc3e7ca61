using System;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Basic;
using ConnectionStatus;
using System.Collections.Generic;
using System.Net;

namespace Sessions
{
    /// <summary>
    /// The server engine's transport: it accepts connections, hands each message to its dispatcher,
    /// sends to an endpoint, binds a logged-on user to its connection and reports who went away. Its
    /// owner must dispose it.
    /// </summary>
    interface IConnectionServer : IDisposable
    {
        event ESBasic.CbGeneric<IPEndPoint, string, SOLTADEX.Communication.Basic.ClientType> ConnectionBound;
        event ESBasic.CbGeneric<IPEndPoint, DisconnectReason> SomeOneDisconnected;
        /// <summary>
        /// Each received message comes with the login state of its connection.
        /// </summary>
        event ESBasic.CbGeneric<MessageKind, Message> MessageReceived2;
        event ESBasic.CbGeneric<IPEndPoint, Message> MessageSent;

        int Port { get; }
        void AddResetHandler(ESBasic.CbGeneric<IPEndPoint> handler);
        void SetMessageFilter(MessageFilter filter);
        void SetLogger(ESBasic.Loggers.IAgileLogger logger);
        void SetRemoteAddress(string bindIP);
        void SetMaxRetries(int port);
        void SetRetryCount(int maxLengthOfMessage);
        void SetCompressor(MessageCodec codec);
        void SetDispatcher(MessageDispatch.IMessageDispatcher dispatcher);
        void SetSendBufferSize(int size);
        void SetTimeout(int responseTimeout);
        void SetWriteTimeout(int milliseconds);
        void SetMaxBusyRetries(int retries);
        void SetCompressed(bool compressed);
        void SetEncrypted(bool encrypted);
        void SetMaxMessageSize(int value);
        int GetSessionCount();
        int GetPoolCapacity();
        string GetServiceName();
        void Initialize();
        void BindUserToEndPoint(IPEndPoint endPoint, string userID);
        bool SendMessage(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action);
        bool SendMessage(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action, string tag);
        int GetPendingCount(IPEndPoint endPoint, string tag);
        /// <summary>
        /// Closes the connection and reports it with the reason.
        /// </summary>
        void CloseConnection(IPEndPoint endPoint, DisconnectReason reason);
        /// <summary>
        /// Closes the connection without reporting it; its user is taken off by the caller.
        /// </summary>
        void DropConnection(IPEndPoint endPoint);
        string GetServerID();
        void SetP2PState(int state);
    }
}
