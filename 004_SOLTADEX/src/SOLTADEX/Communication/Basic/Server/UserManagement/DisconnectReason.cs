namespace SOLTADEX.Communication.Basic.Server.UserManagement
{
	/// <summary>
	/// Why a user's connection ended; given with the user manager's SomeOneDisconnected.
	/// </summary>
	public enum DisconnectReason
	{
		Normal,
		RemoteClosed,
		NetworkInterrupted,
		MessageInvalid,
		Kick,
		SerNotfy_Exception,
		HeartBeatTimeout,
		BeingPushedOut,
		NewConnectionIgnored
	}
}
