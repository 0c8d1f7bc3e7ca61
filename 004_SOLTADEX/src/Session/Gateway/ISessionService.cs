namespace Session.Gateway
{
	/// <summary>
	/// The server engine's basic controller as the cluster router uses it: tells every online user a
	/// piece of text (the ID of an application server that went away).
	/// </summary>
	internal interface ISessionService
	{
		void BroadcastMessageToUsers(string info);
	}
}
