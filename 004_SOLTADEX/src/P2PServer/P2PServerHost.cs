/*
 * Runs a server that peers connect to directly, reusing the client socket's transport info,
 * compressor, logger and dispatcher, and raises events when peers connect or disconnect. Start
 * stores the socket and message-type room, then InitializeServer builds the connection server and
 * a session manager wired to it. Rebuild runs that step again, while Stop and ReleaseChannel
 * dispose the server. The session manager maps user IDs to endpoints, which the lookup and send
 * methods use. As the server's message filter, ShouldDispatchMessage binds a user to an endpoint
 * when a channel-test message arrives.
 */
using ESBasic;
using UserSessions;
using System.Security.Authentication;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System.Net;
using SOLTADEX.Communication.Basic;
using ConnectionStatus;
using Sessions;
namespace P2PServer
{
    /// <summary>
    /// InitializeServer registers this instance as the message filter of its own connection server,
    /// so ShouldDispatchMessage sees incoming messages before dispatch.
    /// </summary>
    class P2PServerHost : MessageFilter
    {
        private ClientSocket clientSocket;
        private IConnectionServer connectionServer;
        private UserSessionManager userSessionManager;
        /// <summary>
        /// Set by Start when the client socket's server IP string equals hostID; P2PChannelOpened
        /// reports the negation of this flag.
        /// </summary>
        private bool isOwnHost;
        private P2PSessionMessageTypeRoom messageTypeRoom;
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nothing subscribes.
        /// </summary>
        public event CbGeneric<string, IPEndPoint, bool> P2PChannelOpened = delegate { };
        public event CbGeneric<string> P2PChannelClosed = delegate { };

        /// <summary>
        /// Call this before any other member, because connectionServer and userSessionManager are
        /// assigned only inside InitializeServer.
        /// </summary>
        public void Start(string hostID, int port, ClientSocket socket, P2PSessionMessageTypeRoom typeRoom)
        {
            clientSocket = socket;
            isOwnHost = clientSocket.GetServerIP() == hostID;
            messageTypeRoom = typeRoom;
            InitializeServer();
        }

        private void OnSomeOneDisconnected(SOLTADEX.Communication.Basic.Server.UserManagement.UserData userData, DisconnectReason reason)
        {
            P2PChannelClosed(userData.UserID);
        }

        private void OnSomeOneConnected(SOLTADEX.Communication.Basic.Server.UserManagement.UserData userData)
        {
            // The third argument is true when this host is not its own host, as decided in Start.
            P2PChannelOpened(userData.UserID, userData.Address, !isOwnHost);
        }

        public void ReleaseChannel()
        {
            connectionServer.Dispose();
        }

        public void Stop()
        {
            connectionServer.Dispose();
        }

        public void Rebuild()
        {
            InitializeServer();
        }

        private void InitializeServer()
        {
            // Each call builds a new server and a new session manager and overwrites both fields,
            // so Rebuild leaves later calls using only the fresh pair.
            connectionServer = TlsStreamFactory.CreateSecureStream(clientSocket.GetTransportInfo(), false, null, SslProtocols.None, false);
            // Peers connect to the port this client's server connection goes out from, and their
            // messages take the client's codec and dispatcher, as the server's do.
            connectionServer.SetMaxRetries(clientSocket.Port);
            connectionServer.SetRemoteAddress(null);
            connectionServer.SetMessageFilter(this);
            connectionServer.SetCompressor(clientSocket.GetCompressor());
            connectionServer.SetLogger(clientSocket.GetLogger());
            connectionServer.SetDispatcher(clientSocket.GetDispatcher());
            connectionServer.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
            userSessionManager = new UserSessionManager();
            userSessionManager.ServerMode = ServerMode.ReplaceOld;
            userSessionManager.SurviveSpanInSecs = 0;
            userSessionManager.P2PServer = connectionServer;
            userSessionManager.SomeOneConnected += new CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData>(OnSomeOneConnected);
            userSessionManager.SomeOneDisconnected += new CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData, DisconnectReason>(OnSomeOneDisconnected);
            userSessionManager.Initialize();
            connectionServer.Initialize();
        }

        public void WaitForUserAddress(string userID)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                return;
            }
            // Disconnects the user's endpoint with reason Normal; for an unknown user the method
            // returns without doing anything.
            connectionServer.CloseConnection(address, DisconnectReason.Normal);
        }

        public bool? IsChannelOpen(string userID)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                // Returns null for an unknown user and true otherwise, so callers never get false.
                return null;
            }
            // A user stays known only while his connection is up.
            return true;
        }

        public bool IsUserOnline(string userID)
        {
            return userSessionManager.IsUserOnLine(userID);
        }

        public void RouteMessage(string userID, Message message, bool viaHandler, ActionTypeOnChannelIsBusy action)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                // A message for a user with no known endpoint is dropped without notice.
                return;
            }
            connectionServer.SendMessage(address, message, action);
        }

        public bool ShouldDispatchMessage(IPEndPoint address, MessageKind kind, Message message)
        {
            // Messages of any kind other than None always pass. Of kind None, only the
            // channel-test type passes, and before it does, its header UserID is bound to the
            // sending endpoint, which is what lets later lookups by that user ID find the
            // endpoint.
            bool result = true;
            if (kind == MessageKind.None)
            {
                if (message.Header.MessageType == messageTypeRoom.TcpP2PChannelTest)
                {
                    connectionServer.BindUserToEndPoint(address, message.Header.UserID);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
