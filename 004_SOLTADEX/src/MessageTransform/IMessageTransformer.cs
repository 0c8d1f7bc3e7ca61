namespace MessageTransform
{
    using Message = SOLTADEX.Communication.Basic.Message;

    /// <summary>
    /// Converts messages to and from wire form; the two methods are expected to be used as a pair.
    /// </summary>
    internal interface IMessageTransformer
    {

        Message ToWireMessage(Message message);

        Message FromWireMessage(Message message);
    }
}
