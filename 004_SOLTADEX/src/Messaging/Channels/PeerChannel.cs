/*
 * Sends messages to UDP endpoints through the connection returned by GetConnection. Callers can
 * choose to discard a message when IsChannelBusy reports true for the target endpoint.
 * CreateSocket binds by port alone or by server name and port.
 */
using System;
using System.Net;
using SOLTADEX.Communication.Basic;
using App.Messaging;
using App.UdpTransport;

namespace Messaging.Channels
{
    partial class PeerChannel : UdpChannelBase, soxuaIUG7PLFkbpmqad.IMessageSender, CRCDv9URvlHrgqJ9pJh.ChannelSender, NZR69Y55PibLsh8l8q5.IRemoteEndPoint, IDisposable, SqpVGqULCaDTVW4m9jB.IMessageSender
    {
        /// <summary>
        /// Returns the connection's CanSend answer for the endpoint, and false when there is no
        /// connection, so a missing connection never causes a discard in the send methods.
        /// </summary>
        public bool IsChannelBusy(IPEndPoint endPoint)
        {
            if (GetConnection() == null)
            {
                return false;
            }
            return GetConnection().CanSend(endPoint);
        }

        protected override ResolvedEndPoint CreateSocket()
        {
            if (GetServerName() == null)
            {
                return new ResolvedEndPoint(port);
            }
            return new ResolvedEndPoint(GetServerName(), port);
        }

        /// <summary>
        /// Returns false without sending only when IsChannelBusy is true and the action is Discard;
        /// any other action sends through SendMessage whatever the busy state.
        /// </summary>
        public bool TrySendMessage(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action)
        {
            if (IsChannelBusy(endPoint) && action == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }
            SendMessage(message, endPoint);
            return true;
        }

        /// <summary>
        /// Follows the same discard rule as TrySendMessage, but sends through SendMessageCore.
        /// </summary>
        public bool SendWithPolicy(IPEndPoint endPoint, Message message, ActionTypeOnChannelIsBusy action)
        {
            if (IsChannelBusy(endPoint) && action == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }
            SendMessageCore(message, endPoint);
            return true;
        }

        /// <summary>
        /// Ignores both arguments and always reports zero.
        /// </summary>
        public int GetQueueLength(IPEndPoint endPoint, string key)
        {
            return 0;
        }

        /// <summary>
        /// Ignores key, timeout and flag and always applies the Discard action.
        /// </summary>
        public bool SendWithPolicy(IPEndPoint endPoint, Message message, string key, int timeout, bool flag)
        {
            return SendWithPolicy(endPoint, message, ActionTypeOnChannelIsBusy.Discard);
        }
    }
}
