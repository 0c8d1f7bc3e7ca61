using SOLTADEX.Communication.Basic;

namespace RoomUsers
{
	/// <summary>
	/// The displayer a server without a user view gets: it shows nothing.
	/// </summary>
	internal class EmptyUserDisplayer : IUserDisplayer
	{
		public void ClearAll()
		{
		}

		public void AddUser(string userID, ClientType clientType, string tag)
		{
		}

		public void OnMessageSent(string userID, int size)
		{
		}

		public void OnMessageReceived(string userID, int size)
		{
		}

		public void RemoveUser(string userID, string tag)
		{
		}
	}
}
