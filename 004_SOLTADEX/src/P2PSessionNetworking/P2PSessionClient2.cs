/*
 * Sends the client side of P2P session signalling through a channel manager and a codec, stamping
 * each message with the session ID. SetSessionId records that ID and marks the client ready, so it
 * has to run before any send. The lookups for a peer's address and for this node's own public
 * endpoint use SendAndAwaitReply and parse the reply body. Invites and the Help4UDP negotiation
 * messages go out through SendP2PAndAwaitReply, addressed by peer ID or identify code. The
 * IMessageRouter members forward to these methods.
 */
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System;
using System.Collections.Concurrent;
using System.Net;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using Messages;
using IdListMessages;
namespace P2PSessionNetworking
{
    class P2PSessionClient2 : IMessageRouter
    {
        #region 字段

        /// <summary>
        /// Set only by SetSessionId; nothing here clears it.
        /// </summary>
        bool isReady; 
        /// <summary>
        /// Passed as the sender ID in every message this class creates, and null until SetSessionId
        /// runs.
        /// </summary>
        string sessionId; 

        ChannelManager connection; 
        MessageCodec codec;
        P2PSessionMessageTypeRoom messageTypes;
        #endregion
        /// <summary>
        /// All three collaborators can be replaced later through the setters.
        /// </summary>
        public P2PSessionClient2(ChannelManager channel, MessageCodec messageCodec, P2PSessionMessageTypeRoom room)
        {
            this.connection = channel;
            this.codec = messageCodec;
            this.messageTypes = room;
        }

        #region 属性
        /// <summary>
        /// 是否已经登录服务器。
        /// </summary>
        public bool IsReady()
        {
            return this.isReady;
        }

        #endregion

        #region 方法
        /// <summary>
        /// The given userID becomes the sender ID of later messages; calling this again replaces
        /// the ID and leaves the client ready.
        /// </summary>
        public void SetSessionId(string userID) 
        {
            this.sessionId = userID;
            this.isReady = true;
        }

        public void SetConnection(ChannelManager channel)
        {
            this.connection = channel;
        }

        public void SetSerializer(MessageCodec messageCodec)
        {
            this.codec = messageCodec;
        }

        public void SetMessageTypes(P2PSessionMessageTypeRoom room)
        {
            this.messageTypes = room;
        }

            /// <summary>
            /// 加入P2P登录会话。（已登录的）用户端通过此方法向服务器登记自己的内网和公网IPE。
            /// </summary>
            public void SendLogon(P2PAddress address) 
        {
            bool hasIntranetIP = address.PrivateIP != address.PublicIP;
            var content = new P2PLogonContract(address, hasIntranetIP);

            // The logon message is passed to Send with ActionTypeOnChannelIsBusy.Continue as the
            // action for a busy channel.
            this.connection.Send(this.codec.CreateMessage<P2PLogonContract>(this.sessionId, this.messageTypes.P2PLogon, content, Resources.ResourceStringDecoder.DecodeResourceString(23612)), false, ActionTypeOnChannelIsBusy.Continue);
        }

        #region 展示自己请求对方的P2P支持能力（"握手")
        /// <summary>
        /// 请求对方的IP地址以及传输层端口。
        /// </summary>
        /// <returns></returns>
        public UserAddressInfo RequestUserAddress(string peerID) 
        {
            ReqUserDataContract contract = new ReqUserDataContract(peerID);
            // The peer ID travels inside the body, not as the message's destination.
            Message req = this.codec.CreateMessage<ReqUserDataContract>(this.sessionId, this.messageTypes.ReqUserData, contract);

            // The reply from SendAndAwaitReply, keyed by the ReqUserData type, is parsed as
            // ResUserDataContract and returned as the UserAddressInfo.
            Message res = this.connection.SendAndAwaitReply(req, this.messageTypes.ReqUserData);


            return this.codec.ParseBody<ResUserDataContract>(res);
        }

        /// <summary>
        /// 发送发送消息，邀请对方和本节点建立起TCP P2P
        /// </summary>
        public void SendTcpInvite(string peerID)
        {
            // No body is sent and the peer ID is the destination. The receiving
            // P2PMessageProcessor answers InviteTcpP2P by looking up this node's address for its
            // relay manager.
            Message res = this.codec.CreateMessage<ContactMessage>(this.sessionId, this.messageTypes.InviteTcpP2P, null, peerID);

            this.connection.SendP2PAndAwaitReply(res, null);
        }

