using SOLTADEX.Communication.Basic;
using ConnectionStatus;

namespace Messages
{
    /// <summary>
    /// The text protocol's codec: the delimiter that ends each message, a message's header parsed from
    /// its text (null when it cannot be), and the text encoding.
    /// </summary>
    interface IMessageCodec : ConnectionKind
    {
        byte[] GetDelimiter();
        IParseResult Parse(string text);
        bool IsValid(string text);
    }
}
