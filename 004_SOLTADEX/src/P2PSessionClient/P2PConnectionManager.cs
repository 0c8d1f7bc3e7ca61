using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ESBasic.Collections;
using P2PSession = SOLTADEX.Communication.Plus.Application.P2PSession;
using System.Threading.Tasks;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using Messages;
using Resources;

namespace P2PSessionClient
{
    /// <summary>
    /// P2P网络（可自动在P2PTunnel与UDP之间进行切换）
    /// </summary>
    internal class P2PConnectionManager : P2PChannelManager, IMessageSender, IDisposable
    {
        private EventSafeTrigger trigger = new EventSafeTrigger();
       
        private String account;
        private IPEndPoint localUdpIpe;

        /// <summary>
        /// 存储正在处于连接进程中的对方。
        /// </summary>
        private SortedArray<string> SortedAccountOnOpening = new SortedArray<string>();

        private CbGeneric<string> channelFailed;
        private P2PChannelService.P2PChannelManager p2pTun;
        private P2PChannelManagement.P2PChannelManager cliTun;
        private IMessageRouter serverClient;
        private ClientSocket tunnel;
        private P2PSession.P2PSessionMessageTypeRoom messageTypeRoom;
        private IAgileLogger logger;
        private ChannelPolicy channelMode;
        private AgileIPE ipe;

        /// <summary>
        /// 当所有的P2P通道都关闭时触发。
        /// </summary>
        public event CbGeneric AllP2PChannelClosed;

        /// <summary>
        /// 在P2P通道打开时触发。
        /// </summary>
        public event CbGeneric<DeviceRequest> P2PChannelOpened;

        /// <summary>
        /// 在P2P通道关闭时触发。
        /// </summary>
        public event CbGeneric<DeviceRequest> P2PChannelClosed;

        /// <summary>
        /// 添加P2P通道建立失败时的处理器。
        /// </summary>
        public void AddChannelFailedHandler(CbGeneric<string> handler)
        {
            // A handler added twice is called twice, and each removal drops only one copy.
            this.channelFailed += handler;
        }

        /// <summary>
        /// 移除P2P通道建立失败时的处理器。
        /// </summary>
        public void RemoveChannelFailedHandler(CbGeneric<string> handler)
        {
            this.channelFailed -= handler;
        }

        internal P2PChannelService.P2PChannelManager GetClientChannelManager()
        {
            return this.p2pTun;
        }

        internal P2PChannelManagement.P2PChannelManager GetRelayChannelManager()
        {
            return this.cliTun;
        }

        internal void SetServerClient(IMessageRouter client)
        {
            this.serverClient = client;
        }

        public void SetNatConnection(ClientSocket connection)
        {
            this.tunnel = connection;
        }

        /// <summary>
        /// 在P2P相关模式下，需要指定的消息类型空间。
        /// </summary>
        public void SetMessageRoomType(P2PSession.P2PSessionMessageTypeRoom room)
        {
            this.messageTypeRoom = room;
        }

        /// <summary>
        /// 在P2P相关模式下，需要设置的日志记录器。
        /// </summary>
        public void SetLogger(IAgileLogger value)
        {
            // A null logger becomes an empty logger, so later Log calls need no null check.
            IAgileLogger agileLogger;
            if (value != null)
            {
                agileLogger = value;
            }
            else
            {
                agileLogger = new EmptyAgileLogger();
            }
            this.logger = agileLogger;
        }

        /// <summary>
        /// 获取使用的通道模式。
        /// </summary>
        public ChannelPolicy GetChannelPolicy()
        {
            return this.channelMode;
        }

        /// <summary>
        /// 设置使用的通道模式。
        /// </summary>
        public void SetChannelPolicy(ChannelPolicy policy)
        {
            this.channelMode = policy;
        }

        /// <summary>
        /// 设置本地地址。
        /// </summary>
        public void SetLocalAddress(AgileIPE address)
        {
            this.ipe = address;
        }

