/*
 * Sends messages to a given endpoint over a socket channel, checking the socket's busy state
 * first. If the endpoint is busy and the caller chose Discard, the send is skipped and false is
 * returned. Otherwise the message is passed on and true is returned. Connection info is a
 * UdpChannel built on the remote address when one is set, or on the port alone otherwise. Pending
 * counts are reported as zero.
 */
using System;
using SOLTADEX.Communication.Basic;
using System.Net;
using SOLTADEX.Passive;
using ESBasic;

namespace Messaging
{
    class ChannelSender : Network.Channels.SocketChannelBase, IMessageQueue, IConnectionHandler, IMessageChannel, IDisposable, IChannelBase
    {
        public bool IsEndpointBusy(IPEndPoint endpoint)
        {
            // With no socket the endpoint counts as not busy, so sends go ahead.
            if (this.GetSocket() != null)
            {
                return this.GetSocket().IsEndpointBusy(endpoint);
            }
            return false;
        }

        protected override UdpChannel CreateConnectionInfo()
        {
            UdpChannel channel;
            if (this.GetRemoteAddress() != null)
            {
                channel = new UdpChannel(this.GetRemoteAddress(), this.port);
            }
            else
            {
                channel = new UdpChannel(this.port);
            }

            return channel;
        }

        public bool TrySendMessage(IPEndPoint endpoint, Message message, ActionTypeOnChannelIsBusy action)
        {
            // Any action other than Discard passes the message on even when the endpoint is busy.
            if (IsEndpointBusy(endpoint) && action == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }

            SendMessage(message, endpoint);
            return true;
        }

        public bool SendOrQueue(IPEndPoint endpoint, Message message, ActionTypeOnChannelIsBusy action)
        {
            if (IsEndpointBusy(endpoint) && action == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }

            SendMessageTo(message, endpoint);
            return true;
        }

        public int CountPending(IPEndPoint endpoint, string tag)
        {
            return 0;
        }

        public bool SendOrQueue(IPEndPoint endpoint, Message message, string tag, int value, bool flag)
        {
            // This overload ignores tag, value and flag and always applies Discard.
            return this.SendOrQueue(endpoint, message, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Discard);
        }
    }
}
