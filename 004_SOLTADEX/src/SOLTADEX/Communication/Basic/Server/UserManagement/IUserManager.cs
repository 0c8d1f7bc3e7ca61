using System.Collections.Generic;
using System.Net;
using ESBasic;

namespace SOLTADEX.Communication.Basic.Server.UserManagement
{
	/// <summary>
	/// The server engine's view of its online users, as the handlers and the multimedia server ask it.
	/// </summary>
	internal interface IUserManager
	{
		event CbGeneric<UserData> SomeOneConnected;

		event CbGeneric<UserData, DisconnectReason> SomeOneDisconnected;

		int UserCount { get; }

		bool IsUserOnLine(string userID);

		List<string> GetOnlineUserList();

		UserData GetUserData(string userID);

		IPEndPoint GetUserAddress(string userID);
	}
}
