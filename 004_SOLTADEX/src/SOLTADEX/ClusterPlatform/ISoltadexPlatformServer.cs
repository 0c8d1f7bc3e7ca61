/*
 * Declares a cluster platform server that reports whether a server is online, looks servers up,
 * counts online users, and raises events for server registration, unregistration and message
 * transfers.
 */
using ESBasic;
using SOLTADEX.Communication.Platform.Core;
using System.Collections.Generic;

namespace SOLTADEX.ClusterPlatform
{
    public interface ISoltadexPlatformServer
    {
        event CbGeneric<ApplicationServerInfo> ServerRegistered;
        event CbGeneric<string> ServerUnregistered;
        event CbGeneric<string, string, int> MessageTransfered;

        bool IsServerOnline(string serverID);
        int GetOnlineUserCount();
        ApplicationServerInfo GetServer(string serverID);
        List<ApplicationServerInfo> GetAllServers();
        void Close();
    }

}
