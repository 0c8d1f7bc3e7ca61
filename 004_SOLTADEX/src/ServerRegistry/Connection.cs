/*
 * Registry of application servers keyed by string ID: events report registration with full info
 * and unregistration with only the ID, and callers pick a server configuration to log on to, check
 * online state, freeze, defreeze, remove, fetch one or list all.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Platform.Core;

namespace ServerRegistry
{
    interface Connection
    {
        event ESBasic.CbGeneric<ApplicationServerInfo> ServerRegistered;
        event ESBasic.CbGeneric<string> ServerUnregistered;

        ServerConfiguration GetServerToLogon();
        DateTime GetLastAssignTime();
        bool IsServerOnline(string serverID);
        void FreezeServer(string serverID);
        void DefreezeServer(string serverID);
        void RemoveServer(string serverID);
        ApplicationServerInfo GetServer(string serverID);
        List<ApplicationServerInfo> GetAllServers();
    }
}
