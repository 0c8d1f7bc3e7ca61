/*
 * Implements IMessageSender as a no-op: every send and P2P channel check returns false, and
 * Dispose does nothing.
 */
using Messages;
using SOLTADEX.Communication.Basic;
using System;

namespace NullChannels
{
    internal class NullMessageChannel : IMessageSender, IDisposable
    {
        public bool SendMessage(string serviceType, Message message, bool isResponse, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy)
        {
            return false;
        }

        public bool IsP2PChannelExist(string serviceType)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
