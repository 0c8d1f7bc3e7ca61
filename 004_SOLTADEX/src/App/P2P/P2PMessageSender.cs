/*
 * Routes outgoing messages either over the active client socket to the server or through a
 * peer-to-peer manager. Each message first passes the channel selector's PostFilter, which can
 * drop it. SendMessage picks the server path from the destination ID or a force flag. Otherwise
 * SendViaChannel tries the peer manager first and falls back to the socket unless the kind is
 * P2POnly.
 */
using Messages;
using NullChannels;
using SOLTADEX.Communication.Basic;
using Naming;
using PassThroughFiltering;

namespace App.P2P
{
    internal class P2PMessageSender : ChannelBase
    {
        public P2PMessageSender(ClientSocket activeChannel, ChannelSelector selector, IMessageSender p2pManager)
        {
            this.activeChannel = activeChannel;
            this.SetChannelSelector(selector);
            this.SetP2PManager(p2pManager);
        }

        private ChannelSelector channelSelector;
        private IMessageSender p2pManager;
        private ClientSocket activeChannel;

        public void SetChannelSelector(ChannelSelector selector)
        {
            // A null selector becomes a pass-through filter, so the PostFilter calls in both send
            // paths never see a null field.
            this.channelSelector = selector ?? new PassThroughFilter();
        }

        public void SetP2PManager(IMessageSender manager)
        {
            // A null manager is replaced by a null message channel, so peer lookups and sends
            // still have an object to call.
            this.p2pManager = manager ?? new NullMessageChannel();
        }

        public void SetActiveChannel(ClientSocket channel)
        {
            // Unlike the other setters, null is stored as given, and Connected then reports null.
            this.activeChannel = channel;
        }

        public ClientSocket GetActiveChannel()
        {
            return this.activeChannel;
        }

        /// <summary>
        /// Null when no channel is set.
        /// </summary>
        public bool? Connected
        {
            get
            {
                // Reads the field once into a local, so the null check and the Connected read use
                // the same socket.
                ClientSocket connection = this.activeChannel;
                if (connection == null)
                    return null;

                return connection.Connected;
            }
        }

        public bool IsP2PChannelExist(string destID)
        {
            return this.p2pManager.IsP2PChannelExist(destID);
        }

        #region SendMessage
        public bool SendMessage(Message package,
                                    bool forceServer,
                                    bool isCompress,
                                    ActionTypeOnChannelIsBusy act)
        {
            // The single bar evaluates both operands, so the destination check runs even when
            // forceServer is true. An empty destination ID, or forceServer set to true, sends the
            // message straight to the socket.
            if (PathUtil.IsEmptyOrStartsWithSeparator(package.Header.DestUserID) | forceServer)
            {
                Message filtered = this.channelSelector.PostFilter(package);
                // A filter result of null drops the message, and the caller sees false.
                if (filtered == null)
                    return false;

                return this.activeChannel.TrySendMessage(filtered, isCompress, act);
            }

            // Undefined is passed as the kind, so a failed peer send may still fall back to the
            // server socket.
            return this.SendViaChannel(package, MessageKind.Undefined, isCompress, package.Header.DestUserID, act);
        }
        #endregion //SendMessage


        #region SendViaChannel
        public bool SendViaChannel(Message package,
                                    MessageKind channelType,
                                    bool isCompress,
                                    string destID,
                                    ActionTypeOnChannelIsBusy act)
        {
            Message filtered = this.channelSelector.PostFilter(package);
            if (filtered == null)
                return false;

            // The peer manager is tried first, and success ends the send without touching the
            // socket.
            if (this.p2pManager.SendMessage(destID, filtered, isCompress, act))
                return true;

            // P2POnly messages never fall back to the server, so a failed peer send returns false.
            if (channelType == MessageKind.P2POnly)
                return false;

            return this.activeChannel.TrySendMessage(filtered, isCompress, act);
        }
        #endregion //SendViaChannel

    }//end P2PMessageSender
}
