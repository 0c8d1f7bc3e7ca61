/*
 * Builds the channel, connection and sender objects for the app, choosing concrete types by
 * connection mode. TCP mode gets either an SSL server channel or a plain asynchronous socket
 * connection, and any other mode gets a socket session; the remaining factories take no mode and
 * create one fixed type.
 */
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using AsyncNetwork;
using Channels2;
using Handshaking;
using Messaging.Channels;
using Network;
using Receiving;
using SecureTransport;
using SocketSessions;

namespace App.Channels
{
    internal static class ChannelFactory
    {
        public static IChannel CreateSslAuthenticator(ConnectionMode type,
                                                      bool useSsl,
                                                      X509Certificate2 certificate,
                                                      SslProtocols protocols,
                                                      bool checkCertificateRevocation)
        {
            // The certificate, protocols and revocation flag are used only for TCP with SSL on,
            // and any other mode ignores all four.
            if (type == ConnectionMode.Tcp)
            {
                if (useSsl)
                    return new SslServerChannel(certificate, protocols, checkCertificateRevocation);

                return new AsyncSocketConnection();
            }

            return new SocketSession();
        }

        public static ClientConnection CreateConnectionState(ConnectionMode type)
        {
            // TCP mode gets an AsyncReceiver, and every other mode falls through to a
            // HandshakeHandler.
            if (type == ConnectionMode.Tcp)
                return new AsyncReceiver();

            return new HandshakeHandler();
        }

        /// <summary>
        /// Each call returns a new instance, since nothing is cached here.
        /// </summary>
        public static IMessageSender CreateSessionSettings()
        {
            return new PeerChannel();
        }

        public static IConnectable CreateTransportPolicy()
        {
            return new UdpChannel();
        }
    }
}
