/*
 * Runs a message through an ordered list of sinks, feeding each sink's result into the next.
 * Incoming messages go front to back and outgoing ones back to front. With sinks [A, B], incoming
 * runs A then B and outgoing runs B then A, so the layers nest like a stack.
 */
using System.Collections;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;

sealed class MessageTransformerChain: IMessageSink
{
    IList<IMessageSink> transformers;
    public void SetTransformers(IList<IMessageSink> sinks)
    {
        transformers = sinks ?? new List<IMessageSink> ();
    }
    public Message ProcessIncoming(Message message)
    {
        if(message == null)
        {
            // A null message returns null without calling any sink.
            return null;
        }
        Message result = message;
        for(int i = 0; i < transformers.Count; i++)
        {
            result = transformers[i].ProcessIncoming(result);
        }
        return result;
    }
    public Message ProcessOutgoing(Message message)
    {
        if(message == null)
        {
            return null;
        }
        Message result = message;
        for(int i = transformers.Count - 1; i >= 0; i--)
        {
            result = transformers[i].ProcessOutgoing(result);
        }
        return result;
    }
}
