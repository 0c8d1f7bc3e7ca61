using System;

namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// Where one application server of a cluster is reached: its ID in the cluster, its IP and its port.
	/// A server fills it in to register itself; ApplicationServerInfo builds on it.
	/// </summary>
	[Serializable]
	public class ServerConfiguration
	{
		public string ServerID { get; set; }

		public string IP { get; set; }

		public int Port { get; set; }
	}
}
