/*
 * Resolves a server token to a server ID for a requesting source server, removes tokens, and
 * returns all tokens as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Platform.Platform
{
    public interface IServerTokenAssigner
    {
        string GetServerIDByToken(string sourceServerID, string serverToken);

        void RemoveToken(string serverToken);

        Dictionary<string, string> GetAllServerTokens();
    }
}
