/*
 * Keeps one outgoing TLS client socket per remote user ID. Configure must run first, since every
 * channel copies its transport, compressor, logger and dispatcher from holeMaker, and address
 * choice compares against publicIP. ConnectToUser picks the peer's private or public endpoint and
 * hands it to OpenChannel. OpenChannel registers the socket and raises P2PChannelOpened, or
 * disposes it if setup throws. A dropped socket triggers a sweep that removes every disconnected
 * entry and raises P2PChannelClosed for each one.
 */
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Localization;

namespace P2PChannels
{
    /// <summary>
    /// 点对点通道池。
    /// </summary>
    internal class P2PChannelManager
    {
        #region 字段
        /// <summary>
        /// 通道集合，经常会支持多个通道。另一端的用户ID为键。
        /// </summary>
        private  SafeDictionary<string, ClientSocket> channelDictionary = new SafeDictionary<string, ClientSocket>();

        /// <summary>
        /// 日志接口。
        /// </summary>
        private  ESBasic.Loggers.IAgileLogger logger;

        /// <summary>
        /// 创建通道所用的连接，通道的参数取自它。
        /// </summary>
        private  ClientSocket holeMaker;

        /// <summary>
        /// 本机的公网IP。
        /// </summary>
        private  string publicIP;
        #endregion

        #region 事件

        /// <summary>
        /// 通道建立: (string UserID, IPEndPoint RemotePeer, bool IsLocalAddress)
        /// </summary>
        public event ESBasic.CbGeneric<string, IPEndPoint, bool> P2PChannelOpened = delegate { };

        /// <summary>
        /// 通道断开：string userID
        /// </summary>
        public event ESBasic.CbGeneric<string> P2PChannelClosed = delegate { };
        #endregion


