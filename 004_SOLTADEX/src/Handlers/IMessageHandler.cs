/*
 * Channel handler that also accepts messages through Deliver.
 */
using SOLTADEX.Communication.Basic;
using Messaging.Handlers;

namespace Handlers
{
    interface IMessageHandler : IChannelHandler
    {
        void Deliver(Message message);
    }
}