        /// <summary>
        /// 打开P2P通道，为实现P2P通信做好准备。
        /// </summary>
        /// <param name="account">本地的账户。</param>
        public void Initialize(string account, bool force)
        {
            this.account = account;
            // Requires SetNatConnection, SetServerClient, SetMessageRoomType, SetLogger and
            // SetLocalAddress to have been called first, because tunnel and serverClient are used
            // directly here.
            this.tunnel.ConnectionInterrupted +=
                new CbGeneric(this.OnTunnelConnectionInterrupted);
            this.tunnel.ConnectionRebuildSucceed +=
                new CbGeneric(this.RaiseP2PTunnelConnectionRebuildSucceedEvent);
            this.cliTun = new P2PChannelManagement.P2PChannelManager(this.tunnel, this.messageTypeRoom, this.logger);
            // Both managers feed the same raise methods, so subscribers get the same events
            // whichever path opened or closed the link.
            this.cliTun.P2PChannelClosed +=
                new CbGeneric<DeviceRequest>(this.RaiseP2PChannelClosedEvent);
            this.cliTun.P2PChannelOpened +=
                new CbGeneric<DeviceRequest>(this.RaiseP2PChannelOpenedEvent);
            this.p2pTun = new P2PChannelService.P2PChannelManager(this.ipe, this.tunnel, this.messageTypeRoom, force, this.logger);
            this.p2pTun.P2PChannelClosed +=
                new CbGeneric<DeviceRequest>(this.RaiseP2PChannelClosedEvent);
            this.p2pTun.P2PChannelOpened +=
                new CbGeneric<DeviceRequest>(this.RaiseP2PChannelOpenedEvent);
            this.p2pTun.AddReadyHandler(new CbGeneric(this.OnP2PChannelManagerReady));
            // The NAT UDP endpoint comes from the server. Its address is used as our public IP by
            // both managers and in the address comparison in DoTryBuildP2PChannelOrTunnel.
            this.localUdpIpe = this.serverClient.GetNatUdpInfo();

            this.cliTun.Initialize(this.account, this.tunnel.Port, this.localUdpIpe.Address.ToString());
            this.p2pTun.Start(this.account, this.localUdpIpe.Address.ToString(), this.serverClient);
            // The address is published once right after start. The ready handler publishes it
            // again each time p2pTun signals ready.
            this.OnP2PChannelManagerReady();
        }

        private void OnP2PChannelManagerReady()
        {
            this.serverClient.UpdateP2PAddress(new P2PAddress(this.localUdpIpe.Address.ToString(), this.tunnel.GetServerIP(), this.tunnel.Port, this.localUdpIpe.Port, this.p2pTun.GetSocketPort(), this.p2pTun.GetLocalPort()));
        }

        private void RaiseP2PChannelOpenedEvent(DeviceRequest address)
        {
            // Events are raised asynchronously through the trigger, not on the manager's thread.
            this.trigger.ActionAsyn(ResourceStringDecoder.DecodeResourceString(28836), this.P2PChannelOpened, address);
        }

        private void RaiseP2PChannelClosedEvent(DeviceRequest address)
        {
            this.trigger.ActionAsyn(ResourceStringDecoder.DecodeResourceString(28872), this.P2PChannelClosed, address);
        }

        private void RaiseP2PTunnelConnectionRebuildSucceedEvent()
        {
            // After a rebuild, nothing is refreshed unless the backup UDP server reconnect
            // succeeds.
            bool flag = this.tunnel.ReconnectToBackupUdpServer();
            if (!flag)
            {
                return;
            }
            // The new endpoint replaces the field, so later address comparisons use it.
            IPEndPoint localUdpIpe = this.serverClient.GetNatUdpInfo();
            this.localUdpIpe = localUdpIpe;
            this.cliTun.StartChannels();
            this.p2pTun.RetryHandshake();
            this.serverClient.UpdateP2PAddress(new P2PAddress(localUdpIpe.Address.ToString(), this.tunnel.GetServerIP(), this.tunnel.Port, localUdpIpe.Port, this.p2pTun.GetSocketPort(), this.p2pTun.GetLocalPort()));
        }

