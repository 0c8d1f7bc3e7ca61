using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

using Networking.Sessions;
using ProxyTunnels;
using ReceiveSessions;
using SslServer;
using Sessions;
using Streaming.Transport;

internal static partial class TlsStreamFactory
{
    #region AboutServer

    public static IConnectionServer CreateSecureStream(ConnectionMode mode, bool useSsl, X509Certificate2 serverCertificate, SslProtocols enabledSslProtocols, bool clientCertificateRequired)
    {
        // TLS applies only to TCP; other modes ignore useSsl and the certificate settings.
        if (mode == ConnectionMode.Tcp)
        {
            if (useSsl)
            {
                return new SslServerSession(serverCertificate, enabledSslProtocols, clientCertificateRequired);
            }
            return new AsyncStreamReader();
        }
        return new AsyncReceiver();
    }

    public static ClientSocket CreateClientSocket(ConnectionMode mode)
    {
        // TCP gets a ReceiveSession; every other mode gets a ProxyTunnelSession.
        if (mode == ConnectionMode.Tcp)
        {
            return new ReceiveSession();
        }
        return new ProxyTunnelSession();
    }

    #endregion
}
