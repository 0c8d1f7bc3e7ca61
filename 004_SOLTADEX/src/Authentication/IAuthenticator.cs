namespace Authentication
{
	/// <summary>
	/// The server engine's logon check: whether a user with this client type and password may log on,
	/// and why not; and the answer to a query before logon.
	/// </summary>
	internal interface IAuthenticator
	{
		bool VerifyUser(string clientType, string userID, string password, out string failureCause);

		/// <summary>
		/// The answer to a query a client makes before it logs on.
		/// </summary>
		string BuildReply(SOLTADEX.Communication.Basic.AgileIPE clientAddress, int queryType, string content);
	}
}
