namespace P2PSessionClient
{
	/// <summary>
	/// The client engine's P2P session as its users hold it (DefaultChannel.GetP2PSession): whether a
	/// channel to a user is open, and opening one in the background.
	/// </summary>
	internal interface P2PChannelManager
	{
		bool IsP2PChannelExist(string account);

		void ConnectToPeer(string account);
	}
}