        /// <summary>
        /// 发送发送消息，邀请对方和本节点建立起UDP P2P!
        /// </summary>
        public void SendUdpInvite(string peerID)
        {
            // Built like the TCP invite; the receiver passes this node's address to its client
            // channel manager to connect in the background.
            Message res =  this.codec.CreateMessage<ContactMessage>(this.sessionId, this.messageTypes.InviteUdpP2P, null, peerID);

            this.connection.SendP2PAndAwaitReply(res, null);
        }
        #endregion

        /// <summary>
        /// 获取本UserID的UDP穿透使用的IPEndPoint
        /// </summary>
        public IPEndPoint QueryPublicEndPoint()
        {
            while (true)
            {
                Message req = this.codec.CreateMessage(this.sessionId, this.messageTypes.GetMyPublicIPE);
                Message res = this.connection.SendAndAwaitReply(req, this.messageTypes.GetMyPublicIPE);

                PublicIPEResponseContract p = this.codec.ParseBody<PublicIPEResponseContract>(res);

                // The IP text is trimmed before parsing, so whitespace around it in the reply is
                // tolerated; any other text that is not an address makes IPAddress.Parse throw.
                IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(p.IP.Trim()), p.PublicPort);

                return ipe;
            }
        }

        #region UDP传输层协商

        public void SendVacancyFeedback(string IdemtifyCode, IdListPacket vacancy)
        {          
            // The buffer is sized from the payload's GetSize, and WriteTo fills it from offset 0.
            byte[] bytes = new byte[vacancy.GetSize()];
            vacancy.WriteTo(bytes, 0);

            // The packed bytes become the Buff that P2PMessageProcessor deserializes in its
            // Help4UDP_FeedbackVacancy branch.
            ExpectedVacancyBodyContract content = new ExpectedVacancyBodyContract(bytes);
            // IdemtifyCode takes the destination position, where the invites put the peer ID.
            Message req = this.codec.CreateMessage<ExpectedVacancyBodyContract>(this.sessionId, this.messageTypes.Help4UDP_FeedbackVacancy, content, (IdemtifyCode));

            this.connection.SendP2PAndAwaitReply(req, null);
        }      

        public void SendSynAck(string idemtifyCode, AgileIPE agileIPE, string serverName)
        {
            // The IP and port of agileIPE form the body that the receiver turns into the endpoint
            // it passes to RaiseTextReceived.
            Message req = this.codec.CreateMessage<PublicIPEResponseContract>(this.sessionId, this.messageTypes.Help4UDP_SynAck, 
                new PublicIPEResponseContract(agileIPE.IPAddress, agileIPE.Port), idemtifyCode);

            this.connection.SendP2PAndAwaitReply(req, null);
        }

        public void SendVicinageMsg(AgileIPE Port, string identificationCode)
        {
            // Reuses PublicIPEResponseContract as the body; the receiver turns it into the
            // endpoint given to RaiseEndPointBound.
            Message req = this.codec.CreateMessage<PublicIPEResponseContract>(this.sessionId, this.messageTypes.Help4UDP_Exit, new PublicIPEResponseContract(Port.IPAddress, Port.Port), identificationCode);

            this.connection.SendP2PAndAwaitReply(req, null);
        }

        public void SendPmtuTest(string idemtifyCode, ushort pmtu)
        {
            // The receiver passes this pmtu value on to RaisePortChanged.
            PMTUTestAckContract c = new PMTUTestAckContract(pmtu);

            Message req = this.codec.CreateMessage<PMTUTestAckContract>(this.sessionId, this.messageTypes.Help4UDP_PMTUTestAck, c, idemtifyCode);

            this.connection.SendP2PAndAwaitReply(req, null);
        }

        #endregion

        #endregion

        #region IMessageRouter
        // The P2P connection manager asks for the same requests under these names.
        UserAddressInfo IMessageRouter.GetUserAddressInfo(string peerID) { return this.RequestUserAddress(peerID); }

        /// <summary>
        /// Each explicit member forwards without extra work, so it waits and throws exactly as the
        /// wrapped method does.
        /// </summary>
        IPEndPoint IMessageRouter.GetNatUdpInfo() { return this.QueryPublicEndPoint(); }

        void IMessageRouter.UpdateP2PAddress(P2PAddress address) { this.SendLogon(address); }

        /// <summary>
        /// RequestPeerP2PConnect maps to the UDP invite and RequestPeerTunnelConnect maps to the
        /// TCP invite.
        /// </summary>
        void IMessageRouter.RequestPeerP2PConnect(string peerID) { this.SendUdpInvite(peerID); }

        void IMessageRouter.RequestPeerTunnelConnect(string peerID) { this.SendTcpInvite(peerID); }
        #endregion
    }
}
