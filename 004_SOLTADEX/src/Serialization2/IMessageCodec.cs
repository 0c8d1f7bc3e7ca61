using SOLTADEX.Communication.Basic;
using ConnectionStatus;
using Protocol2;
using esbasic = ESBasic;
using Cloning;

namespace Serialization2
{
    /// <summary>
    /// Adds a session token and session lookup by ID to client options and a connection kind.
    /// </summary>
    interface IMessageCodec : jTrLam7WTZ6mnj6nwSq.ClientOptions, Encoding2.ConnectionKind
    {
        byte[] GetSessionToken();
        IParseResult ResolveSession(string sessionID);
        bool IsRegistered(string sessionID);
    }
}
