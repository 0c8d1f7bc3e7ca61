using System;
using System.Net;
using System.Net.Sockets;

namespace RuntimeIdentity
{
	/// <summary>
	/// What identifies this running process to the licence service.
	/// </summary>
	internal static class ProcessContext
	{
		/// <summary>
		/// Drawn once per process.
		/// </summary>
		internal static readonly int RandomId = new Random().Next();

		internal static readonly string ExecutablePath = Environment.ProcessPath;

		internal static readonly string LocalIpAddress = GetLocalIpAddress();

		/// <summary>
		/// The token of a session with the licence service; none is ever opened here, so it stays null.
		/// </summary>
		internal static string SessionToken;

		private static string GetLocalIpAddress()
		{
			try
			{
				foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
					{
						return address.ToString();
					}
				}
			}
			catch (SocketException)
			{
			}
			return IPAddress.Loopback.ToString();
		}
	}
}
