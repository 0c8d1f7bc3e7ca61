using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Helpers;
using ESBasic.Security;
using SOLTADEX.Communication.Basic;
using App.Transport;
using Framing;
using Localization;
using ReliableUdp;
using Sessions;

namespace App.UdpSessions
{
    partial class UdpSessionServer :
         IUdpServer,
         UdpSocket,
         ChannelStatistics
    {
        #region Fields

        private volatile bool isDisposed = false;
        private IAgileLogger logger;
        private ConnectionLock messageHandler;
        private UdpChannel udpDaemon;
        private int maxMsgBodySize;
        private int sessionIdleTimeMinutes;
        private EventSafeTrigger keepAliveTrigger = null;
        private SafeDictionary<IPEndPoint, ReliableChannel> udpSessions = new SafeDictionary<IPEndPoint, ReliableChannel>();
        private SafeDictionary<IPEndPoint, ReliableSession> udpConnections = new SafeDictionary<IPEndPoint, ReliableSession>();
        private string applicationKey;

        #endregion

        #region Events

        private event CbGeneric<IPEndPoint, byte[]> DataReceived;

        public event CbGeneric<ConnectionBase> UdpSessionOpened;

        public event CbGeneric<ConnectionBase, CloseReason> UdpSessionClosed;

        public void AddDataReceivedHandler(CbGeneric<IPEndPoint, byte[]> handler)
        {
            this.DataReceived += handler;
        }

        public void RemoveDataReceivedHandler(CbGeneric<IPEndPoint, byte[]> handler)
        {
            this.DataReceived -= handler;
        }

        #endregion

        public string GetApplicationKey()
        {
            return this.applicationKey;
        }

        #region Constructors

        public UdpSessionServer(UdpChannel udpDaemon, int maxMsgBodySize, IAgileLogger logger, ConnectionLock messageHandler)
            : this(udpDaemon, maxMsgBodySize, logger, messageHandler, "")
        {
        }

        #endregion

        private void SetChannelMtu(IPEndPoint udpId, string sessionId, ushort mtu)
        {
            ReliableChannel udpSession = this.udpSessions.Get(udpId);
            if (udpSession != null)
            {
                udpSession.SetMtu(mtu);
            }
        }

        private void ClosePeer(IPEndPoint udpId)
        {
            ReliableChannel udpSession = this.udpSessions.Get(udpId);
            if (udpSession != null)
            {
                udpSession.Close(CloseReason.PeerClosed, false);
                this.RemoveConnection(udpSession, CloseReason.PeerClosed);
            }

            ReliableSession udpConnection = this.udpConnections.Get(udpId);
            if (udpConnection == null)
            {
                return;
            }
            udpConnection.Close(CloseReason.PeerClosed, false);
            this.RemoveConnection(udpConnection, CloseReason.PeerClosed);
        }

        public void Initialize()
        {

        }

        #region Receive

        private void OnDatagramReceived(IPEndPoint sourceAddress, byte[] data)
        {
            try
            {
                FrameHeader ioBuffer = FrameHeader.Parse(data);
                if (ioBuffer == null)
                    return;
                switch (ioBuffer.GetKind())
                {
                    case 0:
                        {
                            FramedPayload dataMessage = FramedPayload.Q7GxREI72lB(data, 4, ioBuffer.GetLength());
                            this.ConnectSession(ioBuffer.GetFlags(), dataMessage.J6ixROKiA37(), sourceAddress, new AgileIPE(dataMessage.TADxRTYHaix(), dataMessage.kZ1xRcWyJUN()));
                            break;
                        }
                    case 1:
                        {
                            ControlMessage controlMessage = ControlMessage.lAVxUxWaeuX(data, 4, ioBuffer.GetLength());
                            this.OpenChannel(sourceAddress, controlMessage.csMxUdtRHaK());
                            break;
                        }
                    case 2:
                        {
                            ReliableSession connection = this.udpConnections.Get(sourceAddress);
                            if (connection != null && connection.Status() == ioBuffer.GetFlags())
                            {
                                DataMessage packet = DataMessage.OthxUZib31f(data, 4, ioBuffer.GetLength());
                                connection.ProcessPacket(packet);
                            }
                            break;
                        }
                    case 4:
                        {
                            AckBatch ackBatch = AckBatch.ItHxU58tDSj(data, 4, ioBuffer.GetLength());
                            ReliableChannel udpSession6 = this.udpSessions.Get(sourceAddress);
                            if (udpSession6 == null)
                            {
                                return;
                            }
                            udpSession6.UpdatePeerRtt(ackBatch, true);
                            break;
                        }
                    case 5:
                        {
                            this.ClosePeer(sourceAddress);
                            break;
                        }
                    case 6:
                        {
                            ReliableSession connection = this.udpConnections.Get(sourceAddress);
                            if (connection != null)
                            {
                                connection.TouchActivity();
                            }
                            break;
                        }
                    case 7:
                        {
                            ReliableSession connection = this.udpConnections.Get(sourceAddress);
                            if (connection == null || connection.Status() != ioBuffer.GetFlags())
                            {
                                return;
                            }
                            PacketHeader2 header = PacketHeader2.dlmxUTR2mT9(data, 4, ioBuffer.GetLength());
                            ushort port = (ushort)(44 + header.OhYBIMMWZeW());
                            this.messageHandler.CpOBNMlIm89(connection.UserName(), port);
                            break;
                        }
                }
            }
            catch (Exception ee)
            {
                this.logger.Log(ee, ResourceCipher.ReadEmbeddedString(41896), ErrorLevel.Standard);
            }
        }

        private void FlowControlLoop()
        {
            int nLoops = 10;
            int loopIndex = 0;
            while (!this.isDisposed)
            {
                try
                {
                    Thread.Sleep(10);
                    foreach (ReliableSession udpConnection in this.udpConnections.GetAllReadonly())
                    {
                        udpConnection.AdjustWindow(10);
                    }
                    if ((loopIndex % nLoops) == 0)
                    {
                        foreach (ReliableChannel udpSession6 in this.udpSessions.GetAllReadonly())
                        {
                            udpSession6.Tick(100);
                        }
                    }
                    loopIndex++;
                }
                catch (Exception ee)
                {
                    this.logger.Log(ee, ResourceCipher.ReadEmbeddedString(42070), ErrorLevel.Standard);
                }
            }
        }

        private void MaintenanceLoop()
        {
            int loopIndex = 0;
            int nLoops = 50;
            while (!this.isDisposed)
            {
                Thread.Sleep(100);
                try
                {
                    foreach (ReliableSession connection in this.udpConnections.GetAllReadonly())
                    {
                        AckBatch pingMessage = connection.TakeAckBatch();
                        if (pingMessage != null)
                        {
                            this.messageHandler.C68BgFh2jQP(connection.RemoteEndPoint(), pingMessage);
                        }
                    }
                    if ((loopIndex % nLoops) == 0)
                    {
                        foreach (ReliableChannel udpSession6 in this.udpSessions.GetAllReadonly())
                        {
                            udpSession6.ReceiveLoop();
                            udpSession6.CheckIdle();
                        }
                        foreach (ReliableSession connection in this.udpConnections.GetAllReadonly())
                        {
                            connection.CheckTimeout();
                        }
                    }

                    loopIndex++;

                }
                catch (Exception ee)
                {
                    this.logger.Log(ee, ResourceCipher.ReadEmbeddedString(42226), ErrorLevel.Standard);
                }
            }
        }

        #endregion

        #region Sessions

        private void UpdateSessionRtt(IPEndPoint udpId, AckBatch ping)
        {
            ReliableChannel udpSession6 = this.udpSessions.Get(udpId);
            if (udpSession6 != null)
            {
                udpSession6.UpdatePeerRtt(ping, false);
            }
        }

        private void HandleChannelRequest(IPEndPoint udpId, string address)
        {
            this.OpenChannel(udpId, address);
        }

        private void OpenChannel(IPEndPoint udpId, string address)
        {
            ReliableChannel udpSession6 = new ReliableChannel(this.udpDaemon, udpId, address, this.sessionIdleTimeMinutes);
            udpSession6.AddClosed(new CbGeneric<ConnectionBase, CloseReason>(this.OnConnectionClosed));

            this.udpSessions.Add(udpId, udpSession6);

            ReliableSession udpConnection = this.udpConnections.Get(udpId);
            if (udpConnection != null)
            {
                udpConnection.SetIsBusy(true);
            }

            this.keepAliveTrigger.Action<ConnectionBase>(ResourceCipher.ReadEmbeddedString(42384), this.UdpSessionOpened, udpSession6);
        }

        private void OnConnectionClosed(ConnectionBase udpConnOrUdpSessionSender, CloseReason reason)
        {
            this.RemoveConnection(udpConnOrUdpSessionSender, reason);
        }

        public void SendHandshake(IPEndPoint udpId)
        {
            var ioBuffer = AckPacket.OXHxXdw7R5m(this.applicationKey, udpId);
            byte[] datagram = ioBuffer.zI8xXsnGYup();
            this.udpDaemon.Send(datagram, udpId);
        }

        public void ConnectSession(byte action, string sessionId, IPEndPoint udpIdPeer2, AgileIPE peer2)
        {
            ReliableSession connection = this.udpConnections.Get(udpIdPeer2);
            if (connection != null)
            {
                if (connection.Status() == action)
                {
                    return;
                }
                connection.Close(CloseReason.Replaced, false);
                this.RemoveConnection(connection, CloseReason.Replaced);
            }

            connection = new ReliableSession(this.udpDaemon, action, udpIdPeer2, sessionId, this.sessionIdleTimeMinutes);
            connection.SetIsBusy(this.udpSessions.Get(udpIdPeer2) != null);
            connection.AddDataReceived(new CbGeneric<ConnectionBase, byte[]>(this.OnConnectionDataReceived));
            connection.AddStateChanged(new CbGeneric<ConnectionBase, CloseReason>(this.OnConnectionClosed));
            this.udpConnections.Add(udpIdPeer2, connection);

            this.keepAliveTrigger.Action<ConnectionBase>(ResourceCipher.ReadEmbeddedString(42384), this.UdpSessionOpened, connection);

            AckPacket ack = AckPacket.DTaxXHTZ86n(this.applicationKey);
            byte[] datagram = ack.zI8xXsnGYup();
            this.udpDaemon.Send(datagram, udpIdPeer2);

            this.messageHandler.inKBNQ9UhwC(sessionId, peer2, this.applicationKey);
        }

        private void OnConnectionDataReceived(ConnectionBase p2PSession, byte[] triggerCode)
        {
            if (this.DataReceived != null)
                this.DataReceived(p2PSession.RemoteEndPoint(), triggerCode);
        }

        public void Transmit(byte[] datagram, IPEndPoint udpEndPoint)
        {
            this.Send(datagram, udpEndPoint);
        }

        public void Send(byte[] datagram, IPEndPoint udpEndPoint)
        {
            if (datagram.Length > this.maxMsgBodySize)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(42420));
            }

