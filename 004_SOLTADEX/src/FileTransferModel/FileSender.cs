/*
 * Streams a file to a destination user as numbered packages and reports progress, completion or
 * disruption through callbacks. Start runs SendFile off the caller's thread. SendFile reads the
 * stream in chunks of currentBlockSize, splits each chunk into blockSize packages and hands each
 * to packageSender. Cancel and CheckSpeed set the shared cancelled flag, which the send loop
 * checks between packages, and record a disruption type and cause. RaiseDisrupted lets at most one
 * disruption callback fire per sender. CheckSpeed must be called repeatedly: the first call only
 * records a baseline, and a later call that sees no progress cancels the send and classifies the
 * stall.
 */
using SOLTADEX.Communication.Plus.FileTransceiver;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ESBasic.Loggers;
using ESBasic.Helpers;
using System.IO;

namespace FileTransferModel
{
	internal class FileSender : TransferCore.TransferTaskBase
	{
		/// <summary>
		/// Add and remove swap the handler list in a compare-exchange loop: if another thread
		/// changed the field between the read and the write, the loop retries, so concurrent
		/// subscribers never drop each other's handlers.
		/// </summary>
		public event CbFileTransCompleted FileTransCompleted
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				CbFileTransCompleted cbFileTransCompleted = this.fileTransCompleted;
				CbFileTransCompleted cbFileTransCompleted2;
				do
				{
					cbFileTransCompleted2 = cbFileTransCompleted;
					CbFileTransCompleted cbFileTransCompleted3 = (CbFileTransCompleted)Delegate.Combine(cbFileTransCompleted2, value);
					cbFileTransCompleted = Interlocked.CompareExchange<CbFileTransCompleted>(ref this.fileTransCompleted, cbFileTransCompleted3, cbFileTransCompleted2);
				}
				while (cbFileTransCompleted != cbFileTransCompleted2);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				CbFileTransCompleted cbFileTransCompleted = this.fileTransCompleted;
				CbFileTransCompleted cbFileTransCompleted2;
				do
				{
					cbFileTransCompleted2 = cbFileTransCompleted;
					CbFileTransCompleted cbFileTransCompleted3 = (CbFileTransCompleted)Delegate.Remove(cbFileTransCompleted2, value);
					cbFileTransCompleted = Interlocked.CompareExchange<CbFileTransCompleted>(ref this.fileTransCompleted, cbFileTransCompleted3, cbFileTransCompleted2);
				}
				while (cbFileTransCompleted != cbFileTransCompleted2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetFileName()
		{
			return this.fileName;
		}

		[SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetFileName(string a)
		{
			this.fileName = a;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetFilePath()
		{
			return this.filePath;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetBlockSize()
		{
			return this.blockSize;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetBlockSize(int a)
		{
			this.blockSize = a;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetSleepInterval()
		{
			return this.sleepInterval;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetSleepInterval(int a)
		{
			this.sleepInterval = a;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public ulong GetFileSize()
		{
			// Reads the size from filePath on every call; the send loop and GetProgressInfo use
			// the fileSize field instead.
			return FileHelper.GetFileSize(this.filePath);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetCurrentBlockSize()
		{
			return this.currentBlockSize;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetCurrentBlockSize(int a)
		{
			this.currentBlockSize = a;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TransferInfos.TransferStatus GetProgressInfo()
		{
			// Returns a snapshot of the name, total size and bytes counted as sent so far.
			return new TransferInfos.TransferStatus(this.fileName, this.fileSize, this.sentSize);
		}

		/// <summary>
		/// A true argument queues SendFile on the thread pool; false starts a dedicated thread kept
		/// in sendThread. Either way Start returns before any data is sent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Start(bool a)
		{
			if (a)
			{
				Task.Run(new Action(this.SendFile));
				return;
			}
			this.sendThread = new Thread(new ParameterizedThreadStart(this.SendThreadProc));
			this.sendThread.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendThreadProc(object a)
		{
			this.SendFile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendFile()
		{
			// Set first so CheckSpeed can tell a send that never began from one that stalled
			// later.
			this.sendThreadStarted = true;
			try
			{
				// The read buffer is never smaller than one block. For example, blockSize 4096
				// with currentBlockSize 1000 raises currentBlockSize to 4096.
				if (this.currentBlockSize < this.blockSize)
				{
					this.currentBlockSize = this.blockSize;
				}
				byte[] buffer = new byte[this.currentBlockSize];
				byte[] block = new byte[this.blockSize];
				byte packageIndex = 0;
				while (this.sentSize < this.fileSize && !this.cancelled)
				{
					ulong remaining = this.fileSize - this.sentSize;
					// A full read happens while more than one buffer remains; otherwise the buffer
					// shrinks to exactly the remaining bytes. With fileSize 10000, buffer 8192 and
					// blockSize 4096, the first chunk gives two full packages, and the second
					// chunk of 1808 bytes gives no full block and one 1808-byte package.
					if (remaining > (ulong)buffer.Length)
					{
						FileHelper.ReadFileData(this.fileStream, buffer, buffer.Length, 0);
					}
					else
					{
						buffer = new byte[remaining];
						FileHelper.ReadFileData(this.fileStream, buffer, (int)remaining, 0);
					}
					// Marks that a read returned, so CheckSpeed blames the network rather than the
					// file read.
					this.fileReadSucceeded = true;
					int blockCount = buffer.Length / this.blockSize;
					int lastBlockSize = buffer.Length % this.blockSize;
					for (int i = 0; i < blockCount; i++)
					{
						if (this.cancelled)
						{
							break;
						}
						// The same block array is refilled for each full block and passed to each
						// FilePackage.
						Buffer.BlockCopy(buffer, i * this.blockSize, block, 0, this.blockSize);
						// sentSize counts bytes handed to packageSender, before the progress
						// callback, not bytes confirmed by the receiver.
						this.sentSize += (ulong)((long)block.Length);
						// packageIndex is pre-incremented, so the first package is numbered 1.
						FilePackage filePackage = new FilePackage(this.fileName, ++packageIndex, block, PackageType.FileTransferingPackage);
						this.packageSender.n1YG9ux4Dx3(this.destUserID, filePackage);
						this.fileSendedProgress(this.GetFileName(), this.fileSize, this.sentSize);
						// The pause throttles the send between packages and is skipped once
						// cancelled, so a cancellation is not delayed by a sleep.
						if (this.sleepInterval > 0 && !this.cancelled)
						{
							Thread.Sleep(this.sleepInterval);
						}
					}
					if (lastBlockSize > 0 && !this.cancelled)
					{
						// The remainder, shorter than blockSize, gets its own exact-size array so
						// the last package carries no padding.
						byte[] lastBlock = new byte[lastBlockSize];
						Buffer.BlockCopy(buffer, blockCount * this.blockSize, lastBlock, 0, lastBlockSize);
						this.sentSize += (ulong)((long)lastBlock.Length);
						FilePackage lastPackage = new FilePackage(this.fileName, ++packageIndex, lastBlock, PackageType.FileTransferingPackage);
						this.packageSender.n1YG9ux4Dx3(this.destUserID, lastPackage);
						this.fileSendedProgress(this.GetFileName(), this.fileSize, this.sentSize);
						if (this.sleepInterval > 0 && !this.cancelled)
						{
							Thread.Sleep(this.sleepInterval);
						}
					}
				}
				// NetworkSpeedSlow is not raised here because CheckSpeed already raised it. Other
				// cancellations are reported here, and the disruptedRaised check stops a second
				// callback if Cancel already raised one.
				if (!this.cancelled)
				{
					this.fileTransCompleted(this.GetFileName());
				}
				else if (this.disruptedType != FileTransDisrupttedType.NetworkSpeedSlow)
				{
					this.RaiseDisrupted(this.disruptedType, this.disruptedCause);
				}
			}
			catch (Exception ex)
			{
				// Any exception from reading or sending is logged and reported as InnerError with
				// the exception's message.
				this.logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(28292), ErrorLevel.Standard);
				this.RaiseDisrupted(FileTransDisrupttedType.InnerError, ex.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel(FileTransDisrupttedType a, string b)
		{
			// The loop notices the flag at its next check, so one package may still go out after
			// this call.
			this.cancelled = true;
			this.disruptedType = a;
			this.disruptedCause = b;
			// Only DestCancel with this particular cause is raised at once; every other cancel is
			// reported by SendFile once its loop exits.
			if (a != FileTransDisrupttedType.DestCancel || b != Resources.ResourceStringDecoder.DecodeResourceString(28410))
			{
				return;
			}
			this.RaiseDisrupted(this.disruptedType, this.disruptedCause);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseDisrupted(FileTransDisrupttedType a, string b)
		{
			// The check-and-set of disruptedRaised runs under the lock, so when SendFile, Cancel
			// and CheckSpeed race, only the first disruption reaches subscribers.
			object obj = this.disruptedLocker;
			bool flag = false;
			try
			{
				Monitor.Enter(obj, ref flag);
				if (!this.disruptedRaised)
				{
					this.disruptedRaised = true;
					this.fileTransDisruptted(this.GetFileName(), a, b);
				}
			}
			finally
			{
				if (flag)
				{
					Monitor.Exit(obj);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CheckSpeed()
		{
			if (this.cancelled)
			{
				return;
			}
			// The first call only records a baseline and cannot detect a stall.
			if (!this.speedCheckStarted)
			{
				this.lastSentSize = this.sentSize;
				this.speedCheckStarted = true;
				return;
			}
			// Progress since the last call. If it was 8192 then and is 12288 now, the difference
			// is 4096 and the baseline moves on; equal values mean a stall.
			ulong num = this.sentSize - this.lastSentSize;
			if (num != 0UL)
			{
				this.lastSentSize = this.sentSize;
				return;
			}
			// The stall is classified by how far SendFile got: it never started, it started but no
			// read returned, or reads succeeded and sending is slow.
			this.cancelled = true;
			if (!this.sendThreadStarted)
			{
				this.disruptedType = FileTransDisrupttedType.SendThreadNotStarted;
			}
			else if (!this.fileReadSucceeded)
			{
				this.disruptedType = FileTransDisrupttedType.ReadFileBlocked;
			}
			else
			{
				this.disruptedType = FileTransDisrupttedType.NetworkSpeedSlow;
			}
			// Raised here with whatever cause was last recorded, which is why SendFile skips
			// NetworkSpeedSlow.
			this.RaiseDisrupted(this.disruptedType, this.disruptedCause);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool SupportsResume()
		{
			// Always false, so resuming is never offered.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static FileSender()
		{
			FileSender.random = new Random();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void UnsubscribeDisrupted(CbFileTransDisruptted a)
		{
			// Same compare-exchange retry as the event accessors, removing a disruption handler.
			CbFileTransDisruptted cbFileTransDisruptted = this.fileTransDisruptted;
			CbFileTransDisruptted cbFileTransDisruptted2;
			do
			{
				cbFileTransDisruptted2 = cbFileTransDisruptted;
				CbFileTransDisruptted cbFileTransDisruptted3 = (CbFileTransDisruptted)Delegate.Remove(cbFileTransDisruptted2, a);
				cbFileTransDisruptted = Interlocked.CompareExchange<CbFileTransDisruptted>(ref this.fileTransDisruptted, cbFileTransDisruptted3, cbFileTransDisruptted2);
			}
			while (cbFileTransDisruptted != cbFileTransDisruptted2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SubscribeDisrupted(CbFileTransDisruptted a)
		{
			// Same compare-exchange retry, adding a disruption handler.
			CbFileTransDisruptted cbFileTransDisruptted = this.fileTransDisruptted;
			CbFileTransDisruptted cbFileTransDisruptted2;
			do
			{
				cbFileTransDisruptted2 = cbFileTransDisruptted;
				CbFileTransDisruptted cbFileTransDisruptted3 = (CbFileTransDisruptted)Delegate.Combine(cbFileTransDisruptted2, a);
				cbFileTransDisruptted = Interlocked.CompareExchange<CbFileTransDisruptted>(ref this.fileTransDisruptted, cbFileTransDisruptted3, cbFileTransDisruptted2);
			}
			while (cbFileTransDisruptted != cbFileTransDisruptted2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void UnsubscribeSendProgress(CbFileSendedProgress a)
		{
			// Same compare-exchange retry, removing a progress handler.
			CbFileSendedProgress cbFileSendedProgress = this.fileSendedProgress;
			CbFileSendedProgress cbFileSendedProgress2;
			do
			{
				cbFileSendedProgress2 = cbFileSendedProgress;
				CbFileSendedProgress cbFileSendedProgress3 = (CbFileSendedProgress)Delegate.Remove(cbFileSendedProgress2, a);
				cbFileSendedProgress = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.fileSendedProgress, cbFileSendedProgress3, cbFileSendedProgress2);
			}
			while (cbFileSendedProgress != cbFileSendedProgress2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SubscribeSendProgress(CbFileSendedProgress a)
		{
			// Same compare-exchange retry, adding a progress handler.
			CbFileSendedProgress cbFileSendedProgress = this.fileSendedProgress;
			CbFileSendedProgress cbFileSendedProgress2;
			do
			{
				cbFileSendedProgress2 = cbFileSendedProgress;
				CbFileSendedProgress cbFileSendedProgress3 = (CbFileSendedProgress)Delegate.Combine(cbFileSendedProgress2, a);
				cbFileSendedProgress = Interlocked.CompareExchange<CbFileSendedProgress>(ref this.fileSendedProgress, cbFileSendedProgress3, cbFileSendedProgress2);
			}
			while (cbFileSendedProgress != cbFileSendedProgress2);
		}

		private static Random random;

		private PackageSending.PackageSender packageSender;

		private IAgileLogger logger;

		/// <summary>
		/// Volatile because Cancel and CheckSpeed write it from other threads while the send loop
		/// reads it.
		/// </summary>
		private volatile bool cancelled;

		private FileTransDisrupttedType disruptedType;

		private string filePath;

		private Stream fileStream;

		private string destUserID;

		/// <summary>
		/// Loop bound for SendFile; sending stops once sentSize reaches it.
		/// </summary>
		private ulong fileSize;

		/// <summary>
		/// Grows after each package; CheckSpeed compares it with lastSentSize.
		/// </summary>
		private ulong sentSize;

		private bool fileReadSucceeded;

		private bool sendThreadStarted;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbFileSendedProgress fileSendedProgress;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbFileTransDisruptted fileTransDisruptted;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbFileTransCompleted fileTransCompleted;

		private string fileName;

		/// <summary>
		/// Payload bytes per package.
		/// </summary>
		private int blockSize;

		/// <summary>
		/// Milliseconds to sleep after each package; zero or less means no pause.
		/// </summary>
		private int sleepInterval;

		/// <summary>
		/// Bytes read from the stream per read; raised to blockSize if smaller.
		/// </summary>
		private int currentBlockSize;

		private Thread sendThread;

		private string disruptedCause;

		/// <summary>
		/// Set once by RaiseDisrupted and never cleared here, so later disruptions are dropped.
		/// </summary>
		private bool disruptedRaised;

		private object disruptedLocker;

		/// <summary>
		/// Baseline for CheckSpeed, valid only after speedCheckStarted is true.
		/// </summary>
		private ulong lastSentSize;

		private bool speedCheckStarted;
	}
}
