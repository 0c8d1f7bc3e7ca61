namespace FileTransfer
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;
	using ESBasic.Loggers;
	using ESBasic.ObjectManagement.Managers;
	using FileCaching.Queries;
	using Messaging.Handlers;
	using SOLTADEX.Communication.Basic;
	using SOLTADEX.Communication.Plus.FileTransceiver;

	/// <summary>
	/// The server's sending side of file transfer, as ChatClient sets it up: it holds the outgoing
	/// tasks keyed by project ID with the channel, codec, package size and chunk factory they are
	/// sent with; the receiving side is FileTransferCore.FileTransferManager.
	/// </summary>
	/// <summary>
	/// The sending side's transfers, and their events: a transfer is sent when it starts, ends when its receiver
	/// reports the file received, and is disrupted when it is ended before that.
	/// </summary>
	internal class FileTransferManager : FileTransferEvents.IFileTransferService
	{
		private IAgileLogger logger = new EmptyAgileLogger();
		private IChannelHandler sender;
		private ChannelManager peerNetwork;
		private MessageCodec options;
		private int transferPriority;
		private Routing.ChunkFactoryBase pathResolver;
		private bool paused;
		private string currentUserID;
		private int packageDataType;
		private IObjectManager<string, FileTransferTask> outgoingTasks = new ObjectManager<string, FileTransferTask>();
		private List<FileTransferTask> pendingTasks = new List<FileTransferTask>();
		private ESBasic.CbGeneric<ServerInfo.FileTransferInfo> sentHandlers;
		private ESBasic.CbGeneric<ServerInfo.FileTransferInfo> receivedHandlers;
		private ESBasic.CbGeneric<ServerInfo.FileTransferInfo> completedHandlers;
		private CbFileSendedProgress progressHandlers;
		private ESBasic.CbGeneric<ServerInfo.FileTransferInfo, FileTransDisrupttedType> disruptionHandlers;

		public event ESBasic.CbGeneric<ServerInfo.FileTransferInfo> FileTransCompleted;

		public void AddFileSentListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.sentHandlers += handler; }

		public void RemoveFileSentListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.sentHandlers -= handler; }

		public void AddFileReceivedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.receivedHandlers += handler; }

		public void RemoveFileReceivedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.receivedHandlers -= handler; }

		public void AddFileCompletedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.completedHandlers += handler; }

		public void RemoveFileCompletedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler) { this.completedHandlers -= handler; }

		public void AddProgressListener(CbFileSendedProgress handler) { this.progressHandlers += handler; }

		public void RemoveProgressListener(CbFileSendedProgress handler) { this.progressHandlers -= handler; }

		public void AddDisruptionListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo, FileTransDisrupttedType> handler) { this.disruptionHandlers += handler; }

		public void RemoveDisruptionListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo, FileTransDisrupttedType> handler) { this.disruptionHandlers -= handler; }

		public void SetLogger(IAgileLogger value)
		{
			this.logger = value ?? new EmptyAgileLogger();
		}

		public void SetSender(IChannelHandler value)
		{
			this.sender = value;
		}

		/// <summary>
		/// A client's channel: packages go to the user over a P2P channel when there is one, else
		/// through the server, which relays them.
		/// </summary>
		public void SetPeerNetwork(ChannelManager value)
		{
			this.peerNetwork = value;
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

		public void SetPathResolver(Routing.ChunkFactoryBase value)
		{
			this.pathResolver = value;
		}

		public void SetPaused(bool value)
		{
			this.paused = value;
		}

		/// <summary>
		/// currentUserID is the server's own user ID that sent packages carry as their sender;
		/// packageDataType is the message type file packages travel under.
		/// </summary>
		public void Initialize(string currentUserID, int packageDataType)
		{
			this.currentUserID = currentUserID;
			this.packageDataType = packageDataType;
		}

		/// <summary>
		/// An offered file waiting for its receiver's answer, keyed by its project ID.
		/// </summary>
		public void AddTask(FileTransferTask task)
		{
			this.outgoingTasks.Add(task.GetSourcePath(), task);
		}

		public FileTransferTask GetTask(string projectID)
		{
			return this.outgoingTasks.Get(projectID);
		}

		/// <summary>
		/// The receiver accepted: the task's file is sent from the receivedCount bytes it already
		/// holds, one package of transferPriority bytes per message, on a thread of its own. Only
		/// single files are sent, so the folder-resume arguments are not read.
		/// </summary>
		public void StartTransfer(string projectID, ulong receivedCount, string disrupttedFileRelativePath, ulong disrupttedFileReceivedCount)
		{
			FileTransferTask task = this.outgoingTasks.Get(projectID);
			if (task == null)
			{
				return;
			}
			FileStream stream = new FileStream(task.GetLocalFilePath(), FileMode.Open, FileAccess.Read, FileShare.Read);
			stream.Seek((long)receivedCount, SeekOrigin.Begin);
			task.SetDataStream(stream);
			this.sentHandlers?.Invoke(task);
			Thread thread = new Thread(() => this.SendPackages(task, stream));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The receiver numbers packages from 1 (its last index starts at 0) and wraps as a byte.
		/// Sending stops when the task is disrupted, which closes the stream under it.
		/// </summary>
		private void SendPackages(FileTransferTask task, FileStream stream)
		{
			byte index = 0;
			ulong sent = (ulong)stream.Position;
			byte[] buffer = new byte[this.transferPriority];
			try
			{
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					FilePackage package = new FilePackage();
					package.ProjectID = task.GetSourcePath();
					package.Index = ++index;
					package.Data = buffer.AsSpan(0, read).ToArray();
					package.PackageType = PackageType.FileTransferingPackage;
					Message message = this.options.CreateMessage<FilePackage>(this.currentUserID, this.packageDataType, package, task.GetDestUserId());
					if (this.peerNetwork != null)
					{
						this.peerNetwork.Send(message, false, ActionTypeOnChannelIsBusy.Continue);
					}
					else
					{
						this.sender.SendMessage(false, message, task.GetDestUserId(), ActionTypeOnChannelIsBusy.Continue);
					}
					sent += (ulong)read;
					this.progressHandlers?.Invoke(task.GetSourcePath(), task.GetTotalBytes(), sent);
				}
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			stream.Close();
		}

		/// <summary>
		/// The transfer ends on the receiver's side (refused, cancelled or failed there): the task
		/// is dropped and its file closed, which also stops a running send.
		/// </summary>
		public void DisruptTransfer(string projectID, FileTransDisrupttedType type, string cause)
		{
			FileTransferTask task = this.outgoingTasks.Get(projectID);
			if (this.EndTask(projectID))
			{
				this.logger.LogWithTime(string.Format("{0} {1} {2}", projectID, type, cause));
				this.disruptionHandlers?.Invoke(task, type);
			}
		}

		/// <summary>
		/// The receiver holds the whole file, so the outgoing task is done.
		/// </summary>
		public void OnSingleFileReceived(string projectID)
		{
			FileTransferTask task = this.outgoingTasks.Get(projectID);
			if (this.EndTask(projectID))
			{
				this.receivedHandlers?.Invoke(task);
				this.completedHandlers?.Invoke(task);
				this.FileTransCompleted?.Invoke(task);
			}
		}

		private bool EndTask(string projectID)
		{
			FileTransferTask task = this.outgoingTasks.Get(projectID);
			if (task == null)
			{
				return false;
			}
			this.outgoingTasks.Remove(projectID);
			if (task.GetDataStream() != null)
			{
				task.GetDataStream().Close();
			}
			return true;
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
					this.DisruptTransfer(task.GetSourcePath(), FileTransDisrupttedType.DestOffline, null);
				}
			}
		}

		/// <summary>
		/// The P2P channel to the user closed: its outgoing tasks end as they do when it goes offline.
		/// </summary>
		public void CancelTasksForChannelClosed(string userID)
		{
			this.DisruptDestOffline(userID);
		}

		/// <summary>
		/// This side lost its connection: every outgoing task ends; with resuming on (the paused
		/// flag is what the client sets from its resume option) each is kept for TakePendingTasks, so
		/// it can be offered again after the next logon and the receiver resumes it.
		/// </summary>
		public void CancelAllTasks()
		{
			foreach (FileTransferTask task in new List<FileTransferTask>(this.outgoingTasks.GetAll()))
			{
				this.EndTask(task.GetSourcePath());
				if (this.paused)
				{
					task.SetIsRunning(false);
					lock (this.pendingTasks)
					{
						this.pendingTasks.Add(task);
					}
				}
			}
		}

		/// <summary>
		/// The tasks kept by CancelAllTasks; each is returned once.
		/// </summary>
		public List<FileTransferTask> TakePendingTasks()
		{
			lock (this.pendingTasks)
			{
				List<FileTransferTask> tasks = new List<FileTransferTask>(this.pendingTasks);
				this.pendingTasks.Clear();
				return tasks;
			}
		}
	}
}
