/*
 * Lets every message pass and be sent, and returns it unchanged from PostFilter, so it can fill a
 * filter or channel selector slot without affecting messages.
 */
using Message = SOLTADEX.Communication.Basic.Message;
using IMessageFilter = MessageFiltering.IMessageFilter;

namespace PassThroughFiltering
{
    /// <summary>
    /// A filter chainlet does not do anything.
    /// </summary>
    internal sealed class PassThroughFilter : IMessageFilter, Messages.ChannelSelector
    {
        public bool CanPass(Message message)
        {
            return true;
        }

        public bool CanSend(Message message)
        {
            return true;
        }

        public Message PostFilter(Message message)
        {
            return message;
        }
    }
}
