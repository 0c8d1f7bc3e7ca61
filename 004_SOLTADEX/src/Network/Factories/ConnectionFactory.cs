/*
 * Builds the two ends of a connection: a client session aimed at a server ID and port, and a
 * server-side channel bound to a local port.
 */
using Messaging.Client;
using Transfers;
using Messaging5;
using SOLTADEX.Communication.Platform.Core;

namespace Network.Factories
{
    static class ConnectionFactory
    {
        public static RemoteSessions.IRemoteSession CreateConnectionInfo(string clientIDPrefix, string serverID, int serverPort)
        {
            return new CommunicationClient(clientIDPrefix, serverID, serverPort);
        }

        /// <summary>
        /// The token assigner is optional, defaults to null and is passed to the bridge as given.
        /// </summary>
        public static ChannelBase CreateServerContext(int localPort, EngineMode packageHandleRegister, SOLTADEX.Communication.Platform.Platform.IServerTokenAssigner serverTokenAssigner = null)
        {
            return new MessageBridge(localPort, packageHandleRegister, serverTokenAssigner);
        }


    }
}
