/*
 * Exposes cluster-platform queries and events through ISoltadexPlatformServer. Server lookups are
 * forwarded to the object returned by serverToken.XahGoQJpddB, and the online user count to
 * serverToken.vt4GoXPeXTV. Close goes to serverToken itself, and the private On methods raise the
 * public events.
 */
using System.Collections.Generic;
using SOLTADEX.ClusterPlatform;
using SOLTADEX.Communication.Platform.Core;
using ESBasic;
using XHrNtMNUE6JI0Z2XKYX;

namespace App.Platform
{
    class PlatformServerAdapter : ISoltadexPlatformServer
    {
        ServerToken serverToken;

        public event CbGeneric<ApplicationServerInfo> ServerRegistered;

        public event CbGeneric<string> ServerUnregistered;

        public event CbGeneric<string, string, int> MessageTransfered;

        /// <summary>
        /// Each On method uses a null-conditional invoke, so raising an event with no subscribers
        /// does nothing.
        /// </summary>
        void OnServerUnregistered(string serverID)
        {
            ServerUnregistered?.Invoke(serverID);
        }

        void OnServerRegistered(ApplicationServerInfo serverInfo)
        {
            ServerRegistered?.Invoke(serverInfo);
        }

        void OnMessageTransfered(string sourceServerID, string destServerID, int messageType)
        {
            MessageTransfered?.Invoke(sourceServerID, destServerID, messageType);
        }

        public List<ApplicationServerInfo> GetAllServers()
        {
            return serverToken.XahGoQJpddB().GetAllServers();
        }

        public ApplicationServerInfo GetServer(string serverID)
        {
            return serverToken.XahGoQJpddB().GetServer(serverID);
        }

        public bool IsServerOnline(string serverID)
        {
            return serverToken.XahGoQJpddB().IsServerOnline(serverID);
        }

        public int GetOnlineUserCount()
        {
            return serverToken.vt4GoXPeXTV().GetOnlineUserCount();
        }

        /// <summary>
        /// Closes serverToken, the one object every query in this class goes through.
        /// </summary>
        public void Close()
        {
            serverToken.Close();
        }
    }
}
