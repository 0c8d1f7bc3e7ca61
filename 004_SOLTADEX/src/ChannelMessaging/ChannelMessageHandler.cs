/*
 * Answers server control messages on the client side. Both ping kinds get a PingAck sent back
 * through the channel manager, and push-out and kick-out notifications go to the client session. A
 * call-client message has its body parsed and reported to a new AuthorizationMonitor, together
 * with the client's public endpoint. Collaborators arrive through setters and must all be in place
 * before the first message, since none is checked for null.
 */
using AB27K3HI5iSx2A42etB;
using ClientNetworking;
using KRenudlUR41nP4GXlDv;
using l3TRl47BmNrMobqICGo;
using ndZYILC01rjt63wksPx;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using System;

namespace ChannelMessaging
{
    /// <summary>
    /// 处理服务器发来的心跳、踢出、挤出与呼叫消息
    /// </summary>
    internal class ChannelMessageHandler : IMessageHandler
    {
        #region 属性
        private BasicMessageTypeRoom messageTyper;

        public BasicMessageTypeRoom GetRoomMessageType()
        {
            return this.messageTyper;
        }

        public void SetRoomMessageType(BasicMessageTypeRoom value)
        {
            this.messageTyper = value;
        }

        private MessageCodec messageFactory;

        public void SetMessageFactory(MessageCodec value)
        {
            this.messageFactory = value;
        }

        private ChannelManager channelManager;

        public void SetChannelManager(ChannelManager value)
        {
            this.channelManager = value;
        }

        private ChannelClients.IChannelClient endPointProvider;

        public void SetEndPointProvider(ChannelClients.IChannelClient value)
        {
            this.endPointProvider = value;
        }

        private ClientSession clientSession;

        internal void SetClientSession(ClientSession value)
        {
            this.clientSession = value;
        }
        #endregion

        #region 实现IMessageHandler接口

        public bool CanProcess(int messageType)
        {
            // Routing depends on the message type set: any type it contains is claimed here, even
            // one ProcessMessage has no branch for.
            return this.messageTyper.Contains(messageType);
        }

        public Message ProcessMessage(Message request)
        {
            // Every branch returns null, so no reply goes back as a direct response; the ping ack
            // is sent separately instead.
            bool isPingByServer = request.Header.MessageType == this.messageTyper.PingByServer;
            if (isPingByServer)
            {
                // The response header is derived from the request's header and only its type is
                // switched to PingAck, so the ack keeps whatever CreateResponseHeader copies from
                // the request.
                var response = this.messageFactory.CreateResponseHeader(request.Header);
                response.MessageType = this.messageTyper.PingAck;
                Message responseForHost = this.messageFactory.CreateMessage<ContactMessage>(response, null);
                this.channelManager.SendMessage(responseForHost, true, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            // P2P-channel pings are answered exactly like server pings, through the same channel
            // manager.
            bool isPingByP2PChannel = request.Header.MessageType == this.messageTyper.PingByP2PChannel;
            if (isPingByP2PChannel)
            {
                var response = this.messageFactory.CreateResponseHeader(request.Header);
                response.MessageType = this.messageTyper.PingAck;
                Message responseForHost = this.messageFactory.CreateMessage<ContactMessage>(response, null);
                this.channelManager.SendMessage(responseForHost, true, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            bool isBeingPushedOut = request.Header.MessageType == this.messageTyper.BeingPushedOutNotify;
            if (isBeingPushedOut)
            {
                this.clientSession.OnBeingPushedOut();
                return null;
            }

            bool isBeingKickedOut = request.Header.MessageType == this.messageTyper.BeingKickedOutNotify;
            if (isBeingKickedOut)
            {
                this.clientSession.OnBeingKickedOut();
                return null;
            }

            bool isCallClient = request.Header.MessageType == this.messageTyper.CallClient;
            if (isCallClient)
            {
                CallClientContract callClient = this.messageFactory.ParseBody<CallClientContract>(request);
                LicenseCheck.AuthorizationMonitor authorizationMonitor = new LicenseCheck.AuthorizationMonitor();
                // The public endpoint is fetched twice, once for the address and once for the
                // port.
                string publicIP = this.endPointProvider.GetPublicEndPoint().IPAddress;
                int publicPort = this.endPointProvider.GetPublicEndPoint().Port;
                authorizationMonitor.ReportError(callClient.InstanceID, publicIP, publicPort);
                return null;
            }

            // Types that CanProcess accepted but no branch matches fall through here and are
            // ignored.
            return null;
        }
        #endregion
    }
}
