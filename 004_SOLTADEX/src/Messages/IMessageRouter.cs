using System.Net;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;

namespace Messages
{
	/// <summary>
	/// The P2P session's requests to the server (P2PSessionClient2): a user's P2P address, this client's
	/// public end point, publishing its own P2P address, and asking a peer to connect back over UDP or TCP.
	/// </summary>
	internal interface IMessageRouter
	{
		UserAddressInfo RequestUserAddress(string peerID);

		UserAddressInfo GetUserAddressInfo(string peerID);

		IPEndPoint GetNatUdpInfo();

		void UpdateP2PAddress(P2PAddress address);

		void RequestPeerP2PConnect(string peerID);

		void RequestPeerTunnelConnect(string peerID);
	}
}
