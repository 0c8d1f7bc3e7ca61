/*
 * Keeps a registry of application servers keyed by server ID and caches which server the next
 * logon should go to. EngineAction chooses that server and stores it in assignedServer. In
 * RoundRobin mode it takes the next server in Normal state from a shared counter; in any other
 * mode it takes the Normal server with the fewest online users. Unregistering, freezing and
 * defreezing run EngineAction at once. Registering a server or updating its user count does not.
 * GetServerToLogon only reads the cached choice, so it reflects the last EngineAction run.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Runtime.CompilerServices;
using SOLTADEX.Communication.Platform.Core;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Communication.Basic;
using ESBasic.Threading.Engines;
using ESBasic.Loggers;

class ServerManager : ServerRegistryBase, IEngineActor
{
    /// <summary>
    /// Registered servers keyed by ServerID; this is the list EngineAction scans.
    /// </summary>
    protected ObjectManager<string , ApplicationServerInfo> servers;
    /// <summary>
    /// Choice from the last EngineAction run. It is null when no server is registered or none is in
    /// Normal state.
    /// </summary>
    private SOLTADEX.Communication.Basic.ServerConfiguration assignedServer ;
    /// <summary>
    /// Round-robin position, changed only through Interlocked.Increment so concurrent runs each get
    /// their own value.
    /// </summary>
    private long assignCounter;
    private AgileCycleEngine cycleEngine;
    protected IAgileLogger logger;
    private ServerMode serverMode;
    public event ESBasic.CbGeneric<ApplicationServerInfo> ServerRegistered;
    public event ESBasic.CbGeneric<string> ServerUnregistered;
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public DateTime GetLastAssignTime(){ return lastAssignTime; } private DateTime lastAssignTime;
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public bool EngineAction()
    {
        try
        { 
            this.lastAssignTime =  DateTime.Now ;
            ApplicationServerInfo temp = null ;
            List<ApplicationServerInfo> allServers = servers.GetAllReadonly() ;
            // No servers: clear the cached choice instead of keeping one that may already have
            // been removed.
            if (allServers.Count == 0)
            {
                this.assignedServer = null ;
                return true ;
            }
            if (this.serverMode != ServerMode.RoundRobin)
            {
                for (int i = 0 ; i < allServers.Count ; i++)
                {
                    if (allServers[i].State == ApplicationServerState.Normal)
                    {
                        // Only a strictly lower count replaces the current choice, so ties keep
                        // the earliest server. For example, counts 5, 3, 3 pick the second server.
                        if (temp != null && allServers[i].OnlineUserCount >= temp.OnlineUserCount )
                        {
                            continue ;
                        }
                        temp = allServers[i] ;
                    }
                }
            }
            else
            {
                // Makes at most Count attempts. Each attempt advances the counter, so servers
                // skipped because they are not Normal still use up counter values. For example,
                // with 3 servers and the counter at 4: 5 gives index 2, and if that server is
                // Frozen, 6 gives index 0.
                for (int i = 0 ; i < allServers.Count ; i++)
                {
                    long count = System.Threading.Interlocked.Increment(ref this.assignCounter) ;
                    int index = (int)(count % allServers.Count) ;
                    if (allServers[index].State == ApplicationServerState.Normal)
                    {
                        temp = allServers[index] ;
                        break ;
                    }
                }
            }
            // temp is still null if no server is Normal, and that clears the cached choice.
            this.assignedServer = temp ;
            return true ;
        }
        catch (Exception ex)
        {
            // Logged and swallowed. The return value matches a successful run, and assignedServer
            // keeps its previous value.
            this.logger.Log(ex , "Assign server error." , ErrorLevel.High) ;
            return true;
        }
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public SOLTADEX.Communication.Basic.ServerConfiguration GetServerToLogon()
    {
        // Checks the live registry, so an empty registry returns null even before EngineAction has
        // refreshed the cached choice.
        if (this.servers.Count == 0)
        {
            return null;
        }
        return this.assignedServer ;
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void RegisterServer(ApplicationServerInfo server)
    {
        // EngineAction is not rerun here, so a new server can only be chosen after the next run.
        servers.Add(server.ServerID , server);
        if (this.ServerRegistered != null)
        {
            this.ServerRegistered(server) ;
        }
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public virtual void UnregisterServer(string serverID)
    {
        servers.Remove(serverID);
        // Recalculates before ServerUnregistered fires, so listeners see a refreshed choice.
        this.EngineAction() ;
        if (this.ServerUnregistered != null)
        {
            this.ServerUnregistered(serverID) ;
        }
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public bool IsServerOnline(string serverID){ return servers.Contains(serverID); }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void FreezeServer(string serverID)
    {
        ApplicationServerInfo temp = servers.Get(serverID) ;
        if (temp == null)
        {
            return ;
        }
        temp.SetState(ApplicationServerState.Frozen);
        // Recalculates so the frozen server stops being the cached choice.
        this.EngineAction() ;
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void DefreezeServer(string serverID)
    {
        ApplicationServerInfo temp = servers.Get(serverID) ;
        if (temp == null)
        {
            return ;
        }
        // Only Frozen servers are restored; for any other state nothing changes and no
        // recalculation runs.
        if (temp.State != ApplicationServerState.Frozen)
        {
            return ;
        }
        temp.SetState(ApplicationServerState.Normal);
        this.EngineAction() ;
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void RemoveServer(string serverID)
    {
        this.UnregisterServer(serverID) ;
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void UpdateOnlineUserCount(string serverID,int userCount)
    {
        ApplicationServerInfo temp = servers.Get(serverID) ;
        if (temp == null)
        {
            return ;
        }
        // EngineAction is not rerun, so least-loaded selection sees the new count only on its next
        // run.
        temp.LastUpdateTime = DateTime.Now ;
        temp.OnlineUserCount = userCount ;
    }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public ApplicationServerInfo GetServer(string serverID){ return this.servers.Get(serverID) ; }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public List<ApplicationServerInfo> GetAllServers(){ return this.servers.GetAllReadonly(); }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void Stop(){ this.cycleEngine.Stop() ; }
}
