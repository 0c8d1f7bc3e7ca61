/*
 * Tracks file transfers by project ID through three keyed stores: queries waiting to start,
 * queries that have started, and the live session objects that handle their packages. A query
 * enters through AddOutgoingTransfer and moves to the active store when StartTransfer builds a
 * session for it. It leaves when the session reports completion or disruption, or when
 * CancelTransfer drops it. A disrupted transfer leaves a CacheEntry in the resume cache, which
 * PrepareTransferSession can hand back to a later StartTransfer. Subscribers are told of starts,
 * completions, disruptions, progress and closed connections through delegate fields that are
 * updated with lock-free compare-exchange loops.
 */
namespace FileReceiving
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using App.Caching.Entries;
	using TransceiverCore;
	using ESBasic;
	using ESBasic.Loggers;
	using ESBasic.ObjectManagement.Managers;
	using SOLTADEX.Communication.Plus.FileTransceiver;
	using Resources;
	using TransferInfos;
	using App.Transfer;

	internal class FileTransferManager : IFileTransceiver, IFileTransferNotifier, IDisposable
	{
		/// <summary>
		/// Folder that every new FileTransferTask and resumable FileSender is given; the static
		/// constructor fills it from a resource string.
		/// </summary>
		public static string DefaultSavePath;

		private CbFileSendedProgress sendProgress;

		private IAgileLogger logger;

		private CbGeneric<string> connectionClosed;

		private CbGeneric<FileTransferEventArgs> resumedTransferStarted;

		private CbGeneric<FileTransferEventArgs> fileTransCompleted;

		private CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> transferDisrupted;

		private CbGeneric<FileTransferEventArgs> transferStarted;

		private CbGeneric<FileTransferEventArgs> transferFinished;

		/// <summary>
		/// Queries that have been offered but not yet started, keyed by project ID; StartTransfer,
		/// RejectOutgoingTransfer and CancelTransfer take them out.
		/// </summary>
		private IObjectManager<string, CacheQuery> outgoingTransfers;

		/// <summary>
		/// Queries whose session has been created, keyed by project ID; StartTransfer checks this
		/// store so that each project runs at most one session.
		/// </summary>
		private IObjectManager<string, CacheQuery> activeTransfers;

		/// <summary>
		/// Stores CacheEntry records of interrupted transfers so that they can be resumed, and is
		/// told when a transfer starts from one.
		/// </summary>
		private CacheStoreBase resumeCache;

		/// <summary>
		/// Live session per project ID; SendFilePackage, GetProjectStatus and GetProjectName find
		/// their session here.
		/// </summary>
		private IObjectManager<string, ProjectSession> sessions;

		static FileTransferManager()
		{
			DefaultSavePath = ResourceStringDecoder.DecodeResourceString(20380);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetLogger(IAgileLogger value)
		{
			// A null logger is replaced by an EmptyAgileLogger so that the sessions built later
			// always receive a usable logger.
			IAgileLogger agileLogger = value;
			if (value == null)
			{
				agileLogger = new EmptyAgileLogger();
			}
			this.logger = agileLogger;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveConnectionClosedHandler(CbGeneric<string> handler)
		{
			// Lock-free removal: the removed list is stored only if the field still holds the
			// value read, otherwise the loop retries with the newer value, so a concurrent add or
			// remove is not lost.
			CbGeneric<string> current = this.connectionClosed;
			CbGeneric<string> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<string>>(ref this.connectionClosed, (CbGeneric<string>)Delegate.Remove(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddOutgoingTransfer(CacheQuery query)
		{
			// The key comes from the query itself, so later lookups by that project ID find this
			// query.
			this.outgoingTransfers.Add(query.GetProjectID(), query);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RejectOutgoingTransfer(string projectID)
		{
			CacheQuery query = this.outgoingTransfers.Get(projectID);
			// An unknown or already started project ID is ignored, and no disruption event is
			// raised for it.
			if (query == null)
			{
				return;
			}
			this.outgoingTransfers.Remove(projectID);
			// Reported as a rejection before the transfer ever started, so no session or resume
			// entry is involved.
			this.transferDisrupted(query, FileTransDisrupttedType.RejectAccepting);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CacheQuery GetOutgoingTransfer(string projectID)
		{
			return this.outgoingTransfers.Get(projectID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CacheEntry PrepareTransferSession(CacheQuery query)
		{
			// Returns the stored resume entry for this query, if the cache has one; the caller
			// passes it to StartTransfer to resume from it.
			return this.resumeCache.GetResumeEntry(query);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartTransfer(CacheQuery query, CacheEntry entry, bool resume)
		{
			// The query leaves the pending store first, so even a duplicate call that returns
			// early below no longer counts as pending.
			this.outgoingTransfers.Remove(query.GetProjectID());
			// A second start for a project that already has an active transfer does nothing, which
			// keeps one session per project ID.
			if (this.activeTransfers.Contains(query.GetProjectID()))
			{
				return;
			}
			this.activeTransfers.Add(query.GetProjectID(), query);
			// Resuming needs both the flag and a stored entry; for example resume = true with
			// entry = null starts a fresh transfer.
			bool resuming = resume && entry != null;
			ProjectSession session;
			// Three kinds of session: a folder gets a FileTransferTask, a query with no local file
			// path gets a FileSender that saves into DefaultSavePath, and a query with a local
			// path gets a FileSender that reads that file.
			if (query.IsFolder())
			{
				FileTransferTask task;
				if (resuming)
				{
					task = new FileTransferTask(this.logger, query.GetProjectID(), DefaultSavePath, entry);
				}
				else
				{
					task = new FileTransferTask(this.logger, query.GetProjectID(), query.GetFileName(), query.GetFileLength(), DefaultSavePath);
				}
				// Only folder tasks are wired to raise the connection-closed event when they
				// finish.
				task.AddCompletedCallback(new CbGeneric<string>(this.RaiseConnectionClosed));
				session = task;
			}
			else if (query.GetLocalFilePath() == null)
			{
				if (resuming)
				{
					session = new App.Transfer.Sending.FileSender(this.logger, query.GetProjectID(), entry);
				}
				else
				{
					session = new App.Transfer.Sending.FileSender(this.logger, query.GetProjectID(), query.GetFileName(), query.GetFileLength(), DefaultSavePath);
				}
			}
			else
			{
				session = new FileSending.FileSender(this.logger, query.GetProjectID(), query.GetLocalFilePath(), query.GetFileLength());
			}
			// Completion, disruption and progress of the session are routed back here, where the
			// stores are cleaned up and subscribers are told.
			session.FileTransCompleted += new CbGeneric<string>(this.OnSessionCompleted);
			session.AddDisruptedHandler(new CbFileTransDisruptted(this.OnSessionDisrupted));
			session.AddSendProgressHandler(new CbFileSendedProgress(this.OnSendProgress));
			this.sessions.Add(query.GetProjectID(), session);
			// The second argument is true for a fresh start and false when resuming from the
			// entry.
			this.resumeCache.OnTransferStarted(entry, !resuming);
			// Subscribers to resumed starts and to fresh starts are kept in separate delegate
			// fields, so only one of the two lists hears about this start.
			if (resuming)
			{
				this.resumedTransferStarted(query);
			}
			else
			{
				this.transferStarted(query);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseConnectionClosed(string projectID)
		{
			// A null check is needed because the delegate field is null while no handler is
			// subscribed.
			if (this.connectionClosed != null)
			{
				this.connectionClosed(projectID);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CacheQuery FindTransfer(string projectID)
		{
			// Active transfers are searched first, so a project ID present in both stores resolves
			// to its active query.
			CacheQuery query = this.activeTransfers.Get(projectID);
			if (query == null)
			{
				query = this.outgoingTransfers.Get(projectID);
			}
			return query;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TransferStatus GetProjectStatus(string projectID)
		{
			ProjectSession session = this.sessions.Get(projectID);
			TransferStatus result;
			// Yields null when no session exists, which includes pending transfers that have not
			// started and transfers that have ended.
			if (session != null)
			{
				result = session.CreateTaskInfo();
			}
			else
			{
				result = null;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendFilePackage(string sourceID, FilePackage package)
		{
			ProjectSession session = this.sessions.Get(package.ProjectID);
			// Packages for a project with no live session are silently dropped.
			if (session == null)
			{
				return;
			}
			session.HandlePackage(package);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelTransfer(string projectID, FileTransDisrupttedType disrupttedType, string cause)
		{
			// A pending transfer has no session yet, so it is only taken out and reported with the
			// given cause and type.
			if (this.outgoingTransfers.Contains(projectID))
			{
				CacheQuery query = this.outgoingTransfers.Get(projectID);
				query.SetCause(cause);
				this.outgoingTransfers.Remove(projectID);
				this.transferDisrupted(query, disrupttedType);
				return;
			}
			ProjectSession session = this.sessions.Get(projectID);
			if (session != null)
			{
				// A live session is asked to cancel itself; this method leaves its entries in the
				// stores, and OnSessionCompleted and OnSessionDisrupted are the shown methods that
				// remove them.
				session.Cancel(disrupttedType, false, cause);
				return;
			}
			// With neither a pending entry nor a session, a leftover active entry is dropped
			// without raising any event.
			if (this.activeTransfers.Contains(projectID))
			{
				this.activeTransfers.Remove(projectID);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSessionCompleted(string projectID)
		{
			// The query is looked up before the stores are cleared, because FindTransfer could no
			// longer find it afterwards.
			CacheQuery query = this.FindTransfer(projectID);
			this.activeTransfers.Remove(projectID);
			this.sessions.Remove(projectID);
			this.fileTransCompleted(query);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSessionDisrupted(string projectID, FileTransDisrupttedType disrupttedType, string cause)
		{
			CacheQuery query = this.FindTransfer(projectID);
			// Resolves the query first and stores the cause on it, so that subscribers to the
			// disruption event can read it.
			query.SetCause(cause);
			ProjectSession session = this.sessions.Get(projectID);
			CacheEntry entry;
			// A resumable session is treated as a FileTransferTask, and its relative path and
			// package counts are added to the entry so that resuming can continue package by
			// package.
			if (session.IsResumable())
			{
				FileTransferTask task = (FileTransferTask)session;
				entry = new CacheEntry(query.GetDestUserID(), query.GetOriginPath(), query.GetFileLength(), query.GetLastUpdateTime(), session.GetRemoteFolder(), session.GetLocalFolder(), session.GetSentBytes(), task.GetRelativePath(), task.GetPackageCount(), task.GetSentPackages());
			}
			else
			{
				entry = new CacheEntry(query.GetDestUserID(), query.GetOriginPath(), query.GetFileLength(), query.GetLastUpdateTime(), session.GetRemoteFolder(), session.GetLocalFolder(), session.GetSentBytes());
			}
			// The resume entry is saved before the stores are cleared and subscribers are told, so
			// a restart attempted from the event handler can find it.
			this.resumeCache.AddResumeEntry(entry);
			this.activeTransfers.Remove(projectID);
			this.sessions.Remove(projectID);
			this.transferDisrupted(query, disrupttedType);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSendProgress(string projectID, ulong total, ulong sent)
		{
			// Forwards progress as reported by the session, with total and sent both in the
			// session's own units.
			this.sendProgress(projectID, total, sent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseAllSessions()
		{
			// Sessions are only suspended, not cancelled, so they stay registered while the resume
			// cache persists everything it holds.
			foreach (ProjectSession session in this.sessions.GetAll())
			{
				session.Suspend();
			}
			this.resumeCache.SaveAll();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelAllTransfers()
		{
			// Each session is cancelled as SelfOffline with no cause; pending transfers are not in
			// this key list and are left alone.
			foreach (string projectID in this.sessions.GetKeyList())
			{
				this.CancelTransfer(projectID, FileTransDisrupttedType.SelfOffline, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelTransfersDestOffline(string userID)
		{
			// Cancels the active and pending transfers whose destination is this user, reporting
			// the destination as offline.
			foreach (string projectID in this.GetTransferKeys(userID))
			{
				this.CancelTransfer(projectID, FileTransDisrupttedType.DestOffline, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelChannelTransfers(string userID)
		{
			// Same selection as CancelTransfersDestOffline, but the reason given is that the
			// reliable P2P channel closed.
			foreach (string projectID in this.GetTransferKeys(userID))
			{
				this.CancelTransfer(projectID, FileTransDisrupttedType.ReliableP2PChannelClosed, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetProjectName(string projectID)
		{
			ProjectSession session = this.sessions.Get(projectID);
			string result;
			if (session != null)
			{
				result = session.GetTaskName();
			}
			else
			{
				result = null;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetTransferKeys(string userID)
		{
			// A null user means every transfer: the session keys are returned together with the
			// pending keys, without filtering.
			if (userID == null)
			{
				List<string> keys = this.sessions.GetKeyList();
				keys.AddRange(this.outgoingTransfers.GetKeyList());
				return keys;
			}
			// Otherwise active and pending queries are matched by destination user; for example, a
			// user with one active and one pending transfer yields two project IDs, active first.
			List<string> list = new List<string>();
			foreach (CacheQuery query in this.activeTransfers.GetAll())
			{
				if (query.GetDestUserID() == userID)
				{
					list.Add(query.GetProjectID());
				}
			}
			foreach (CacheQuery query in this.outgoingTransfers.GetAll())
			{
				if (query.GetDestUserID() == userID)
				{
					list.Add(query.GetProjectID());
				}
			}
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddTransferRequestedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.resumedTransferStarted;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				// This adds to the resumed-start list, which StartTransfer raises only when
				// resuming from a stored entry.
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.resumedTransferStarted, (CbGeneric<FileTransferEventArgs>)Delegate.Combine(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveTransferRequestedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.resumedTransferStarted;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.resumedTransferStarted, (CbGeneric<FileTransferEventArgs>)Delegate.Remove(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddSendProgressHandler(CbFileSendedProgress handler)
		{
			CbFileSendedProgress current = this.sendProgress;
			CbFileSendedProgress expected;
			do
			{
				expected = current;
				// A combined list is built from the value just read and stored only if the field
				// is unchanged, so two threads subscribing at once both end up in the list.
				CbFileSendedProgress combined = (CbFileSendedProgress)Delegate.Combine(expected, handler);
				current = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.sendProgress, combined, expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveSendProgressHandler(CbFileSendedProgress handler)
		{
			CbFileSendedProgress current = this.sendProgress;
			CbFileSendedProgress expected;
			do
			{
				expected = current;
				CbFileSendedProgress remaining = (CbFileSendedProgress)Delegate.Remove(expected, handler);
				current = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.sendProgress, remaining, expected);
			}
			while (current != expected);
		}

		public event CbGeneric<FileTransferEventArgs> FileTransCompleted
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// Same compare-exchange loop as the other handler methods, exposed as a standard
				// event; the list is raised from OnSessionCompleted.
				CbGeneric<FileTransferEventArgs> current = this.fileTransCompleted;
				CbGeneric<FileTransferEventArgs> expected;
				do
				{
					expected = current;
					CbGeneric<FileTransferEventArgs> combined = (CbGeneric<FileTransferEventArgs>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.fileTransCompleted, combined, expected);
				}
				while (current != expected);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				CbGeneric<FileTransferEventArgs> current = this.fileTransCompleted;
				CbGeneric<FileTransferEventArgs> expected;
				do
				{
					expected = current;
					CbGeneric<FileTransferEventArgs> remaining = (CbGeneric<FileTransferEventArgs>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.fileTransCompleted, remaining, expected);
				}
				while (current != expected);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddTransferDisruptedHandler(CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> handler)
		{
			// The disruption list is raised by RejectOutgoingTransfer, CancelTransfer for pending
			// transfers, and OnSessionDisrupted.
			CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> current = this.transferDisrupted;
			CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs, FileTransDisrupttedType>>(ref this.transferDisrupted, (CbGeneric<FileTransferEventArgs, FileTransDisrupttedType>)Delegate.Combine(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveTransferDisruptedHandler(CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> handler)
		{
			CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> current = this.transferDisrupted;
			CbGeneric<FileTransferEventArgs, FileTransDisrupttedType> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs, FileTransDisrupttedType>>(ref this.transferDisrupted, (CbGeneric<FileTransferEventArgs, FileTransDisrupttedType>)Delegate.Remove(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddTransferAbortedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.transferStarted;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				// This adds to the fresh-start list, which StartTransfer raises when no resume
				// entry is used.
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.transferStarted, (CbGeneric<FileTransferEventArgs>)Delegate.Combine(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveTransferAbortedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.transferStarted;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.transferStarted, (CbGeneric<FileTransferEventArgs>)Delegate.Remove(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddTransferFinishedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.transferFinished;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				// Handlers here go into the transferFinished field, which is separate from the
				// FileTransCompleted list.
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.transferFinished, (CbGeneric<FileTransferEventArgs>)Delegate.Combine(expected, handler), expected);
			}
			while (current != expected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void RemoveTransferFinishedHandler(CbGeneric<FileTransferEventArgs> handler)
		{
			CbGeneric<FileTransferEventArgs> current = this.transferFinished;
			CbGeneric<FileTransferEventArgs> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<CbGeneric<FileTransferEventArgs>>(ref this.transferFinished, (CbGeneric<FileTransferEventArgs>)Delegate.Remove(expected, handler), expected);
			}
			while (current != expected);
		}

		public int TTL4ResumedFileItem
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Both accessors pass straight through to the resume cache, which holds the value.
				return this.resumeCache.TTL4ResumedFileItem;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.resumeCache.TTL4ResumedFileItem = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Only the resume cache is disposed; live sessions are not touched, so
			// CloseAllSessions comes first if their state should be saved.
			this.resumeCache.Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void AddConnectionClosedHandler(CbGeneric<string> handler)
		{
			CbGeneric<string> current = this.connectionClosed;
			CbGeneric<string> expected;
			do
			{
				expected = current;
				// Handlers added here hear project IDs from folder tasks that finish, as wired in
				// StartTransfer.
				current = Interlocked.CompareExchange<CbGeneric<string>>(ref this.connectionClosed, (CbGeneric<string>)Delegate.Combine(expected, handler), expected);
			}
			while (current != expected);
		}
	}
}