        private void OnTunnelConnectionInterrupted()
        {
            // On interruption both managers are torn down and one AllP2PChannelClosed event is
            // raised for all peers.
            this.cliTun.CloseAllChannels();
            this.p2pTun.Reset();
            this.trigger.ActionAsyn(ResourceStringDecoder.DecodeResourceString(28908), this.AllP2PChannelClosed);
        }

        /// <summary>
        /// 尝试通过P2P方式，后备通过tunnel方式与对方进行通信。
        /// </summary>
        /// <param name="account">对方的账户。</param>
        /// <remarks>
        /// 当该方法返回后，并不意味着P2P通道已经建立。可根据相关事件进行判断。
        /// </remarks>
        public void ConnectToPeer(string account)
        {
            // Nothing is attempted when channels are disabled, the server connection is down, a
            // link already exists, or an attempt for this account is in progress.
            if (this.channelMode == ChannelPolicy.Disabled)
            {
                return;
            }
            if (!this.tunnel.Connected)
            {
                return;
            }
            if (this.IsP2PChannelExist(account))
            {
                return;
            }
            // The check and the Add are made together under a lock, so two near-simultaneous
            // calls for one account cannot both start an attempt.
            lock (this.SortedAccountOnOpening)
            {
                if (this.SortedAccountOnOpening.Contains(account))
                {
                    return;
                }
                this.SortedAccountOnOpening.Add(account);
            }
            // Building a link blocks with sleeps and server calls, about 10 seconds or more in
            // total, so it runs on the thread pool and this method returns at once.
            Task.Run(delegate
            {
                this.DoTryBuildP2PChannelOrTunnel(account);
            });
        }

