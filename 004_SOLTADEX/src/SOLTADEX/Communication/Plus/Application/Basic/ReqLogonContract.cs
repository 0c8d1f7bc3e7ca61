namespace SOLTADEX.Communication.Plus.Application.Basic
{
	/// <summary>
	/// The body of a logon request: the password, the user ID and the client's system token (the
	/// client type string the server's authenticator checks).
	/// </summary>
	public class ReqLogonContract
	{
		public ReqLogonContract()
		{
		}

		public ReqLogonContract(string password, string userID, string systemToken)
		{
			this.Password = password;
			this.UserID = userID;
			this.SystemToken = systemToken;
		}

		public string Password { get; set; }

		public string UserID { get; set; }

		public string SystemToken { get; set; }
	}
}