        #region 方法
        /// <summary>
        /// 设置本机公网IP、创建通道所用的连接以及日志。
        /// </summary>
        /// <param name="publicIP"></param>
        /// <param name="holeMaker"></param>
        /// <param name="logger"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void Configure(string publicIP, ClientSocket holeMaker, ESBasic.Loggers.IAgileLogger logger)
        {
            // Only stores references and does no checks. A null holeMaker surfaces later, in
            // OpenChannel, as an exception escaping ConnectToUser.
            this.publicIP = publicIP;
            this.holeMaker = holeMaker;
            this.logger = logger;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void Shutdown()
        {
            // Disposes and clears every channel without raising P2PChannelClosed.
            DisposeAllChannels();
        }
        
        /// <summary>
        /// 打开到指定用户的通道。若已存在该用户的通道，则不做任何事。
        /// </summary>
        /// <param name="userAddress"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void ConnectToUser(UserAddressInfo userAddress)
        {
            // The check looks only at the key. A registered channel that has dropped but has not
            // yet been swept still blocks a new attempt.
            if (channelDictionary.Contains(userAddress.UserID))//已打开过这个用户的通道
            {
                return;
            }

            //如果是同一个公网IP的，使用私网地址
            bool isSameLan = userAddress.P2PAddress.PublicIP == publicIP;
            // When both sides share a public IP, only the private endpoint is tried and it is
            // reported with isLocalAddr true. No public attempt follows.
            if (isSameLan)
            {
                OpenChannel(userAddress.UserID,
                       new AgileIPE(userAddress.P2PAddress.PrivateIP, userAddress.P2PAddress.PrivateTcpPort), 
                       true);
                return;
            }

            OpenChannel(userAddress.UserID,
                    new AgileIPE(userAddress.P2PAddress.PublicIP, userAddress.P2PAddress.PublicTcpPort),
                    false);

            // OpenChannel swallows setup exceptions, so success is judged only by whether the user
            // ID was added. For example, if the public socket throws in Initialize, nothing was
            // added yet, so the catch just disposes it, Contains is false here, and the private
            // endpoint is tried with isLocalAddr true.
            if (!channelDictionary.Contains(userAddress.UserID))//公网地址未能打开通道，再尝试私网地址
            {
                OpenChannel(userAddress.UserID,
                       new AgileIPE(userAddress.P2PAddress.PrivateIP, userAddress.P2PAddress.PrivateTcpPort),
                       true);
            }
        }

        /// <summary>
        /// 内部细分接口
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="remote"></param>
        /// <param name="isLocalAddr"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private  void OpenChannel(string userID, AgileIPE remote, bool isLocalAddr)
        {

            // This call sits outside the try. An exception from GetTransportInfo or
            // CreateClientSocket therefore propagates to ConnectToUser, and the private-address
            // fallback is not reached.
            ClientSocket channel = TlsStreamFactory.CreateClientSocket(holeMaker.GetTransportInfo());

            try
            {
                // The peer's messages take the server connection's codec and dispatcher.
                channel.SetCompressor(holeMaker.GetCompressor());
                channel.SetLogger(holeMaker.GetLogger());
                channel.SetDispatcher(holeMaker.GetDispatcher());
                channel.SetRetryCount(SOLTADEX.GlobalUtil.MaxLengthOfMessage);
                channel.SetConnectionState(null);
                channel.SetLocalEndPoint(remote);
                // With reconnection off, a dropped socket stays down until the sweep removes it. A
                // new channel then needs another ConnectToUser.
                channel.AutoReconnect = false;//掉线后无需重连
                channel.Initialize();

                // The handler takes no arguments, so it cannot tell which socket dropped. That is
                // why OnConnectionInterrupted scans the whole dictionary.
                channel.ConnectionInterrupted += new ESBasic.CbGeneric(OnConnectionInterrupted);

                // The entry is added before the event fires, so a P2PChannelOpened handler calling
                // HasChannel for this user sees true.
                channelDictionary.Add(userID, channel);//将通道加入本地管理容器
                P2PChannelOpened.Invoke(userID, channel.GetRemoteEndPoint().IPEndPoint, isLocalAddr);
                //(string UserID, IPEndPoint RemotePeer, bool IsLocalAddress)
            }
            catch (Exception)
            {
                // This cleanup only matters when the exception came after Add, for example from an
                // event handler. The entry is removed only if it still holds this very socket, so
                // another socket stored under the same ID stays in place.
                if (channelDictionary.Get(userID) == channel)
                {
                    channelDictionary.Remove(userID);
                }
                channel.Dispose();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private  void OnConnectionInterrupted()
        {
            try
            {
                // The scan first collects the IDs of disconnected sockets. It removes them in a
                // second loop and raises events in a third, so handlers see the dictionary already
                // pruned.
                List<string> a = new List<string>();
                foreach (string i in channelDictionary.GetKeyList())
                {
                    ClientSocket j = channelDictionary.Get(i);
                    // A null result covers a key that disappeared between GetKeyList and Get.
                    if (j != null && !j.Connected)
                    {
                        a.Add(i);
                    }
                }

                foreach (var i in a)
                {
                   channelDictionary.Remove(i);
                }

                foreach (var i in a)
                {
                    P2PChannelClosed.Invoke(i);
                }
            }
            catch (Exception o)
            {
                // Any exception ends the sweep here and is logged at High level. If a handler
                // throws, IDs after it are already removed but get no P2PChannelClosed.
                logger.Log(o, ResourceCipher.ReadEmbeddedString(29534), ESBasic.Loggers.ErrorLevel.High);
            }
        }

        /// <summary>
        /// 关闭指定的通道。
        /// </summary>
        /// <param name="userID"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void CloseChannel(string userID)
        {
            // An unknown ID is a no-op and raises no event.
            ClientSocket b = channelDictionary.Get(userID);
            if (b == null)
            {
                return;
            }

            // The order is dispose, then remove the entry, then raise P2PChannelClosed, so
            // handlers already find the user absent.
            b.Dispose();
            channelDictionary.Remove(userID);
            P2PChannelClosed.Invoke(userID);
        }
        
        /// <summary>
        /// 关闭所有通道。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void DisposeAllChannels()
        {
            // Unlike CloseChannel, this raises no P2PChannelClosed for the channels it drops.
            foreach (ClientSocket i2 in channelDictionary.GetAll())
            {
                i2.Dispose();
            }
            channelDictionary.Clear();
        }
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void OnIdle()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  bool HasChannel(string userID)
        {
            // True for any registered entry, including a socket that has disconnected but has not
            // yet been swept.
            return channelDictionary.Contains(userID);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void ForwardToChannel(string userID, Message message, bool flag, ActionTypeOnChannelIsBusy action)
        {
            // A message to an unknown user is dropped without notice. The flag and busy action go
            // to TrySendMessage unchanged.
            ClientSocket i6 = channelDictionary.Get(userID);
            if (i6 != null)
            {
                i6.TrySendMessage(message, flag, action);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  bool? IsChannelConnected(string userID)
        {
            // Three outcomes: null when no channel exists, otherwise the socket's current
            // Connected value.
            ClientSocket i = channelDictionary.Get(userID);
            if (i == null) { return null; }
            else { return i.Connected; }
        }
    }
}
