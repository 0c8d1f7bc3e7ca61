/*
 * Picks the application server for the next logon from a registry of servers keyed by server ID. A
 * cycle engine started in the constructor calls EngineAction once a second, which stores its
 * choice in selectedServer; GetServerToLogon only reads that stored choice. In round-robin mode
 * the choice rotates over servers in the Normal state, and in the other mode it is the Normal
 * server with the fewest online users. Unregister, freeze and defreeze recompute the choice at
 * once, but register and user-count updates wait for the next cycle. Subscribers to the two events
 * are told after a server is added or removed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using ESBasic;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Platform.Core;
using ServerRegistry;

namespace App.ServerRegistry
{
    /// <summary>
    /// 用户分布管理器，用于返回一个当前最空闲的服务器（连接数最小的服务器）
    /// </summary>
    internal class ServerRegistry2 : Connection, ESBasic.Threading.Engines.IEngineActor
    {
        /// <summary>
        /// 服务器列表
        /// </summary>
        protected ESBasic.ObjectManagement.Managers.ObjectManager<string, ApplicationServerInfo> Servers;
        /// <summary>
        /// Written by each EngineAction pass and read by GetServerToLogon; null when no registered
        /// server is in the Normal state.
        /// </summary>
        private ServerConfiguration selectedServer;

        /// <summary>
        /// Round-robin position kept across passes and incremented with Interlocked, so calls from
        /// the engine thread and from callers do not lose steps.
        /// </summary>
        private long assignCounter = 0;
        private ESBasic.Threading.Engines.AgileCycleEngine cycleEngine;
        protected ESBasic.Loggers.IAgileLogger Logger;
        private EngineMode engineMode;
        /// <summary>
        /// Starts with no server; the engine picks the server for the next logon once a second.
        /// </summary>
        internal ServerRegistry2(EngineMode engineMode, ESBasic.Loggers.IAgileLogger logger)
        {
            // Servers and engineMode are assigned before Start because the engine thread may call
            // EngineAction, which reads both, as soon as it is started.
            this.engineMode = engineMode;
            this.Logger = logger;
            this.Servers = new ESBasic.ObjectManagement.Managers.ObjectManager<string, ApplicationServerInfo>();
            this.cycleEngine = new ESBasic.Threading.Engines.AgileCycleEngine(this);
            this.cycleEngine.DetectSpanInSecs = 1;
            this.cycleEngine.Start();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<ApplicationServerInfo> serverRegistered;
        public event CbGeneric<ApplicationServerInfo> ServerRegistered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: combine with the delegate read, publish with
                // CompareExchange only if the field still holds that delegate, and retry with the
                // newer value otherwise.
                CbGeneric<ApplicationServerInfo> cbGeneric = serverRegistered;
                CbGeneric<ApplicationServerInfo> initalValue;
                do
                {
                    initalValue = cbGeneric;
                    CbGeneric<ApplicationServerInfo> value2 = (CbGeneric<ApplicationServerInfo>)Delegate.Combine(initalValue, value);
                    cbGeneric = Interlocked.CompareExchange(ref serverRegistered, value2, initalValue);
                }
                while (cbGeneric != initalValue);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                CbGeneric<ApplicationServerInfo> cbGeneric = serverRegistered;
                CbGeneric<ApplicationServerInfo> initalValue;
                do
                {
                    initalValue = cbGeneric;
                    CbGeneric<ApplicationServerInfo> value2 = (CbGeneric<ApplicationServerInfo>)Delegate.Remove(initalValue, value);
                    cbGeneric = Interlocked.CompareExchange(ref serverRegistered, value2, initalValue);
                }
                while (cbGeneric != initalValue);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<string> serverUnregistered;
        public event CbGeneric<string> ServerUnregistered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                CbGeneric<string> cbGeneric = serverUnregistered;
                CbGeneric<string> initalValue;
                do
                {
                    initalValue = cbGeneric;
                    CbGeneric<string> value2 = (CbGeneric<string>)Delegate.Combine(initalValue, value);
                    cbGeneric = Interlocked.CompareExchange(ref serverUnregistered, value2, initalValue);
                }
                while (cbGeneric != initalValue);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<string> cbGeneric = serverUnregistered;
                CbGeneric<string> initalValue;
                do
                {
                    initalValue = cbGeneric;
                    CbGeneric<string> value2 = (CbGeneric<string>)Delegate.Remove(initalValue, value);
                    cbGeneric = Interlocked.CompareExchange(ref serverUnregistered, value2, initalValue);
                }
                while (cbGeneric != initalValue);
            }
        }

        /// <summary>
        /// Set at the start of every EngineAction pass, even one that later fails.
        /// </summary>
        private DateTime lastAssignTime;
        /// <summary>
        /// 上一次服务器分配的时间
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetLastAssignTime()
        {
            return lastAssignTime;
        }

        /// <summary>
        /// 策略是- 平均分配
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EngineAction()
        {
            bool result = false;
            try
            {
                lastAssignTime = DateTime.Now;

                List<ApplicationServerInfo> list = Servers.GetAllReadonly();
                // With no servers the previous choice is cleared, so a removed server is not
                // handed out.
                if (list.Count == 0)
                {
                    selectedServer = null;
                    return true;
                }
                ApplicationServerInfo applicationServerInfo = null;
                if (engineMode == EngineMode.RoundRobin)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // The counter is incremented before use, so from 0 the first pick is index
                        // 1: with 3 servers the counter goes 1, 2, 3 and the indices 1, 2, 0.
                        long counterValue = Interlocked.Increment(ref assignCounter);
                        // Each failed try advances the shared counter, so a pass tries at most
                        // list.Count positions; if all are frozen the choice becomes null.
                        int num = (int)(counterValue % list.Count);
                        if (list[num].State == ApplicationServerState.Normal)
                        {
                            applicationServerInfo = list[num];
                            break;
                        }
                    }
                    selectedServer = applicationServerInfo;
                    return true;
                }
                // Least-users mode: the first Normal server is the starting candidate and is
                // replaced only by a strictly smaller count, so ties keep the earlier one. With
                // counts 5, 3, 3 the pick is index 1.
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].State == ApplicationServerState.Normal)
                    {
                        if (applicationServerInfo == null)
                        {
                            applicationServerInfo = list[j];
                            continue;
                        }
                        if (list[j].OnlineUserCount < applicationServerInfo.OnlineUserCount)
                        {
                            applicationServerInfo = list[j];
                        }
                    }
                }
                selectedServer = applicationServerInfo;
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and the pass still returns true, as every other path does;
                // selectedServer keeps its previous value.
                Logger.Log(e, Localization.ResourceCipher.ReadEmbeddedString(23832), ESBasic.Loggers.ErrorLevel.High);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 获取登录的服务器
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServerConfiguration GetServerToLogon()
        {
            // Returns null once the registry is empty, even before the next pass clears
            // selectedServer.
            if (Servers.Count == 0)
            {
                return null;
            }
            return selectedServer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterServer(ApplicationServerInfo applicationServerInfo)
        {
            // No recompute here, so a new server can be chosen from the next engine pass, about
            // one second later.
            Servers.Add(applicationServerInfo.ServerID, applicationServerInfo);

            // Handlers run on the caller's thread after the server is already stored.
            if (serverRegistered != null)
            {
                serverRegistered(applicationServerInfo);
            }
        }

        /// <summary>
        /// 注销服务器
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UnregisterServer(string serverID)
        {
            Servers.Remove(serverID);
            // Recomputes at once so the removed server is not returned as the logon target until
            // the next cycle.
            EngineAction();

            if (serverUnregistered != null)
            {
                serverUnregistered(serverID);
            }
        }

        /// <summary>
        /// 服务器是否在线
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsServerOnline(string serverID)
        {
            return Servers.Contains(serverID);
        }

        /// <summary>
        /// 将服务器设置为冻结状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FreezeServer(string serverID)
        {
            // Unknown IDs are ignored; a found server is frozen and the choice is recomputed to
            // move off it.
            ApplicationServerInfo applicationServerInfo = Servers.Get(serverID);
            if (applicationServerInfo != null)
            {
                applicationServerInfo.SetState(ApplicationServerState.Frozen);
                EngineAction();
            }
        }

        /// <summary>
        /// 将服务器解除冻结状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DefreezeServer(string serverID)
        {
            ApplicationServerInfo applicationServerInfo = Servers.Get(serverID);
            if (applicationServerInfo == null)
            {
                return;
            }
            // Only a Frozen server is set back to Normal; any other state is left as it is.
            if (applicationServerInfo.State != ApplicationServerState.Frozen)
            {
                return;
            }
            applicationServerInfo.SetState(ApplicationServerState.Normal);
            EngineAction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveServer(string serverIdentity)
        {
            // Goes through the virtual UnregisterServer, so an override also applies here.
            UnregisterServer(serverIdentity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateOnlineUserCount(string serverIdentity, int newCount)
        {
            ApplicationServerInfo applicationServerInfo = Servers.Get(serverIdentity);
            if (applicationServerInfo == null)
            {
                return;
            }
            // The new count affects least-users selection only from the next engine pass; unknown
            // IDs are ignored.
            applicationServerInfo.LastUpdateTime = DateTime.Now;
            applicationServerInfo.OnlineUserCount = newCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationServerInfo GetServer(string key)
        {
            return Servers.Get(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ApplicationServerInfo> GetAllServers()
        {
            return Servers.GetAllReadonly();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopEngine()
        {
            // After this the choice changes only through unregister, freeze or defreeze, which
            // call EngineAction directly.
            cycleEngine.Stop();
        }
    }
}
