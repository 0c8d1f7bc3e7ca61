namespace Authentication
{
	/// <summary>
	/// The server engine's logon check: whether a user with this client type and password may log on,
	/// and why not.
	/// </summary>
	internal interface IAuthenticator
	{
		bool VerifyUser(string clientType, string userID, string password, out string failureCause);
	}
}
