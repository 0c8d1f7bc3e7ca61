/*
 * Maps server tokens to server IDs so that the first server to present a token owns it. Later
 * lookups of that token return the owner until RemoveToken deletes the entry. GetAllServerTokens
 * returns the whole map as a dictionary.
 */
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using System.Runtime.CompilerServices;
namespace SOLTADEX.Communication.Platform.Platform
{
    public class ServerTokenAssigner : IServerTokenAssigner
    {
        /// <summary>
        /// Keyed by token; each value is the ID of the server that first presented that token.
        /// </summary>
        private ObjectManager<string, string> tokenServerMap; //<Token ,ServerID>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetServerIDByToken(string sourceServerID, string serverToken)
        {
            string serverID = tokenServerMap.Get(serverToken);
            if (serverID != null)
            {
                return serverID ;
            }
            // Unknown token: the caller becomes its owner. For example, if S1 then S2 ask for
            // token t, both get S1.
            tokenServerMap.Add(serverToken, sourceServerID);
            return sourceServerID;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RemoveToken(string serverToken)
        {
            tokenServerMap.Remove(serverToken);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> GetAllServerTokens(){ return tokenServerMap.ToDictionary(); }
    }
}
