/*
 * Runs a message through an ordered list of transformers, each receiving the previous one's
 * output. Inbound messages go from the first transformer to the last, and outbound ones from the
 * last to the first. SetHandlers must be called before either direction, since the list starts
 * unset.
 */
using System.Collections.Generic;

using Message = SOLTADEX.Communication.Basic.Message;
using IMessageTransformer = MessageTransform.IMessageTransformer;

namespace ChainedHandling
{
    /// <summary>
    /// A transponder calls its filter chain.
    /// </summary>
    internal sealed class ChainedHandler : IMessageTransformer
    {
        private IList<IMessageTransformer> handlers;

        public void SetHandlers(IList<IMessageTransformer> items)
        {
            // A null list becomes empty, so both directions then return the message unchanged.
            handlers = items ?? new List<IMessageTransformer>();
        }

        public Message FromWireMessage(Message message)
        {
            // A null message comes back as null without any handler being called.
            if (message == null)
            {
                return null;
            }

            Message result = message;
            for (var e = 0; e < handlers.Count; e++)
            {
                IMessageTransformer f = handlers[e];
                result = f.FromWireMessage(result);
            }

            return result;
        }

        public Message ToWireMessage(Message message)
        {
            if (message == null)
            {
                return null;
            }

            Message result = message;
            // With handlers A, B, C, outbound runs C, B, A, while inbound runs A, B, C.
            for (var e = handlers.Count - 1; e >= 0; e--)
            {
                IMessageTransformer f = handlers[e];
                result = f.ToWireMessage(result);
            }

            return result;
        }
    }
}
