/*
 * Assigns each server token to a server ID, and the first server to ask about a token becomes its
 * owner. Lookups, removals and the full listing all go through one ObjectManager that maps token
 * to server ID. After a token is removed, the next server to ask about it claims it again.
 */
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Platform;
using ESBasic.ObjectManagement.Managers;

namespace SOLTADEX.Communication.Platform.Platform
{
    /// <summary>
    /// 服务器令牌分配器
    /// </summary>
    public class ServerTokenAssigner : IServerTokenAssigner
    {
        /// <summary>
        /// Token to owning server ID; starts empty and grows only through first-time lookups.
        /// </summary>
        private ObjectManager<string, string> serverTokenMgr = new ObjectManager<string, string>();

        /// <summary>
        /// 获取某个令牌的服务器ID
        /// </summary>
        /// <param name="sourceServerID"></param>
        /// <param name="serverToken"></param>
        /// <returns></returns>
        public string GetServerIDByToken(string sourceServerID, string serverToken)
        {
            string objValue = serverTokenMgr.Get(serverToken);

            // A null value means no owner is recorded for the token yet.
            if(objValue == null)
            {
                // Record the caller as owner and return it. For example, S1 asking for "t" stores
                // t to S1, and S2 asking for "t" later still gets S1.
                this.serverTokenMgr.Add(serverToken, sourceServerID);
                return sourceServerID;
            }

            return objValue;
        }

 

        /// <summary>
        /// 移除某个令牌
        /// </summary>
        /// <param name="serverToken"></param>
        public void RemoveToken(string serverToken)
        {
            // Frees the token, so the next server to ask about it becomes its owner.
            this.serverTokenMgr.Remove(serverToken);
        }

 

        /// <summary>
        /// 获取所有令牌
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAllServerTokens()
        {
            return this.serverTokenMgr.ToDictionary();
        }
    }
}
