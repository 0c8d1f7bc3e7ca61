namespace App.Discovery
{
	using System;
	using ESBasic.Loggers;
	using FileCaching.Items;
	using FileCaching.Queries;
	using FileSendCallbacks;
	using Messaging.Handlers;
	using SOLTADEX.Communication.Basic;
	using SOLTADEX.Communication.Plus.Application.FileTransfering;

	/// <summary>
	/// The server's file service: it tells its users of offered files and hands receiving to
	/// FileTransferCore.FileTransferManager and sending to FileTransfer4.FileTransferManager.
	/// </summary>
	internal class DiscoveryBroadcaster : IDiscoveryService, IDisposable
	{
		private int socketPort;
		private int port;
		private IAgileLogger logger = new EmptyAgileLogger();
		private FileTransfer4.FileTransferManager transferManager;
		private FileMessageTypeRoom fileMessageTypes;
		private FileTransferCore.FileTransferManager coreTransferManager;
		private MessageCodec serializer;
		private IChannelHandler messageChannel;
		private string rootPath;

		public event FileSendCallback FileRequestReceived;

		public DiscoveryBroadcaster(int socketPort)
		{
			this.socketPort = socketPort;
		}

		public void SetPort(int value)
		{
			this.port = value;
		}

		public void SetLogger(IAgileLogger value)
		{
			this.logger = value ?? new EmptyAgileLogger();
		}

		public void SetTransferManager(FileTransfer4.FileTransferManager value)
		{
			this.transferManager = value;
		}

		public void SetFileMessageTypes(FileMessageTypeRoom value)
		{
			this.fileMessageTypes = value;
		}

		public void SetCoreTransferManager(FileTransferCore.FileTransferManager value)
		{
			this.coreTransferManager = value;
		}

		public void SetSerializer(MessageCodec value)
		{
			this.serializer = value;
		}

		public void SetMessageChannel(IChannelHandler value)
		{
			this.messageChannel = value;
		}

		public void SetRootPath(string value)
		{
			this.rootPath = value;
		}

		public FileTransferEvents.IFileTransferService FileReceivingEvents
		{
			get { return this.coreTransferManager; }
		}

		/// <summary>
		/// An offered task unknown to the receiving manager is ignored; otherwise it is received into
		/// savePath, resuming from its cached partial file when there is one.
		/// </summary>
		public void BeginReceiveFile(string projectID, string savePath)
		{
			FileTransferTask task = this.coreTransferManager.GetOutgoingTask(projectID);
			if (task == null)
			{
				return;
			}
			task.SetFileFullPath(savePath);
			this.coreTransferManager.HandleTransferRequest(task, this.coreTransferManager.CreateStatus(task), true);
		}

		public void Dispose()
		{
			// The managers are disposed by their owner; only this service's listeners are let go.
			this.FileRequestReceived = null;
		}
	}
}
