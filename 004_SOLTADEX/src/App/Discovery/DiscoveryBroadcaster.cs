namespace App.Discovery
{
	using System;
	using System.IO;
	using ESBasic.Loggers;
	using FileCaching.Items;
	using FileCaching.Queries;
	using FileSendCallbacks;
	using global::Messaging.Handlers;
	using SOLTADEX.Communication.Basic;
	using SOLTADEX.Communication.Plus.Application.FileTransfering;
	using SOLTADEX.Communication.Plus.FileTransceiver;

	/// <summary>
	/// The server's file service: it tells its users of offered files and hands receiving to
	/// FileTransferCore.FileTransferManager and sending to FileTransfer.FileTransferManager.
	/// </summary>
	internal class DiscoveryBroadcaster : IDiscoveryService, IRunnable, IDisposable
	{
		private int socketPort;
		private int port;
		private IAgileLogger logger = new EmptyAgileLogger();
		private global::FileTransfer.FileTransferManager transferManager;
		private FileMessageTypeRoom fileMessageTypes;
		private FileTransferCore.FileTransferManager coreTransferManager;
		private MessageCodec serializer;
		private IChannelHandler messageChannel;
		private ChannelManager channel;
		private string currentUserID;

		public event FileSendCallback FileRequestReceived;

		/// <summary>
		/// A peer's answer to an offer of an outgoing task: the task, with its reject cause as status
		/// text, and whether it was accepted.
		/// </summary>
		public event ESBasic.CbGeneric<FileTransferTask, bool> FileResponseReceived;

		public DiscoveryBroadcaster(int socketPort)
		{
			this.socketPort = socketPort;
		}

		/// <summary>
		/// The client's file controller, which has no listening port.
		/// </summary>
		public DiscoveryBroadcaster()
		{
		}

		public void SetPort(int value)
		{
			this.port = value;
		}

		public void SetLogger(IAgileLogger value)
		{
			this.logger = value ?? new EmptyAgileLogger();
		}

		public void SetTransferManager(global::FileTransfer.FileTransferManager value)
		{
			this.transferManager = value;
		}

		public void SetFileMessageTypes(FileMessageTypeRoom value)
		{
			this.fileMessageTypes = value;
		}

		/// <summary>
		/// A file received in full is reported to the user who offered it, which ends its task there.
		/// </summary>
		public void SetCoreTransferManager(FileTransferCore.FileTransferManager value)
		{
			this.coreTransferManager = value;
			this.coreTransferManager.FileTransCompleted += new ESBasic.CbGeneric<ServerInfo.FileTransferInfo>(this.OnFileReceived);
		}

		private void OnFileReceived(ServerInfo.FileTransferInfo info)
		{
			FileTransferTask task = (FileTransferTask)info;
			SingleFileNotifyContract notice = new SingleFileNotifyContract();
			notice.ProjectID = task.GetSourcePath();
			this.Send(this.serializer.CreateMessage<SingleFileNotifyContract>(this.currentUserID, this.fileMessageTypes.SingleFileRevFinishedNotify, notice, task.GetFallbackUserId()), task.GetFallbackUserId());
		}

		public void SetSerializer(MessageCodec value)
		{
			this.serializer = value;
		}

		public void SetMessageChannel(IChannelHandler value)
		{
			this.messageChannel = value;
		}

		/// <summary>
		/// A client's channel: its messages go to a user over a P2P channel when there is one, else
		/// through the server, which relays them.
		/// </summary>
		public void Channel(ChannelManager value)
		{
			this.channel = value;
		}

		private void Send(Message message, string destUserID)
		{
			if (this.channel != null)
			{
				this.channel.Send(message, false, ActionTypeOnChannelIsBusy.Continue);
				return;
			}
			this.messageChannel.SendMessage(false, message, destUserID, ActionTypeOnChannelIsBusy.Continue);
		}

		/// <summary>
		/// ChatClient passes the server's own user ID here (the token the server's messages carry
		/// as their sender), the same value FileTransfer.FileTransferManager.Initialize gets.
		/// </summary>
		public void SetRootPath(string value)
		{
			this.currentUserID = value;
		}

		public FileTransferEvents.IFileTransferService FileReceivingEvents
		{
			get { return this.coreTransferManager; }
		}

		/// <summary>
		/// An offered task unknown to the receiving manager is ignored; otherwise it is received into
		/// savePath, resuming from its cached partial file when there is one, and the offering user
		/// is told to send from the bytes already held.
		/// </summary>
		public FileTransferEvents.IFileTransferService FileSendingEvents
		{
			get { return this.transferManager; }
		}

		/// <summary>
		/// The outgoing or incoming transfer of the project, or null.
		/// </summary>
		public FileTransferTask GetTransferingProject(string projectID)
		{
			return this.transferManager.GetTask(projectID) ?? this.coreTransferManager.FindTask(projectID);
		}

		/// <summary>
		/// This side stops receiving the project and tells its sender, whose transfer ends as the receiver's cancel.
		/// </summary>
		public void CancelReceiving(string senderID, string projectID)
		{
			this.coreTransferManager.CancelTask(projectID, FileTransDisrupttedType.ActiveCancel, null);
			CancelFileContract cancel = new CancelFileContract();
			cancel.ProjectID = projectID;
			this.Send(this.serializer.CreateMessage<CancelFileContract>(this.currentUserID, this.fileMessageTypes.CancelFileReceiving, cancel, senderID), senderID);
		}

		/// <summary>
		/// This side stops sending the project and tells its receiver, whose receiving ends as the sender's cancel.
		/// </summary>
		public void CancelTransfering(string projectID)
		{
			FileTransferTask task = this.transferManager.GetTask(projectID);
			if (task == null)
			{
				return;
			}
			this.transferManager.DisruptTransfer(projectID, FileTransDisrupttedType.ActiveCancel, null);
			CancelFileContract cancel = new CancelFileContract();
			cancel.ProjectID = projectID;
			this.Send(this.serializer.CreateMessage<CancelFileContract>(this.currentUserID, this.fileMessageTypes.CancelFileSending, cancel, task.GetDestUserId()), task.GetDestUserId());
		}

		public void BeginReceiveFile(string projectID, string savePath)
		{
			FileTransferTask task = this.coreTransferManager.GetOutgoingTask(projectID);
			if (task == null)
			{
				return;
			}
			task.SetFileFullPath(savePath);
			CacheFileItem cacheItem = this.coreTransferManager.CreateStatus(task);
			RejectOrAcceptFileContract answer = new RejectOrAcceptFileContract();
			answer.ProjectID = projectID;
			answer.Agree = true;
			answer.ReceivedCount = cacheItem == null ? 0 : cacheItem.GetBytesDownloaded();
			this.coreTransferManager.HandleTransferRequest(task, cacheItem, true);
			this.Send(this.serializer.CreateMessage<RejectOrAcceptFileContract>(this.currentUserID, this.fileMessageTypes.RejectOrAcceptFile, answer, task.GetFallbackUserId()), task.GetFallbackUserId());
		}

		/// <summary>
		/// The task waits with the sending manager until the user answers (MessageRouter hands the
		/// answer on); the offer goes to the user at once.
		/// </summary>
		public void BeginSendFile(string destUserID, string filePath, string comment, out string projectID)
		{
			projectID = Guid.NewGuid().ToString();
			FileInfo file = new FileInfo(filePath);
			FileTransferTask task = new FileTransferTask(projectID, false, filePath, file.LastWriteTime, destUserID, this.currentUserID, (ulong)file.Length, true, comment);
			this.transferManager.AddTask(task);
			this.Offer(task, comment);
		}

		/// <summary>
		/// The outgoing tasks kept when the connection was lost are offered again under their own
		/// IDs, so each receiver resumes from what it already holds.
		/// </summary>
		public void SendPendingFiles()
		{
			foreach (FileTransferTask task in this.transferManager.TakePendingTasks())
			{
				this.transferManager.AddTask(task);
				this.Offer(task, null);
			}
		}

		private void Offer(FileTransferTask task, string comment)
		{
			string projectID = task.GetSourcePath();
			string filePath = task.GetLocalFilePath();
			string destUserID = task.GetDestUserId();
			FileInfo file = new FileInfo(filePath);
			BeginSendFileContract offer = new BeginSendFileContract();
			offer.ProjectID = projectID;
			offer.IsFolder = false;
			offer.OriginPath = filePath;
			offer.LastUpdateTime = file.LastWriteTime;
			offer.TotalSize = (ulong)file.Length;
			offer.Comment = comment;
			Message message = this.serializer.CreateMessage<BeginSendFileContract>(this.currentUserID, this.fileMessageTypes.BeginSendFile, offer, destUserID);
			this.Send(message, destUserID);
		}

		public void RaiseFileRequestReceived(string projectID, string senderID, string fileName, ulong totalSize, CacheFileItem resumedItem, string comment)
		{
			if (this.FileRequestReceived != null)
			{
				this.FileRequestReceived(projectID, senderID, fileName, totalSize, resumedItem, comment);
			}
		}

		public void OnFileResponded(FileTransferTask task, bool agree)
		{
			if (this.FileResponseReceived != null)
			{
				this.FileResponseReceived(task, agree);
			}
		}

		public void Dispose()
		{
			// The managers are disposed by their owner; only this service's listeners are let go.
			this.FileRequestReceived = null;
			this.FileResponseReceived = null;
		}
	}
}
