/*
 * Handles incoming P2P session messages by comparing the header type against each type in order
 * and forwarding the decoded data to a UDP or TCP channel manager. Initialize fetches both
 * managers from one P2PChannels2.P2PChannelManager. Either manager may be null, and then its
 * branch does nothing. Invites first query the sender's address through the injected provider.
 * Every path returns null, so no reply message is produced.
 */
using System;
using System.Net;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.P2PSession;

namespace P2PSession.Handlers
{
    internal class P2PMessageProcessor : IMessageHandler
    {
        /// <summary>
        /// Filled in Initialize; the UDP invite and every Help4UDP branch check it for null before
        /// use.
        /// </summary>
        private App.PeerNetwork.P2PChannelManager P2PMessageMonitorUDP;

        /// <summary>
        /// Filled in Initialize; only the TCP invite branch uses it.
        /// </summary>
        private P2PChannelManagement.P2PChannelManager P2PMessageMonitorTCP;

        P2PSessionMessageTypeRoom m_MessageTypeR;

        private MessageCodec p2pApp;

        /// <summary>
        /// Any PeerAddressProvider, for example a P2PClientSession, used to look up the inviting
        /// peer's address.
        /// </summary>
        private PeerAddressProvider BaseP2PQueryUserData;

        public P2PSessionMessageTypeRoom MessageTypes
        {
            set { m_MessageTypeR = value; }
        }

        public MessageCodec MessageSerializer
        {
            set { p2pApp = value; }
        }

        internal PeerAddressProvider UserAddressProvider
        {
            set { BaseP2PQueryUserData = value; }
        }

        /// <summary>
        /// Must run before ProcessMessage, or both managers stay null and all handling is skipped.
        /// </summary>
        internal void Initialize(P2PChannels2.P2PChannelManager channelManager)
        {
            P2PMessageMonitorUDP = channelManager.GetP2PChannels();
            P2PMessageMonitorTCP = channelManager.GetServerChannels();
        }

        /// <summary>
        /// Only types found in the injected type table are accepted.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return m_MessageTypeR.Contains(messageType);
        }

        public Message ProcessMessage(Message msg)
        {
            if (msg.Header.MessageType == m_MessageTypeR.InviteTcpP2P)
            {
                // The address lookup runs before the null check, so the query is sent even when
                // there is no TCP manager.
                var userAddr = BaseP2PQueryUserData.GetUserAddress(msg.Header.UserID);

                if (P2PMessageMonitorTCP != null)
                {
                    P2PMessageMonitorTCP.ProcessUserAddressInBackground(userAddr);
                    return null;
                }
                else
                    return null;
            }
            else if (msg.Header.MessageType == m_MessageTypeR.InviteUdpP2P)
            {
                var userAddr = BaseP2PQueryUserData.GetUserAddress(msg.Header.UserID);

                if (P2PMessageMonitorUDP != null)
                {
                    P2PMessageMonitorUDP.ConnectToUserAsync(userAddr);
                    return null;
                }
                else
                    return null;
            }
            else if (msg.Header.MessageType == m_MessageTypeR.Help4UDP_FeedbackVacancy)
            {
                var body = p2pApp.GetBodyContract<ExpectedVacancyBodyContract>(msg);
                // Parses the whole buffer written by SendVacancyFeedback, starting at offset 0.
                var ackBatch = Protocol.AckBatch.Parse(body.Buff, 0, body.Buff.Length);

                if (P2PMessageMonitorUDP != null)
                {
                    P2PMessageMonitorUDP.UpdatePeerStatus(msg.Header.UserID, ackBatch);
                }

                return null;
            }
            else if (msg.Header.MessageType == m_MessageTypeR.Help4UDP_SynAck)
            {
                if (P2PMessageMonitorUDP != null)
                {
                    // The body is decoded only when a UDP manager exists.
                    var agileIpeResp = p2pApp.GetBodyContract<PublicIPEResponseContract>(msg);

                    P2PMessageMonitorUDP.RaiseUdpMessageReceived(new IPEndPoint(IPAddress.Parse(agileIpeResp.IP), agileIpeResp.PublicPort), msg.Header.UserID);
                }

                return null;
            }
            else if (msg.Header.MessageType == m_MessageTypeR.Help4UDP_PMTUTestAck)
            {
                if (P2PMessageMonitorUDP != null)
                {
                    var pmtu = p2pApp.GetBodyContract<PMTUTestAckContract>(msg);

                    P2PMessageMonitorUDP.RaisePunchResult(msg.Header.UserID, pmtu.Pmtu);
                }

                return null;
            }
            else if (msg.Header.MessageType == m_MessageTypeR.Help4UDP_Exit && P2PMessageMonitorUDP != null)
            {
                var agileIpeResp = p2pApp.GetBodyContract<PublicIPEResponseContract>(msg);

                P2PMessageMonitorUDP.RaiseEndPointNotice(msg.Header.UserID, new IPEndPoint(IPAddress.Parse(agileIpeResp.IP), agileIpeResp.PublicPort));

                return null;
            }
            else
                return null;
        }
    }
}
