/*
 * Two static helpers build objects straight from their arguments: a Client.ServerConnection
 * returned as SessionInfo, and a TokenSession returned as ServerToken.
 */
using SOLTADEX.Communication.Platform.Platform;

namespace Factories
{
    internal static class ComponentFactory
    {
        public static SessionInfo CreateServerSession(string address, string account, int port)
        {
            return new Client.ServerConnection(address, account, port);
        }

        /// <summary>
        /// When tokenAssigner is omitted, null is passed to TokenSession unchanged.
        /// </summary>
        public static ServerToken CreateSessionToken(int port, ServerMode mode, IServerTokenAssigner tokenAssigner = null)
        {
            return new TokenSession(port, mode, tokenAssigner);
        }
    }
}