            ReliableChannel udpSession = this.udpSessions.Get(udpEndPoint);
            if (udpSession == null)
            {
                return;
            }
            udpSession.Send(datagram);
        }

        private void RemoveConnection(ConnectionBase udpConnOrUdpSessionSender, CloseReason reason)
        {
            if (udpConnOrUdpSessionSender.IsAlive())
            {
                this.udpSessions.Remove(udpConnOrUdpSessionSender.RemoteEndPoint());
            }
            else
            {
                this.udpConnections.Remove(udpConnOrUdpSessionSender.RemoteEndPoint());
            }

            this.keepAliveTrigger.Action<ConnectionBase, CloseReason>(ResourceCipher.ReadEmbeddedString(42464), this.UdpSessionClosed, udpConnOrUdpSessionSender, reason);
        }

        public void CloseSession(IPEndPoint udpId)
        {
            ReliableChannel udpSender = this.udpSessions.Get(udpId);
            if (udpSender != null)
            {
                udpSender.Close(CloseReason.UserClose, false);
                this.RemoveConnection(udpSender, CloseReason.UserClose);
            }

            ReliableSession udpConnection = this.udpConnections.Get(udpId);
            if (udpConnection == null) return;
            udpConnection.Close(CloseReason.UserClose, false);
            this.RemoveConnection(udpConnection, CloseReason.UserClose);
        }

        public void CloseAllSessions()
        {
            foreach (ReliableChannel udpSender in this.udpSessions.GetAllReadonly())
            {
                udpSender.Close(CloseReason.UserClose, false);
                this.RemoveConnection(udpSender, CloseReason.UserClose);
            }

            foreach (ReliableSession connection in this.udpConnections.GetAllReadonly())
            {
                connection.Close(CloseReason.UserClose, false);
                this.RemoveConnection(connection, CloseReason.UserClose);
            }
            this.udpConnections.Clear();
            this.udpSessions.Clear();
        }

        public bool IsSessionAlive(IPEndPoint udpId)
        {
            ReliableChannel udpSender = this.udpSessions.Get(udpId);
            if (udpSender == null) return false;
            return udpSender.IsPendingFull(1);
        }

        public System.Collections.Generic.List<PeerSession> GetSessionSnapshots()
        {
            List<PeerSession> list = new List<PeerSession>();
            foreach (ReliableChannel temp in this.udpSessions.GetAll())
            {
                list.Add(temp.GetConnectionInfo());
            }
            return list;
        }

        public System.Collections.Generic.List<PeerSnapshot> GetPeerSnapshots()
        {
            List<PeerSnapshot> list = new List<PeerSnapshot>();
            foreach (ReliableSession temp in this.udpConnections.GetAll())
            {
                list.Add(temp.GetStatusSnapshot());
            }
            return list;
        }

        public PeerSession GetSessionSnapshot(IPEndPoint ip)
        {
            ReliableChannel udpSession = this.udpSessions.Get(ip);
            if (udpSession == null)
            {
                return null;
            }
            return udpSession.GetConnectionInfo();
        }

        #endregion

        #region Destory

        public void Dispose()
        {
            this.isDisposed = true;
            foreach (ReliableSession udpConnection in this.udpConnections.GetAll())
            {
                this.SendClose(udpConnection.RemoteEndPoint());
                this.messageHandler.Exit(udpConnection.UserName());
            }
            foreach (ReliableChannel udpSession6 in this.udpSessions.GetAll())
            {
                this.SendClose(udpSession6.RemoteEndPoint());
                this.messageHandler.Exit(udpSession6.SessionKey());
            }
            this.udpDaemon.Dispose();
        }

        private void SendClose(IPEndPoint udpId)
        {
            AckPacket ack = AckPacket.VxSxXQt3LjR();
            byte[] datagram = ack.zI8xXsnGYup();
            this.udpDaemon.Send(datagram, udpId);
        }


        #endregion
    }
}
