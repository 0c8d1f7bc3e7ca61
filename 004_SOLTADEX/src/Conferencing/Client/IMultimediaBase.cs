using SOLTADEX.Contracts;
using SOLTADEX;

namespace Conferencing.Client
{
	/// <summary>
	/// The multimedia manager as the meeting client calls it back: what other users (or the local user)
	/// ask of this user's devices, the customised messages and the chat-group notices that arrive.
	/// </summary>
	internal interface IMultimediaBase
	{
		ConnectResponseContract HandleConnectRequest(string userID, MultimediaDeviceType deviceType);

		void OnDisconnect(string userID, MultimediaDeviceType deviceType);

		void HandleDeviceCommand(string userID, MultimediaDeviceType deviceType, int commandType, byte[] command);

		byte[] HandleDeviceQuery(string userID, MultimediaDeviceType deviceType, int queryType, byte[] query);

		void HandleCustomMessage(string userID, int messageType, byte[] message, string tag);

		void OnChatGroupMemberJoined(string userID, string groupID, ChatType chatType);

		void OnChatGroupMemberExited(string userID, string groupID, ChatType chatType);

		void ForceIFrame(MultimediaDeviceType deviceType);
	}
}
