namespace ServerRouting
{
	/// <summary>
	/// The cluster server's router between application servers (UserRouting.UserRouter), as the
	/// platform server reads it.
	/// </summary>
	interface IMessageSender
	{
		int GetOnlineUserCount();
	}
}
