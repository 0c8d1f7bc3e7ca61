using SOLTADEX.Communication.Basic;

namespace Messaging
{
	/// <summary>
	/// The customised-information channel the engine shows its users (DefaultChannel.GetMessageChannel):
	/// send information to a user or the server, or query and wait for the answer.
	/// </summary>
	internal interface MessageChannel
	{
		void Send(int informationType, byte[] info);

		void Send(string targetUserID, int informationType, byte[] info);

		bool Send(string targetUserID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action);

		byte[] Query(int informationType, byte[] info);

		byte[] Query(string targetUserID, int informationType, byte[] info);
	}
}
