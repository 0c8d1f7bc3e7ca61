using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// The server engine's TLS settings: the server certificate, the protocols it accepts and whether a
/// client certificate's revocation is checked. ChatClient hands them to TlsStreamFactory when
/// encryption is on; with none set it uses an empty instance (no certificate, the system's protocols).
/// </summary>
internal class SecuritySettings
{
	private X509Certificate2 certificate;
	private SslProtocols sslProtocols = SslProtocols.None;
	private bool checkCertificateRevocation;

	public SecuritySettings()
	{
	}

	public SecuritySettings(X509Certificate2 certificate, SslProtocols sslProtocols, bool checkCertificateRevocation)
	{
		this.certificate = certificate;
		this.sslProtocols = sslProtocols;
		this.checkCertificateRevocation = checkCertificateRevocation;
	}

	public X509Certificate2 GetCertificate()
	{
		return this.certificate;
	}

	public SslProtocols GetSslProtocols()
	{
		return this.sslProtocols;
	}

	public bool GetCheckCertificateRevocation()
	{
		return this.checkCertificateRevocation;
	}
}