        private void DoTryBuildP2PChannelOrTunnel(string account)
        {
            try
            {
                try
                {
                    // ConnectToPeer marked the account as opening; it stays marked for the whole
                    // attempt and is removed in the finally block, so ConnectToPeer skips repeat
                    // requests while this runs but allows a new try after success, failure or an
                    // exception.
                    P2PSession.UserAddressInfo info = this.serverClient.GetUserAddressInfo(account);
                    if (info == null)
                    {
                        return;
                    }
                    // The wait below runs only when the peer's address is unknown or its public IP
                    // differs from our own NAT address.
                    if (info.P2PAddress == null || info.P2PAddress.PublicIP != this.localUdpIpe.Address.ToString())
                    {
                        int retry = 0;
                        // Polls the server up to 10 times, 500 ms apart (about 5 seconds), until
                        // the peer reports a non-zero public UDP port. It may still end with no
                        // address, and then no link is tried.
                        while ((info.P2PAddress == null || info.P2PAddress.PublicUdpPort == 0) && retry < 10)
                        {
                            Thread.Sleep(500);
                            info = this.serverClient.GetUserAddressInfo(account);
                            retry++;
                        }
                    }
                    if (info.P2PAddress != null)
                    {
                        // TunnelOnly skips the direct link and P2POnly skips the relay. Any other
                        // mode tries both, direct first.
                        if (this.channelMode != ChannelPolicy.TunnelOnly)
                        {
                            this.p2pTun.ConnectToUser(info);
                            if (!this.p2pTun.IsP2PChannelExist(account))
                            {
                                // If the first direct try did not open a link, the server asks the
                                // peer to connect toward us. After 2 seconds we try once more.
                                this.serverClient.RequestPeerP2PConnect(account);
                                Thread.Sleep(2000);
                                if (!this.p2pTun.IsP2PChannelExist(account))
                                {
                                    this.p2pTun.ConnectToUser(info);
                                }
                            }
                        }
                        if (this.channelMode != ChannelPolicy.P2POnly)
                        {
                            this.cliTun.ProcessUserAddress(info);
                            if (!this.cliTun.IsP2PChannelExist(account))
                            {
                                // Same pattern for the relay, with a 3 second wait before the
                                // second try.
                                this.serverClient.RequestPeerTunnelConnect(account);
                                Thread.Sleep(3000);
                                if (!this.cliTun.IsP2PChannelExist(account))
                                {
                                    this.cliTun.ProcessUserAddress(info);
                                }
                            }
                        }
                    }
                    // Failure handlers fire only when neither manager holds a channel for the
                    // account. They run on the background thread.
                    if (!this.IsP2PChannelExist(account))
                    {
                        if (this.channelFailed != null)
                        {
                            this.channelFailed(account);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and still counts as a failure unless a link opened
                    // before the exception.
                    this.logger.Log(ex, string.Format(ResourceStringDecoder.DecodeResourceString(28950), account), ErrorLevel.High);
                    if (!this.IsP2PChannelExist(account))
                    {
                        if (this.channelFailed != null)
                        {
                            this.channelFailed(account);
                        }
                    }
                }
            }
            finally
            {
                this.SortedAccountOnOpening.Remove(account);
            }
        }

        /// <summary>
        /// 判断指定账户的P2P通道是否已经打开。
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool IsP2PChannelExist(string account)
        {
            return cliTun.IsP2PChannelExist(account) || p2pTun.IsP2PChannelExist(account);
        }

        /// <summary>
        /// 向指定的目标账户发送消息；当无可用的通道时返回false。
        /// </summary>
        public bool SendMessage(string account, Message message, bool needConfirm, ActionTypeOnChannelIsBusy actionOnBusy)
        {
            // The relay is tried first, and the direct link only if the relay returns false. False
            // means neither could send.
            return this.cliTun.SendMessage(account, message, needConfirm, actionOnBusy) ||
                this.p2pTun.SendMessage(account, message, needConfirm, actionOnBusy);
        }

        public Dictionary<string, DeviceRequest> GetAllChannels()
        {
            // On duplicate accounts the relay entry wins, and direct entries are added only for
            // missing keys.
            var dic= cliTun.GetP2PChannels();
            foreach (var item in this.p2pTun.GetAllChannels())
            {
                if (!dic.ContainsKey(item.Key))
                {
                    dic.Add(item.Key,item.Value);
                }
            }
            return dic;
        }
        public DeviceRequest GetChannel(string account)
        {
            // The relay channel is preferred. Null when neither manager knows the account.
            var rbAddress = cliTun.GetP2PChannel(account);
            if (rbAddress == null)
            {
                rbAddress = p2pTun.GetChannel(account);
            }
            return rbAddress;
        }

        /// <summary>
        /// 关闭与指定账户之间的P2P通道。
        /// </summary>
        /// <param name="account"></param>
        public void CloseP2PChannel(string account)
        {
            this.cliTun.CloseChannel(account);
            this.p2pTun.DisconnectUser(account);
        }

        /// <summary>
        /// 获取与指定账户之间的P2P通道状态。
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool? GetChannelOpenState(string account)
        {
            // Relay status is preferred. Null means neither manager has a channel for the account.
            bool? isOverTcp = cliTun.GetChannelStatus(account);
            if (isOverTcp != null)
            {
                return isOverTcp;
            }
            else
            {
                isOverTcp = p2pTun.CheckChannelConnected(account);
                if (isOverTcp != null)
                {
                    return isOverTcp;
                }
            }
            return null;
        }

        public ChannelStatus GetChannelStatus()
        {
            return this.p2pTun.GetUdpSessionService();
        }

        /// <summary>
        /// 当使用完毕后需要调用该方法进行清理。
        /// </summary>
        public void Dispose()
        {
            // Disposes the direct manager first, then the relay.
            this.p2pTun.Dispose();
            this.cliTun.Dispose();
        }
    }
}
