/*
 * Returns every message unchanged in both directions, so it can fill a transformer slot without
 * altering what passes through.
 */
using Message = SOLTADEX.Communication.Basic.Message;
using IMessageTransformer = MessageTransform.IMessageTransformer;

namespace IdentityHandling
{
    /// <summary>
    /// A transponder chainlet does not do anything.
    /// </summary>
    internal sealed class IdentityHandler : IMessageTransformer
    {
        public Message FromWireMessage(Message message)
        {
            return message;
        }

        public Message ToWireMessage(Message message)
        {
            return message;
        }
    }
}
