namespace SOLTADEX.Communication.Basic.Server.UserManagement
{
	/// <summary>
	/// Where a user can be reached for P2P: public and private IP, with the TCP and UDP port of each.
	/// </summary>
	public class P2PAddress
	{
		public P2PAddress()
		{
		}

		public P2PAddress(string publicIP, string privateIP, int privateTcpPort, int publicTcpPort, int privateUdpPort, int publicUdpPort)
		{
			this.PublicIP = publicIP;
			this.PrivateIP = privateIP;
			this.PrivateTcpPort = privateTcpPort;
			this.PublicTcpPort = publicTcpPort;
			this.PrivateUdpPort = privateUdpPort;
			this.PublicUdpPort = publicUdpPort;
		}

		public string PublicIP { get; set; }

		public string PrivateIP { get; set; }

		public int PublicTcpPort { get; set; }

		public int PrivateTcpPort { get; set; }

		public int PublicUdpPort { get; set; }

		public int PrivateUdpPort { get; set; }
	}
}
