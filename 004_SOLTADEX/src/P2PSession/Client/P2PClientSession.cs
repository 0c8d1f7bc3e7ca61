/*
 * Sends this client's P2P control messages through a shared message channel, either as one-way
 * sends or as requests whose reply body is decoded. The transport, codec and message-type table
 * are injected through write-only properties, and SetLocalUserId supplies the sender ID used on
 * every message. All of these must be set before any send or query method runs. Logon, invites and
 * the Help4UDP notices are sent one-way. The Help4UDP notices also carry a destination session ID,
 * and P2PMessageProcessor decodes them on the receiving side. GetUserAddress and GetPublicEndPoint
 * use Request keyed by their own message type and turn the decoded reply into a return value.
 */
using System;
using System.Net;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace P2PSession.Client
{
    internal class P2PClientSession : PeerAddressProvider
    {
        /// <summary>
        /// Becomes true only in SetLocalUserId; nothing in this class sets it back to false.
        /// </summary>
        private bool nameSet;
        /// <summary>
        /// Sender ID put on every outgoing message; it stays null until SetLocalUserId is called.
        /// </summary>
        private string sessionID;

        /// <summary>
        /// Set through MessageTransport; every send or request dereferences it, so it must be
        /// assigned before the first call.
        /// </summary>
        private ChannelManager messageTransport;

        /// <summary>
        /// Builds outgoing messages and decodes reply bodies; a send before it is assigned fails
        /// with a null reference.
        /// </summary>
        private MessageCodec p2pApp;

        /// <summary>
        /// Supplies the numeric message types; the processor uses the same table to dispatch the
        /// replies and notices.
        /// </summary>
        private P2PSessionMessageTypeRoom m_MessageTypeR;

        public bool IsNameSet
        {
            get { return nameSet; }
        }

        public void SetLocalUserId(string userID)
        {
            sessionID = userID;
            nameSet = true;
        }

        public ChannelManager MessageTransport
        {
            set { messageTransport = value; }
        }

        public MessageCodec MessageSerializer
        {
            set { p2pApp = value; }
        }

        public P2PSessionMessageTypeRoom MessageTypes
        {
            set { m_MessageTypeR = value; }
        }

        /// <summary>
        /// Announce that this client has logged on for the p2p service.
        /// </summary>
        public void SendLogon(P2PAddress localP2PAddrInfo)
        {
            do
            {
                var NATExistent = localP2PAddrInfo.PrivateIP != localP2PAddrInfo.PublicIP;

                var p2pData = new P2PLogonContract(localP2PAddrInfo, NATExistent);

                // Sent with false and ActionTypeOnChannelIsBusy.Continue, plus a string read from
                // embedded resources as the last argument.
                messageTransport.Send(p2pApp.CreateMessage(sessionID, m_MessageTypeR.P2PLogon, p2pData, Localization.ResourceCipher.ReadEmbeddedString(23612)), false, ActionTypeOnChannelIsBusy.Continue);

            } while (false);
        }

        /// <summary>
        /// Query UserData to tracker
        /// </summary>
        public UserAddressInfo GetUserAddress(string userID)
        {
            // The loop body runs once, and the return inside it ends the method.
            do
            {
                ReqUserDataContract reqUserIDContract = new ReqUserDataContract(userID);
                var requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.ReqUserData, reqUserIDContract);

                // The request is keyed by ReqUserData so that the matching reply is returned.
                var responseData = messageTransport.Request(requestData, m_MessageTypeR.ReqUserData);

                var resUserData = p2pApp.GetBodyContract<ResUserDataContract>(responseData);

                // The assignment relies on ResUserDataContract converting implicitly to
                // UserAddressInfo.
                UserAddressInfo userAddressInfo = resUserData;

                return userAddressInfo;

            } while (false);
        }

        /// <summary>
        /// Invite peer to establish P2P TCP channel
        /// </summary>
        /// <param name="userID">The other peer that to be invited to establish P2P channel</param>
        public void SendTcpInvite(string userID)
        {
            do
            {
                // There is no body; the target user is passed as the destination, and on receipt
                // the processor looks up the address of the header's UserID.
                var requestData = p2pApp.CreateMessage<ContactMessage>(sessionID, m_MessageTypeR.InviteTcpP2P, null, userID);

                messageTransport.Send(requestData, null);

            } while (false);
        }

        /// <summary>
        /// UDP counterpart of SendTcpInvite; the receiving processor answers it with
        /// ConnectToUserAsync.
        /// </summary>
        public void SendUdpInvite(string userID)
        {
            do
            {
                var requestData = p2pApp.CreateMessage<ContactMessage>(sessionID, m_MessageTypeR.InviteUdpP2P, null, userID);

                messageTransport.Send(requestData, null);

            } while (false);
        }

        /// <summary>
        ///请求得到我在AgileServer上获得的公网终结点 
        /// </summary>
        public System.Net.IPEndPoint GetPublicEndPoint()
        {
            // The request has only a type and sender and no body.
            Message requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.GetMyPublicIPE);

            var dataPack = messageTransport.Request(requestData, m_MessageTypeR.GetMyPublicIPE);

            var respData = p2pApp.GetBodyContract<PublicIPEResponseContract>(dataPack);

            // Trim tolerates stray whitespace, but IPAddress.Parse still throws FormatException on
            // a malformed address.
            return new IPEndPoint(IPAddress.Parse(respData.IP.Trim()), respData.PublicPort); //把IP地址中可能存在的空格去掉，这是一种容错 
        }

        public void SendVacancyFeedback(string destSessionID, Protocol.AckBatch ackBatch)
        {
            // The buffer is sized exactly to the batch's serialized length and filled from offset
            // 0; the receiver parses it over its full length.
            byte[] buff = new byte[ackBatch.GetSerializedLength()];
            ackBatch.WriteTo(buff, 0);

            var body = new ExpectedVacancyBodyContract(buff);

            var requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.Help4UDP_FeedbackVacancy, body, destSessionID);

            messageTransport.Send(requestData, null);
        }

        public void SendSynAck(string destSessionID, AgileIPE agileIPE, string cbID)
        {
            // The endpoint is packed into the public-endpoint contract; the receiver rebuilds an
            // IPEndPoint from it and raises RaiseUdpMessageReceived.
            PublicIPEResponseContract agileIpeResp = new PublicIPEResponseContract(agileIPE.IPAddress, agileIPE.Port);

            var requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.Help4UDP_SynAck, agileIpeResp, destSessionID);

            messageTransport.Send(requestData, null);
        }

        /// <summary>
        /// The receiving processor passes this pmtu value to RaisePunchResult.
        /// </summary>
        public void SendPmtuTestAck(string destSessionID, ushort pmtu)
        {
            var ppResp = new PMTUTestAckContract(pmtu);

            var requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.Help4UDP_PMTUTestAck, ppResp, destSessionID);

            messageTransport.Send(requestData, null);
        }

        /// <summary>
        /// Uses the same endpoint contract as SendSynAck; on receipt it triggers
        /// RaiseEndPointNotice instead.
        /// </summary>
        public void SendExit(AgileIPE agileIPE, string destSessionID)
        {
            PublicIPEResponseContract agileIpeResp = new PublicIPEResponseContract(agileIPE.IPAddress, agileIPE.Port);

            var requestData = p2pApp.CreateMessage(sessionID, m_MessageTypeR.Help4UDP_Exit, agileIpeResp, destSessionID);

            messageTransport.Send(requestData, null);
        }
    }

}
