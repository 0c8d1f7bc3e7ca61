using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace UserSessions
{
	/// <summary>
	/// Whether a user can be reached through this server.
	/// </summary>
	internal interface IConnectionManager
	{
		/// <summary>
		/// A user came online: his ID and the address he came from.
		/// </summary>
		event CbGeneric<string, string> UserConnected;

		event CbGeneric<string, string> UserDisconnected;

		bool IsUserOnLine(string userID);

		List<string> FilterOnlineUsers(List<string> userIDs);
	}

	/// <summary>
	/// A standalone server reaches exactly the users its user manager holds.
	/// </summary>
	internal class UserOnlineChecker : IConnectionManager
	{
		private IUserManager userManager;

		public event CbGeneric<string, string> UserConnected;

		public event CbGeneric<string, string> UserDisconnected;

		public void SetUserManager(IUserManager userManager)
		{
			this.userManager = userManager;
			userManager.SomeOneConnected += this.OnSomeOneConnected;
			userManager.SomeOneDisconnected += this.OnSomeOneDisconnected;
		}

		private void OnSomeOneConnected(UserData user)
		{
			CbGeneric<string, string> handler = this.UserConnected;
			if (handler != null)
			{
				handler(user.UserID, user.Address.ToString());
			}
		}

		private void OnSomeOneDisconnected(UserData user, DisconnectReason reason)
		{
			CbGeneric<string, string> handler = this.UserDisconnected;
			if (handler != null)
			{
				handler(user.UserID, user.Address.ToString());
			}
		}

		public UserData GetUserData(string userID)
		{
			return this.userManager.GetUserData(userID);
		}

		public List<string> FilterOnlineUsers(List<string> userIDs)
		{
			List<string> online = new List<string>();
			foreach (string userID in userIDs ?? new List<string>())
			{
				if (this.IsUserOnLine(userID))
				{
					online.Add(userID);
				}
			}
			return online;
		}

		public bool IsUserOnLine(string userID)
		{
			return this.userManager != null && this.userManager.IsUserOnLine(userID);
		}
	}
}
