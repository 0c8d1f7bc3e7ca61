/*
 * Presents a MessageBridge channel as the cluster platform server. It relays the channel's server
 * registration, unregistration and transfer events to its own subscribers and forwards each query
 * to the channel. The channel is created once in the constructor and shared by every method. Close
 * shuts that single channel down.
 */
using System.Collections.Generic;

namespace App.ClusterProxy
{
    /// <summary>
    /// This class implements the SOLTADEX Cluster Platform Server.
    /// </summary>
    class PlatformServerProxy : SOLTADEX.ClusterPlatform.ISoltadexPlatformServer
    {
        #region Private Properties
        private Transfers.ChannelBase channel;
        #endregion

        /// <summary>
        /// Starts the cluster server on the port (as ConnectionFactory.CreateServerContext builds it, with no
        /// token assigner) and passes its registry's and its relay's events on.
        /// </summary>
        public PlatformServerProxy(int platformServerPort)
        {
            // RoundRobin mode and a null third argument are fixed here, so the port is the only
            // choice left to the caller.
            this.channel = new Network.Factories.MessageBridge(platformServerPort, SOLTADEX.Communication.Platform.Core.EngineMode.RoundRobin, null);
            // The registration events come from the channel's transfer state, while
            // MessageTransfered comes from the channel itself.
            this.channel.GetTransferState().ServerRegistered += this.OnServerRegistered;
            this.channel.GetTransferState().ServerUnregistered += this.OnServerUnregistered;
            this.channel.MessageTransfered += this.OnMessageTransfered;
        }

        #region Interface Members
        #region Events
        public event ESBasic.CbGeneric<SOLTADEX.Communication.Platform.Core.ApplicationServerInfo> ServerRegistered;
        public event ESBasic.CbGeneric<string> ServerUnregistered;
        public event ESBasic.CbGeneric<string, string, int> MessageTransfered;
        #endregion
        #region Event Invokers
        private void OnServerUnregistered(string serverName)
        {
            // The null-conditional call raises nothing when no one has subscribed, so such events
            // are dropped without error.
            ServerUnregistered?.Invoke(serverName);
        }
        private void OnServerRegistered(SOLTADEX.Communication.Platform.Core.ApplicationServerInfo serverInfo)
        {
            ServerRegistered?.Invoke(serverInfo);
        }
        private void OnMessageTransfered(string src, string des, int size)
        {
            MessageTransfered?.Invoke(src, des, size);
        }
        #endregion
        #region Methods
        public List<SOLTADEX.Communication.Platform.Core.ApplicationServerInfo> GetAllServers()
        {
            // Each query calls GetTransferState anew rather than keeping the state in a field.
            return this.channel.GetTransferState().GetAllServers();
        }
        public SOLTADEX.Communication.Platform.Core.ApplicationServerInfo GetServer(string serverName)
        {
            return this.channel.GetTransferState().GetServer(serverName);
        }
        public bool IsServerOnline(string serverName)
        {
            return this.channel.GetTransferState().IsServerOnline(serverName);
        }
        public int GetOnlineUserCount()
        {
            // The online user count comes from GetProgress, not from the transfer state that the
            // server queries use.
            return this.channel.GetProgress().GetOnlineUserCount();
        }
        public void Close()
        {
            this.channel.Close();
        }
        #endregion
        #endregion
    }
}
