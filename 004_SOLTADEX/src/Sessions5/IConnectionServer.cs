using System;
using esbasic = ESBasic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using P2pChannels;
using SOLTADEX.Communication.Basic;
using ConnectionStatus;
using MessageChannels;
using System.Collections.Generic;
using System.Net;

namespace Sessions5
{
    /// <summary>
    /// Combines connection handling, a message channel and IDisposable, so its owner must dispose
    /// it.
    /// </summary>
    interface IConnectionServer : IConnectionHandler, IMessageChannel, IDisposable
    {
        event esbasic.CbGeneric<IPEndPoint, string, SOLTADEX.Communication.Basic.ClientType> ConnectionBound;
        event esbasic.CbGeneric<IPEndPoint, DisconnectReason> SomeOneDisconnected;
        event esbasic.CbGeneric<IPEndPoint> SomeOneConnected;
        event esbasic.CbGeneric<int> ConnectionCountChanged;
        /// <summary>
        /// Each received message comes with its MessageKind; FindSession returns a nullable
        /// MessageKind for an endpoint.
        /// </summary>
        event esbasic.CbGeneric<MessageKind, Message> MessageReceived2;

        void Dispatch(IPEndPoint endPoint, DisconnectReason reason);
        void Reset();
        void Disconnect(IPEndPoint endPoint);
        void RegisterAlias(IPEndPoint endPoint, string alias);
        MessageKind? FindSession(IPEndPoint endPoint);
        IList<IPEndPoint> GetConnectedEndPoints();
        /// <summary>
        /// Handlers added here receive only the Message, unlike MessageReceived2, which also passes
        /// the MessageKind.
        /// </summary>
        void RemoveMessageHandler(esbasic.CbGeneric<Message> handler);
        void AddMessageHandler(esbasic.CbGeneric<Message> handler);
        StatusReporting.ConnectionStatus GetConnectionStatus();
        int GetSendBufferSize();
        void SetSendBufferSize(int size);
        /// <summary>
        /// Receive buffer size, max retries and compression have getters only, so they are
        /// read-only through this interface.
        /// </summary>
        int GetReceiveBufferSize();
        int GetPort();
        void SetPort(int port);
        bool IsSecure();
        void SetSecure(bool secure);
        int GetMaxRetries();
        int GetTimeoutSeconds();
        void SetTimeoutSeconds(int seconds);
        bool IsAutoReconnect();
        void SetAutoReconnect(bool autoReconnect);
        int GetHeartbeatInterval();
        void SetHeartbeatInterval(int interval);
        bool IsAuthenticated();
        void SetAuthenticated(bool authenticated);
        bool IsCompressed();
        bool IsEncrypted();
        void SetEncrypted(bool encrypted);
        bool IsLogEnabled();
        void SetLogEnabled(bool enabled);
        bool IsPaused();
        void SetPaused(bool paused);
        void SetSessionState(Authorization.MessageFilter filter);
        void SetCompressionMode(Filtering.IClientNotifier notifier);
        /// <summary>
        /// Encoding returns a Message rather than raw bytes.
        /// </summary>
        Message EncodeMessage(Message message);
    }
}
