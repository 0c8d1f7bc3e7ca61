using BroadcastGroups;
using InformationHandling;
using Messaging;
using SOLTADEX.Communication.Basic.Server.UserManagement;

/// <summary>
/// The server engine as the multimedia server and its handlers use it: its port, its customise
/// controller, its user manager, its group controller, the processor of information for users who are
/// not online, and closing it. Implemented by ClientNetwork.ChatClient (standalone) and
/// Messaging.Client.CommunicationClient (cluster).
/// </summary>
internal interface ChatHost
{
	int Port { get; }

	void Close();

	/// <summary>
	/// The customise controller: customised information, blobs, and the envelope of information whose
	/// receiver was offline.
	/// </summary>
	IInformationService GetProtocolHandler();

	/// <summary>
	/// The user manager: who is online, and who comes and goes.
	/// </summary>
	IUserManager GetConnectionInfo();

	/// <summary>
	/// The group controller, which broadcasts to a group's members.
	/// </summary>
	IBroadcastHub GetRoomManager();

	/// <summary>
	/// The contacts controller (null until a credential is set).
	/// </summary>
	IMediaEngine GetAuthenticator();

	/// <summary>
	/// The file controller: offered files, the receiving events, and receiving a file.
	/// </summary>
	App.Discovery.IDiscoveryService GetDataSender();

	/// <summary>
	/// Hands information and queries for users who are not online to the processor, and lets the logon
	/// controller count the users the online service keeps online.
	/// </summary>
	void SendSessionPacket(IContentProcessor contentProcessor, IUserOnlineService userOnlineService);
}
