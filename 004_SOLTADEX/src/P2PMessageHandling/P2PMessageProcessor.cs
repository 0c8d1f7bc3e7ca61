/*
 * Routes incoming P2P session messages, by message type, to a client channel manager or a relay
 * channel manager. CanProcess checks a message against the configured type room. ProcessMessage
 * then compares the header type with each known type, parses the body with the codec where one is
 * needed, and passes the result and the sender's UserID to the matching manager. SetMessageTypes,
 * SetSerializer and SetAddressProvider must supply their collaborators before use, and
 * LoadEndPoints supplies the managers; if a manager is null, its branches skip the hand-off.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using Messages;
using SOLTADEX.Communication.Basic;
using IdListMessages;
namespace P2PMessageHandling
{
    class P2PMessageProcessor : IMessageHandler
    {
        #region 字段

        /// <summary>
        /// Receives the InviteUdpP2P hand-off and every Help4UDP_* hand-off; while it is null those
        /// branches do nothing.
        /// </summary>
        private P2PChannelService.P2PChannelManager clientChannelManager;
        /// <summary>
        /// Receives only the InviteTcpP2P hand-off.
        /// </summary>
        private P2PChannelManagement.P2PChannelManager relayChannelManager;
        private P2PSessionMessageTypeRoom messageTypes;
        private MessageCodec codec;
        /// <summary>
        /// Looks up the inviting peer's address; in P2PSessionClient2 this lookup is a request that
        /// waits for the server's reply.
        /// </summary>
        private IMessageRouter addressProvider;
        #endregion

        #region 属性
        public void SetMessageTypes(P2PSessionMessageTypeRoom room)
        {
            this.messageTypes = room;
        }

        public void SetSerializer(MessageCodec messageCodec)
        {
            this.codec = messageCodec;
        }

        internal void SetAddressProvider(IMessageRouter router)
        {
            this.addressProvider = router;
        }
        #endregion

        #region 方法

        internal void LoadEndPoints(P2PSessionClient.P2PConnectionManager connectionManager)
        {
            // Both managers come from the connection manager here, and calling this again replaces
            // them.
            this.clientChannelManager = connectionManager.GetClientChannelManager();
            this.relayChannelManager = connectionManager.GetRelayChannelManager();
        }

        /// <summary>
        /// 判断自己是否要处理该消息
        /// </summary>
        /// <param name="theMsgType"></param>
        /// <returns></returns>
        public bool CanProcess(int theMsgType)
        {
            // Whether the host routes a message here depends on membership in the type room; this
            // throws a NullReferenceException if SetMessageTypes was never called.
            return this.messageTypes.Contains(theMsgType);
        }

        /// <summary>
        /// 处理本插件负责的消息，始终返回null。
        /// </summary>
        public Message ProcessMessage(Message req)
        {
            // The header's UserID is the peer that sent the invite. Its address is fetched before
            // the null check, so the lookup runs even when no relay manager is loaded.
            if (req.Header.MessageType.Equals(this.messageTypes.InviteTcpP2P))
            {
                UserAddressInfo a = this.addressProvider.RequestUserAddress(req.Header.UserID);//请求方即发这个打洞消息的对象。
                if (this.relayChannelManager != null)
                {
                    this.relayChannelManager.ProcessUserAddressInBackground(a);
                }
            }
            else if (req.Header.MessageType == this.messageTypes.InviteUdpP2P)
            {
                UserAddressInfo a = this.addressProvider.RequestUserAddress(req.Header.UserID);//请求方即发这个打洞消息的对象。
                if (this.clientChannelManager != null)
                {
                    this.clientChannelManager.ConnectToUserInBackground(a);
                }
            }
            else if (req.Header.MessageType.Equals(this.messageTypes.Help4UDP_FeedbackVacancy))
            {
                // The body carries the IdListPacket bytes written by SendVacancyFeedback, and the
                // whole buffer, from offset 0 to its length, is deserialized.
                ExpectedVacancyBodyContract vacantMsg = this.codec.ParseBody<ExpectedVacancyBodyContract>(req);
                IdListPacket vacant = IdListPacket.Deserialize(vacantMsg.Buff, 0, vacantMsg.Buff.Length);
                if (this.clientChannelManager != null)
                {
                    this.clientChannelManager.RaiseChannelReady(req.Header.UserID, vacant);
                }
            }
            else if (req.Header.MessageType == this.messageTypes.Help4UDP_SynAck)
            {
                if (this.clientChannelManager != null)
                {
                    PublicIPEResponseContract ipeMsg = this.codec.ParseBody<PublicIPEResponseContract>(req);
                    // The body's IP string and port become the endpoint; IPAddress.Parse throws on
                    // text that is not an address, so a malformed body surfaces as an exception
                    // from this handler.
                    this.clientChannelManager.RaiseTextReceived(new IPEndPoint(IPAddress.Parse(ipeMsg.IP), ipeMsg.PublicPort), req.Header.UserID);
                }
            }
            else if (req.Header.MessageType == this.messageTypes.Help4UDP_Exit)
            {
                if (this.clientChannelManager != null)
                {
                    PublicIPEResponseContract ipeMsg = this.codec.ParseBody<PublicIPEResponseContract>(req);
                    // Same body shape as the SynAck branch, but the endpoint goes to
                    // RaiseEndPointBound, with the user ID first.
                    this.clientChannelManager.RaiseEndPointBound(req.Header.UserID, new IPEndPoint(IPAddress.Parse(ipeMsg.IP), ipeMsg.PublicPort));
                }
            }
            else if (req.Header.MessageType == this.messageTypes.Help4UDP_PMTUTestAck)
            {
                if (this.clientChannelManager != null)
                {
                    PMTUTestAckContract pmtuMsg = this.codec.ParseBody<PMTUTestAckContract>(req);
                    // The PMTU value carried in the ack becomes the second argument to
                    // RaisePortChanged.
                    this.clientChannelManager.RaisePortChanged(req.Header.UserID, pmtuMsg.Pmtu);
                }
            }

            // Every branch only notifies, so no reply message is produced, including for types
            // that match none of the branches.
            return null;
        }
        #endregion
    }
}
