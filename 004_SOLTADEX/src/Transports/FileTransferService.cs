using Messaging;
using PresenceClient;
using P2PSessionClient;
using SOLTADEX.Communication.Basic;

namespace Transports
{
	/// <summary>
	/// The client engine as the meeting client holds it (its communicator): the connection's state, the
	/// information channel and the logon client's queries.
	/// </summary>
	internal interface FileTransferService
	{
		bool Connected { get; }

		AgileIPE GetConnectionEndPoint();

		bool IsConnectionAlive();

		void DisableAsyncTask(bool disabled);

		void Close();

		MessageChannel GetMessageChannel();

		ChannelStatistics GetLogonManager();

		P2PChannelManager GetP2PSession();

		App.Discovery.DiscoveryBroadcaster GetFileController();
	}
}
