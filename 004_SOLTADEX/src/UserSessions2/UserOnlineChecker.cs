using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace UserSessions2
{
	/// <summary>
	/// Whether a user can be reached through this server.
	/// </summary>
	internal interface IConnectionManager
	{
		bool IsUserOnLine(string userID);
	}

	/// <summary>
	/// A standalone server reaches exactly the users its user manager holds.
	/// </summary>
	internal class UserOnlineChecker : IConnectionManager
	{
		private IUserManager userManager;

		public void SetUserManager(IUserManager userManager)
		{
			this.userManager = userManager;
		}

		public bool IsUserOnLine(string userID)
		{
			return this.userManager != null && this.userManager.IsUserOnLine(userID);
		}
	}
}
