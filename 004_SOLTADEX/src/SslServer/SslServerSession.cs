using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Sessions;
using Streaming.Transport;

namespace SslServer
{
	/// <summary>
	/// The binary TCP server over TLS: each accepted connection is authenticated as the server with the
	/// certificate before its session reads, and the session then reads and writes through the TLS stream.
	/// </summary>
	internal class SslServerSession : AsyncStreamReader
	{
		private X509Certificate2 serverCertificate;
		private SslProtocols enabledSslProtocols;
		private bool clientCertificateRequired;

		public SslServerSession(X509Certificate2 serverCertificate, SslProtocols enabledSslProtocols, bool clientCertificateRequired)
		{
			this.serverCertificate = serverCertificate;
			this.enabledSslProtocols = enabledSslProtocols;
			this.clientCertificateRequired = clientCertificateRequired;
		}

		/// <summary>
		/// A failed handshake throws, and the listener closes the connection before any session is kept.
		/// </summary>
		internal override AsyncOperation CreateSession(NetworkStream stream, IPEndPoint remoteEndPoint)
		{
			ClientSession session = (ClientSession)base.CreateSession(stream, remoteEndPoint);
			SslStream sslStream = new SslStream(stream, false);
			sslStream.AuthenticateAsServer(this.serverCertificate, this.clientCertificateRequired, this.enabledSslProtocols, false);
			session.SetStream(sslStream);
			return session;
		}
	}
}
