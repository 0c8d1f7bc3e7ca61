using Messaging;
using MessagingContracts;

// The factory's UDP-channel methods, moved out of TlsStreamFactory.cs unchanged: nothing calls them, and
// ChannelSender and DefaultServerVerifier stand on the UDP channel engine, which the tree does not hold.
internal static partial class TlsStreamFactory
{
    /// <summary>
    /// Each call returns a new instance.
    /// </summary>
    public static IMessageQueue CreateStreamContext()
    {
        return new ChannelSender();
    }

    public static IMessagingEndpoint CreateServerVerifier()
    {
        return new DefaultServerVerifier();
    }
}
