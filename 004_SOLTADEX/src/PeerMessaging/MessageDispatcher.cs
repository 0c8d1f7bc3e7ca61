/*
 * Serves peer-to-peer session requests on the server: it records a user's P2P address at logon,
 * looks up another user's address, reports the requester's own public endpoint, and relays the
 * TCP-invite and UDP-help messages to their destination user. Its collaborators are supplied
 * through the setters rather than the constructor, and ProcessMessage dereferences them without
 * checks, so each one it uses must be set before messages arrive. Only the address and endpoint
 * queries produce a reply; every other branch returns null.
 */
using System;
using System.Net;

using ESBasic.Loggers;

using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;

using Sessions6;
using Channels2;
using pmgaHvCHZxjucPnNI1b;
using UserRegistry2;
using Localization;

namespace PeerMessaging
{
    internal class MessageDispatcher : IMessageHandler
    {
        /// <summary>
        /// Builds typed contracts from incoming messages and builds replies suited to the
        /// requester's device kind.
        /// </summary>
        private MessageCodec serializer;
        private P2PSessionMessageTypeRoom messageTypes;
        private IChannelHandler sender;
        /// <summary>
        /// Stores and returns P2P endpoints keyed by user ID; logon writes here and the
        /// public-endpoint query reads back.
        /// </summary>
        private IUserManager addressBook;
        private IConnectionManager userDirectory;
        protected IAgileLogger logger;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MessageDispatcher()
        {
           
        }

        #endregion

        public void SetSerializer(MessageCodec serializer)
        {
            this.serializer = serializer;
        }

        public void SetMessageTypes(P2PSessionMessageTypeRoom messageTypes)
        {
            this.messageTypes = messageTypes;
        }

        public void SetSender(IChannelHandler sender)
        {
            this.sender = sender;
        }

        public void SetAddressBook(IUserManager addressBook)
        {
            this.addressBook = addressBook;
        }

        public void SetUserDirectory(IConnectionManager userDirectory)
        {
            this.userDirectory = userDirectory;
        }

        /// <summary>
        /// A null argument is ignored, so any logger already set stays in place.
        /// </summary>
        public void SetLogger(IAgileLogger logger)
        {
            if (logger != null)
            {
                this.logger = logger;
            }
        }

        #region 实现应答逻辑

        /// <summary>
        /// True for any type in the room; ProcessMessage acts on only some of them and returns null
        /// for the rest.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return this.messageTypes.Contains(messageType);
        }

        public Message ProcessMessage(Message message)
        {
            // Logon records the address under the sender's own UserID and sends no reply.
            if (message.Header.MessageType == this.messageTypes.P2PLogon)
            {
                P2PLogonContract contract = this.serializer.Create<P2PLogonContract>(message);
                this.addressBook.SetP2PAddress(message.Header.UserID, contract.P2PAddress);
                // Tag is written only when the flag is true, so a later logon with false never
                // clears an earlier true.
                if (contract.IsPublicIP)
                {
                    this.sender.Tag = contract.IsPublicIP;
                }
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.ReqUserData)
            {
                ReqUserDataContract request = this.serializer.Create<ReqUserDataContract>(message);
                UserData userData = this.userDirectory.GetUser(request.FriendID);
                var deviceKind = this.serializer.MapDeviceKind(message.Header);
                // An unknown FriendID still gets a reply, built from a null contract.
                return this.serializer.Resolve<ResUserDataContract>(deviceKind, userData == null ? null : new ResUserDataContract(request.FriendID, userData.P2PAddress));
            }

            if (message.Header.MessageType == this.messageTypes.InviteTcpP2P)
            {
                // The message is forwarded unchanged to DestUserID, and the server itself does not
                // answer.
                this.sender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.GetMyPublicIPE)
            {
                var deviceKind = this.serializer.MapDeviceKind(message.Header);
                IPEndPoint endPoint = this.addressBook.GetP2PAddress(message.Header.UserID);
                string endPointText = endPoint.ToString();
                string address = endPoint.Address.ToString();
                if (!endPointText.StartsWith(address))
                {
                    string msg = string.Format(ResourceCipher.ReadEmbeddedString(28640), message.Header.UserID, endPointText, address);
                    this.logger.LogWithTime(msg);
                }
                // The reply carries the address text without the port, with the port as a separate
                // number.
                return this.serializer.Resolve<PublicIPEResponseContract>(deviceKind, new PublicIPEResponseContract(address.Trim(), endPoint.Port));
            }

            // This and the following UDP-help types are relayed exactly like the TCP invite.
            if (message.Header.MessageType == this.messageTypes.Help4UDP_FeedbackVacancy)
            {
                this.sender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_SynAck)
            {
                this.sender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_Exit)
            {
                this.sender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            if (message.Header.MessageType == this.messageTypes.Help4UDP_PMTUTestAck)
            {
                this.sender.SendMessage(true, message, message.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }

            // Types that match no branch, including ones CanProcess accepted, get no reply.
            return null;
        }

        #endregion
    }
}
