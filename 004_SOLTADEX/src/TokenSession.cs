/// <summary>
/// Hands out the message router and server manager it holds, and Close shuts the server manager
/// down before closing the router's connection; a private handler raises MessageTransfered with
/// source ID, destination ID and message type only when subscribers exist.
/// </summary>
internal class TokenSession : ServerToken
{
	public IServerService GetTransport()
	{
		return messageRouter;
	}

	public ServerRegistryBase GetSession()
	{
		return serverManager;
	}

	public void Close()
	{
		serverManager.iemAkltNui();
		messageRouter.CloseConnection();
	}

	private void OnMessageTransfered(string sourceID, string destID, int messageType)
	{
		if (MessageTransfered != null)
		{
			MessageTransfered.Invoke(sourceID, destID, messageType);
		}
	}

	public event ESBasic.CbGeneric<string, string, int> MessageTransfered;

	private ServerManager serverManager;

	private AppServerRouting.ServerMessageRouter messageRouter;

	private ESBasic.Loggers.FileAgileLogger logger;
}
