using System.Collections.Generic;
using System.Linq;
using System.Net;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace UserSessions
{
	/// <summary>
	/// The online users, by user ID and by the endpoint of their connection; thread-safe.
	/// </summary>
	internal class UserRepository
	{
		private Dictionary<string, UserData> users = new Dictionary<string, UserData>();
		private Dictionary<IPEndPoint, string> userIDs = new Dictionary<IPEndPoint, string>();
		private object locker = new object();

		public void AddUser(UserData user)
		{
			lock (this.locker)
			{
				this.users[user.UserID] = user;
				this.userIDs[user.Address] = user.UserID;
			}
		}

		public void RemoveUser(string userID)
		{
			lock (this.locker)
			{
				UserData user;
				if (this.users.TryGetValue(userID, out user))
				{
					this.users.Remove(userID);
					string owner;
					if (this.userIDs.TryGetValue(user.Address, out owner) && owner == userID)
					{
						this.userIDs.Remove(user.Address);
					}
				}
			}
		}

		public UserData GetUser(string userID)
		{
			lock (this.locker)
			{
				UserData user;
				return userID != null && this.users.TryGetValue(userID, out user) ? user : null;
			}
		}

		public string GetUserID(IPEndPoint endPoint)
		{
			lock (this.locker)
			{
				string userID;
				return endPoint != null && this.userIDs.TryGetValue(endPoint, out userID) ? userID : null;
			}
		}

		public bool IsUserOnLine(string userID)
		{
			return this.GetUser(userID) != null;
		}

		public int GetUserCount()
		{
			lock (this.locker)
			{
				return this.users.Count;
			}
		}

		public List<UserData> GetAllUsers()
		{
			lock (this.locker)
			{
				return this.users.Values.ToList();
			}
		}

		public List<string> GetOnlineUserList()
		{
			lock (this.locker)
			{
				return this.users.Keys.ToList();
			}
		}

		public void Clear()
		{
			lock (this.locker)
			{
				this.users.Clear();
				this.userIDs.Clear();
			}
		}
	}
}
