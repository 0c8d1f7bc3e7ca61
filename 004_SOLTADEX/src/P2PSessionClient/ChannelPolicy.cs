namespace P2PSessionClient
{
	/// <summary>
	/// Which P2P channels P2PConnectionManager.ConnectToPeer tries: both (direct UDP first, then TCP; the
	/// default), none, only the direct one, or only the TCP one.
	/// </summary>
	internal enum ChannelPolicy
	{
		All = 0,
		Disabled,
		P2POnly,
		TunnelOnly
	}
}
