/*
 * Handles peer-to-peer session control messages on the server side: it records peers' P2P
 * addresses, answers address queries and relays negotiation messages between users. Each setter
 * must be called before CanProcess or ProcessMessage, because those methods use the injected
 * codec, type table, channel and registries without null checks. ProcessMessage compares the
 * message type with the table and runs the first match. It returns a reply Message for queries, or
 * null when there is nothing to send back, including after a relay.
 */
namespace App.P2PMessaging
{
    using System.Net;
    using System.Runtime.CompilerServices;
    using SOLTADEX.Communication.Basic;
    using SOLTADEX.Communication.Basic.Server.UserManagement;
    using SOLTADEX.Communication.Plus.Application.P2PSession;

    internal class P2PMessageHandler : IMessageHandler
    {
        private MessageCodec messageCodec;
        private P2PSessionMessageTypeRoom messageTypes;
        private global::Messaging.Handlers.IChannelHandler messageSender;
        /// <summary>
        /// Written with a user's P2P address on P2PLogon and read to find the sender's public
        /// endpoint.
        /// </summary>
        private UserSessions.UserSessionManager addressRegistry;
        /// <summary>
        /// Supplies the UserData, whose P2PAddress answers a ReqUserData query.
        /// </summary>
        private UserSessions.UserOnlineChecker userDirectory;
        protected ESBasic.Loggers.IAgileLogger logger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSerializer(MessageCodec codec) =>
            this.messageCodec = codec;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMessageTypes(P2PSessionMessageTypeRoom typeRoom) =>
            this.messageTypes = typeRoom;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMessageChannel(global::Messaging.Handlers.IChannelHandler channel) =>
            this.messageSender = channel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUserManager(UserSessions.UserSessionManager registry) =>
            this.addressRegistry = registry;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetOnlineChecker(UserSessions.UserOnlineChecker directory) =>
            this.userDirectory = directory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogger(ESBasic.Loggers.IAgileLogger agileLogger)
        {
            // A null argument is ignored, so the logger set earlier stays in place.
            if (agileLogger != null)
            {
                this.logger = agileLogger;
            }
        }

        /// <summary>
        /// Accepts a message only when its type ID is in the type table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanProcess(int roomID) =>
            this.messageTypes.Contains(roomID);

        /// <summary>
        /// Types are compared one at a time, and the first match returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Message ProcessMessage(Message message)
        {
            // Logon gets no reply. It stores the address under the sender's UserID and replaces
            // any earlier value.
            if (message.Header.MessageType == this.messageTypes.P2PLogon)
            {
                P2PLogonContract logon = this.messageCodec.ParseBody<P2PLogonContract>(message);
                this.addressRegistry.SetUserP2PAddress(message.Header.UserID, logon.P2PAddress);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.ReqUserData)
            {
                ReqUserDataContract reqUserData = this.messageCodec.ParseBody<ReqUserDataContract>(message);
                UserData userData = this.userDirectory.GetUserData(reqUserData.FriendID);
                // The reply header comes from the request header. If the friend is not found,
                // CreateMessage receives a null body.
                MessageHeader header = this.messageCodec.CreateResponseHeader(message.Header);
                return this.messageCodec.CreateMessage<ResUserDataContract>(header, userData == null ? null : new ResUserDataContract(reqUserData.FriendID, userData.P2PAddress));
            }

            if (message.Header.MessageType == this.messageTypes.InviteTcpP2P)
            {
                // Passed on unchanged to DestUserID with the Continue busy-channel action, and the
                // sender gets no reply.
                this.messageSender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.GetMyPublicIPE)
            {
                MessageHeader header = this.messageCodec.CreateResponseHeader(message.Header);
                // Uses the endpoint the server registered for the sender, not anything carried in
                // the message body.
                IPEndPoint endPoint = this.addressRegistry.GetUserAddress(message.Header.UserID);
                string endPointText = endPoint.ToString();
                string ipAddress = endPoint.Address.ToString();
                if (!endPointText.StartsWith(ipAddress))
                {
                    string logText = string.Format(Resources.ResourceStringDecoder.DecodeResourceString(28640), (object)message.Header.UserID, (object)endPointText, (object)ipAddress);
                    this.logger.LogWithTime(logText);
                }
                // The address text and the port are sent as separate fields.
                return this.messageCodec.CreateMessage<PublicIPEResponseContract>(header, new PublicIPEResponseContract(ipAddress.Trim(), endPoint.Port));
            }

            // This and the next three UDP helper types are relayed the same way as InviteTcpP2P.
            if (message.Header.MessageType == this.messageTypes.Help4UDP_FeedbackVacancy)
            {
                this.messageSender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_SynAck)
            {
                this.messageSender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_Exit)
            {
                this.messageSender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_PMTUTestAck)
            {
                this.messageSender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            // Unknown types also return null, so the caller cannot tell them apart from relayed or
            // logon messages.
            return null;
        }
    }
}
