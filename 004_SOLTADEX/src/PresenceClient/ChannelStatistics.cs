namespace PresenceClient
{
	/// <summary>
	/// The logon client's queries that the engine shows its users (DefaultChannel.GetLogonManager).
	/// </summary>
	internal interface ChannelStatistics
	{
		bool IsUserOnline(string targetUserID);
	}
}
