/*
 * Carries the certificate and the allowed TLS protocol set that a caller fills in and passes as
 * the factory's wssOption argument.
 */
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;


namespace SOLTADEX.Server
{
    /// <summary>
    /// 配置WebSocket安全访问的参数。
    /// </summary>
    public class WssOption
    {
        X509Certificate2 x509Certificate2;

        /// <summary>
        /// 客户端与服务器通信所需的加密证书。
        /// </summary>
        public X509Certificate2 X509Certificate2 { get => x509Certificate2; set => x509Certificate2 = value; }

        /// <summary>
        /// A flags enum whose default is SslProtocols.None, which lets the operating system pick
        /// the protocol when left unset.
        /// </summary>
        private SslProtocols sslProtocols;

        public SslProtocols SslProtocols { get => sslProtocols; set => sslProtocols = value; }
    }
}
