/*
 * Exposes a ServerRegistry connection and an IMessageSender, can close, and raises
 * MessageTransfered.
 */
using ServerRegistry;
using ServerRouting;

namespace Transfers
{
    interface ChannelBase
    {
        Connection GetTransferState();
        IMessageSender GetProgress();
        void Close();

        event ESBasic.CbGeneric<string, string, int> MessageTransfered;
    }
}
