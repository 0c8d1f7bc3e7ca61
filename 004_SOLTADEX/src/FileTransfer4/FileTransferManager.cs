namespace FileTransfer4
{
	using System.Collections.Generic;
	using ESBasic.Loggers;
	using ESBasic.ObjectManagement.Managers;
	using FileCaching.Queries;
	using Messaging.Handlers;
	using SOLTADEX.Communication.Basic;

	/// <summary>
	/// The server's sending side of file transfer, as ChatClient sets it up: it holds the outgoing
	/// tasks keyed by project ID with the channel, codec, package size and chunk factory they are
	/// sent with; the receiving side is FileTransferCore.FileTransferManager.
	/// </summary>
	internal class FileTransferManager
	{
		private IAgileLogger logger = new EmptyAgileLogger();
		private IChannelHandler sender;
		private MessageCodec options;
		private int transferPriority;
		private ChunkFactory pathResolver;
		private bool paused;
		private string rootPath;
		private int packageDataType;
		private IObjectManager<string, FileTransferTask> outgoingTasks = new ObjectManager<string, FileTransferTask>();

		public void SetLogger(IAgileLogger value)
		{
			this.logger = value ?? new EmptyAgileLogger();
		}

		public void SetSender(IChannelHandler value)
		{
			this.sender = value;
		}

		public void SetOptions(MessageCodec value)
		{
			this.options = value;
		}

		/// <summary>
		/// The size in bytes of one file package sent.
		/// </summary>
		public void SetTransferPriority(int value)
		{
			this.transferPriority = value;
		}

		public void SetPathResolver(ChunkFactory value)
		{
			this.pathResolver = value;
		}

		public void SetPaused(bool value)
		{
			this.paused = value;
		}

		/// <summary>
		/// rootPath is where sent files are read from; packageDataType is the message type file
		/// packages travel under.
		/// </summary>
		public void Initialize(string rootPath, int packageDataType)
		{
			this.rootPath = rootPath;
			this.packageDataType = packageDataType;
		}

		/// <summary>
		/// Drops every outgoing task whose receiver has gone offline and closes the stream it read
		/// from.
		/// </summary>
		public void DisruptDestOffline(string userID)
		{
			foreach (FileTransferTask task in new List<FileTransferTask>(this.outgoingTasks.GetAll()))
			{
				if (task.GetDestUserId() == userID)
				{
					this.outgoingTasks.Remove(task.GetSourcePath());
					if (task.GetDataStream() != null)
					{
						task.GetDataStream().Close();
					}
				}
			}
		}
	}
}
