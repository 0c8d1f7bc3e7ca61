namespace P2PSessionClient
{
	/// <summary>
	/// The direct (UDP) channel engine as P2PConnectionManager.GetChannelStatus hands it out.
	/// </summary>
	internal interface ChannelStatus
	{
		bool IsP2PChannelExist(string account);
	}
}
