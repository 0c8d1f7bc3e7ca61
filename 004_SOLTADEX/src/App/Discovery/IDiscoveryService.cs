namespace App.Discovery
{
	/// <summary>
	/// The server's file service as its users reach it through ChatClient.GetDataSender().
	/// </summary>
	internal interface IDiscoveryService
	{
		event FileSendCallbacks.FileSendCallback FileRequestReceived;

		FileTransferEvents.IFileTransferService FileReceivingEvents { get; }

		/// <summary>
		/// Accepts an offered file and receives it into savePath.
		/// </summary>
		void BeginReceiveFile(string projectID, string savePath);
	}
}
