/*
 * Streams a file to one peer as a series of small packages. It reads from a start offset to the
 * end of the file in chunks and splits each chunk into blocks of blockSize bytes. Each block is
 * wrapped with transferId and a one-byte counter and handed to manager.SendPackage, paced by the
 * manager's queue count and by speedDelay. Progress, completion and disruption reach subscribers
 * through the delegate fields and the event. Cancel and CheckNetworkSpeed, called from other
 * threads, stop the loop through the volatile cancelled flag, and RaiseDisrupted makes sure at
 * most one disruption is reported.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FileSending
{
	internal class FileSender : Transfers.GroupTransferTask
	{
		public FileSender(Senders.FileSenderBase manager, string filePath, ulong begin, ulong end, int blockSize, string targetPeerName, string targetID, int reSendThreadSleepTimeMSeconds)
		{
			this.manager = manager;
			this.filePath = filePath;
			this.beginPosition = begin;
			this.endPosition = end;
			this.blockSize = blockSize;
			this.speedDelay = reSendThreadSleepTimeMSeconds;
			// The id is a random number from 0 to 99,999,999 in decimal text plus a fixed embedded
			// suffix. GetFileName returns this id, not the file's name.
			this.transferId = FileSender.random.Next(0, 100000000).ToString() + Localization.ResourceCipher.ReadEmbeddedString(59278);
			this.sentPosition = begin;
			this.targetPeerName = targetPeerName;
		}

		/// <summary>
		/// Adds a handler without a lock. It combines the handler with the current delegate, and
		/// CompareExchange installs the result only if the field still holds that delegate.
		/// Otherwise it retries with the newer value, so handlers added at the same time from other
		/// threads are kept. The three methods below follow the same pattern.
		/// </summary>
		public void AddSendedProgressHandler(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress cbFileSendedProgress = this.sendedProgress;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress cbFileSendedProgress2;
			do
			{
				cbFileSendedProgress2 = cbFileSendedProgress;
				cbFileSendedProgress = Interlocked.CompareExchange<SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress>(ref this.sendedProgress, (SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress)Delegate.Combine(cbFileSendedProgress2, handler), cbFileSendedProgress2);
			}
			while (cbFileSendedProgress != cbFileSendedProgress2);
		}

		public void RemoveSendedProgressHandler(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress cbFileSendedProgress = this.sendedProgress;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress cbFileSendedProgress2;
			do
			{
				cbFileSendedProgress2 = cbFileSendedProgress;
				cbFileSendedProgress = Interlocked.CompareExchange<SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress>(ref this.sendedProgress, (SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress)Delegate.Remove(cbFileSendedProgress2, handler), cbFileSendedProgress2);
			}
			while (cbFileSendedProgress != cbFileSendedProgress2);
		}

		public void AddDisruptedHandler(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted handler)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted cbFileTransDisruptted = this.transDisruptted;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted cbFileTransDisruptted2;
			do
			{
				cbFileTransDisruptted2 = cbFileTransDisruptted;
				cbFileTransDisruptted = Interlocked.CompareExchange<SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted>(ref this.transDisruptted, (SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted)Delegate.Combine(cbFileTransDisruptted2, handler), cbFileTransDisruptted2);
			}
			while (cbFileTransDisruptted != cbFileTransDisruptted2);
		}

		public void RemoveDisruptedHandler(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted handler)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted cbFileTransDisruptted = this.transDisruptted;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted cbFileTransDisruptted2;
			do
			{
				cbFileTransDisruptted2 = cbFileTransDisruptted;
				cbFileTransDisruptted = Interlocked.CompareExchange<SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted>(ref this.transDisruptted, (SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted)Delegate.Remove(cbFileTransDisruptted2, handler), cbFileTransDisruptted2);
			}
			while (cbFileTransDisruptted != cbFileTransDisruptted2);
		}

		/// <summary>
		/// Starting with an empty delegate lets SendFile raise the event without a null check.
		/// </summary>
		public event SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransCompleted FileTransCompleted = delegate { };

		public bool IsResumable()
		{
			return false;
		}

		public string GetFileName()
		{
			return this.transferId;
		}

		public void SetFileName(string value)
		{
			this.transferId = value;
		}

		public string GetFileNameOnly()
		{
			return ESBasic.Helpers.FileHelper.GetFileNameNoPath(this.filePath);
		}

		public int GetBlockSize()
		{
			return this.blockSize;
		}

		public void SetBlockSize(int value)
		{
			this.blockSize = value;
		}

		public int GetSpeedDelay()
		{
			return this.speedDelay;
		}

		public void SetSpeedDelay(int value)
		{
			this.speedDelay = value;
		}

		public ulong GetFileSize()
		{
			return ESBasic.Helpers.FileHelper.GetFileSize(this.filePath);
		}

		public int GetCurrentBlockSize()
		{
			return this.curBlockDataLength;
		}

		public void SetCurrentBlockSize(int value)
		{
			this.curBlockDataLength = value;
		}

		/// <summary>
		/// The snapshot holds the id, the end offset and the offset reached so far.
		/// </summary>
		public Snapshots.FileRecord GetTransferStatus()
		{
			return new Snapshots.FileRecord(this.transferId, this.endPosition, this.sentPosition);
		}

		/// <summary>
		/// When openNewThread is false, a dedicated Thread runs SendFile; when true, SendFile runs
		/// as a thread-pool task. Either way the call returns at once.
		/// </summary>
		public void StartSending(bool openNewThread)
		{
			if (!openNewThread)
			{
				this.sendThread = new Thread(new ParameterizedThreadStart(this.SendThreadProc));
				this.sendThread.Start();
				return;
			}
			Task.Run(new Action(this.SendFile));
		}

		private void SendThreadProc(object state)
		{
			this.SendFile();
		}

		private void SendFile()
		{
			this.sendThreadStarted = true;
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				// Reading starts at beginPosition, but endPosition is replaced by the file length,
				// so the end passed to the constructor is not used from here on.
				fileStream.Seek((long)this.beginPosition, SeekOrigin.Begin);
				this.endPosition = (ulong)fileStream.Length;
				this.sentPosition = this.beginPosition;
				// The read chunk is never smaller than one block.
				if (this.curBlockDataLength < this.blockSize)
				{
					this.curBlockDataLength = this.blockSize;
				}
				byte[] buffer = new byte[this.curBlockDataLength];
				byte[] block = new byte[this.blockSize];
				// A byte counter: in the default unchecked context it goes back to 0 after package
				// 255.
				byte packageIndex = 0;
				while (this.sentPosition < this.endPosition && !this.cancelled)
				{
					ulong remaining = this.endPosition - this.sentPosition;
					// Example: with an 8,192-byte buffer and 10,000 bytes left, one full chunk is
					// read. The next pass has 1,808 left and allocates a buffer of exactly that
					// size.
					if (remaining > (ulong)buffer.Length)
					{
						ESBasic.Helpers.FileHelper.ReadFileData(fileStream, buffer, buffer.Length, 0);
					}
					else
					{
						buffer = new byte[remaining];
						ESBasic.Helpers.FileHelper.ReadFileData(fileStream, buffer, (int)remaining, 0);
					}
					this.fileReadStarted = true;
					// Example: with blockSize 4,096 and a 10,000-byte chunk, there are 2 full
					// blocks and a last block of 1,808 bytes.
					int blockCount = buffer.Length / this.blockSize;
					int lastBlockLength = buffer.Length % this.blockSize;
					for (int i = 0; i < blockCount; i++)
					{
						if (this.cancelled)
						{
							break;
						}
						// The same block array is overwritten for every full block in the loop.
						Buffer.BlockCopy(buffer, i * this.blockSize, block, 0, this.blockSize);
						// The offset is advanced before the send, so progress counts a block as
						// sent once it is handed to the manager.
						this.sentPosition += (ulong)block.Length;
						SOLTADEX.Communication.Plus.FileTransceiver.FilePackage filePackage = new SOLTADEX.Communication.Plus.FileTransceiver.FilePackage(this.transferId, ++packageIndex, block, SOLTADEX.Communication.Plus.FileTransceiver.PackageType.FileTransferingPackage);
						// Waits at most 200 × 5 ms, about one second, while the manager reports 3
						// or more queued packages, then sends anyway.
						for (int j = 0; this.manager.GetQueuedCount() >= 3 && j < 200; j++)
						{
							Thread.Sleep(5);
						}
						this.manager.SendPackage(this.targetPeerName, filePackage);
						this.sendedProgress(this.GetFileName(), this.endPosition, this.sentPosition);
						if (this.speedDelay > 0 && !this.cancelled)
						{
							Thread.Sleep(this.speedDelay);
						}
					}
					// The remainder of the chunk goes out as a shorter, freshly allocated block.
					if (lastBlockLength > 0 && !this.cancelled)
					{
						byte[] lastBlock = new byte[lastBlockLength];
						Buffer.BlockCopy(buffer, blockCount * this.blockSize, lastBlock, 0, lastBlockLength);
						this.sentPosition += (ulong)lastBlock.Length;
						SOLTADEX.Communication.Plus.FileTransceiver.FilePackage filePackage2 = new SOLTADEX.Communication.Plus.FileTransceiver.FilePackage(this.transferId, ++packageIndex, lastBlock, SOLTADEX.Communication.Plus.FileTransceiver.PackageType.FileTransferingPackage);
						this.manager.SendPackage(this.targetPeerName, filePackage2);
						this.sendedProgress(this.GetFileName(), this.endPosition, this.sentPosition);
						if (this.speedDelay > 0 && !this.cancelled)
						{
							Thread.Sleep(this.speedDelay);
						}
					}
				}
				fileStream.Close();
				// A NetworkSpeedSlow cancel raises no event here, because CheckNetworkSpeed has
				// already raised it when it set that type.
				if (!this.cancelled)
				{
					this.FileTransCompleted(this.GetFileName());
				}
				else if (this.disruptType != SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.NetworkSpeedSlow)
				{
					this.RaiseDisrupted(this.disruptType, this.cancelReason);
				}
			}
			catch (Exception ex)
			{
				// Any exception, whether from opening, reading, sending or a handler, is logged
				// and reported as InnerError. RaiseDisrupted drops this report if another
				// disruption was already raised.
				this.logger.Log(ex, Localization.ResourceCipher.ReadEmbeddedString(28292), ESBasic.Loggers.ErrorLevel.High);
				this.RaiseDisrupted(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.InnerError, ex.Message);
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// This only sets the flag, which the send loop checks between blocks. SendFile then
		/// reports the cancel after the loop exits. An immediate report happens only for DestCancel
		/// with one particular embedded reason text.
		/// </summary>
		public void Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disruptType, string reason)
		{
			this.cancelled = true;
			this.disruptType = disruptType;
			this.cancelReason = reason;
			if (disruptType == SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.DestCancel && reason == Localization.ResourceCipher.ReadEmbeddedString(28410))
			{
				this.RaiseDisrupted(this.disruptType, this.cancelReason);
			}
		}

		/// <summary>
		/// The lock and the disruptRaised flag make transDisruptted fire at most once per sender,
		/// whichever of SendFile, Cancel or CheckNetworkSpeed reaches it first.
		/// </summary>
		private void RaiseDisrupted(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disruptType, string reason)
		{
			lock (this.locker)
			{
				if (!this.disruptRaised)
				{
					this.disruptRaised = true;
					this.transDisruptted(this.GetFileName(), disruptType, reason);
				}
			}
		}

		/// <summary>
		/// The first call only records a baseline offset. Each later call compares sentPosition
		/// with the offset recorded at the previous call; any movement just updates the record.
		/// Example: two calls that both see 4,096 give a difference of 0, so the transfer is
		/// cancelled.
		/// </summary>
		public void CheckNetworkSpeed()
		{
			if (this.cancelled)
			{
				return;
			}
			if (!this.speedChecked)
			{
				this.lastSentPosition = this.sentPosition;
				this.speedChecked = true;
				return;
			}
			ulong num = this.sentPosition - this.lastSentPosition;
			if (num != 0UL)
			{
				this.lastSentPosition = this.sentPosition;
				return;
			}
			this.cancelled = true;
			// The cause is picked from how far sending got: SendFile never entered, no chunk
			// finished reading, or reading worked but the sent offset stopped moving.
			if (!this.sendThreadStarted)
			{
				this.disruptType = SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.SendThreadNotStarted;
				this.RaiseDisrupted(this.disruptType, this.cancelReason);
				return;
			}
			if (!this.fileReadStarted)
			{
				this.disruptType = SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.ReadFileBlocked;
				this.RaiseDisrupted(this.disruptType, this.cancelReason);
				return;
			}
			this.disruptType = SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.NetworkSpeedSlow;
			this.RaiseDisrupted(this.disruptType, this.cancelReason);
		}

		/// <summary>
		/// A single Random is shared by all senders, so ids made in quick succession differ.
		/// </summary>
		private static Random random = new Random();

		private Senders.FileSenderBase manager;

		private ESBasic.Loggers.IAgileLogger logger;

		/// <summary>
		/// Volatile, so the send thread sees writes made by Cancel and CheckNetworkSpeed on other
		/// threads.
		/// </summary>
		private volatile bool cancelled;

		private SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disruptType;

		private string filePath;

		private string targetPeerName;

		private ulong beginPosition;

		/// <summary>
		/// These offsets are byte positions in the file. sentPosition moves from beginPosition
		/// toward endPosition.
		/// </summary>
		private ulong endPosition;

		private ulong sentPosition;

		/// <summary>
		/// These flags are set by SendFile, and CheckNetworkSpeed reads them to classify a stall.
		/// </summary>
		private bool fileReadStarted = false;

		private bool sendThreadStarted = false;

		private SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress sendedProgress = delegate { };

		private SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted transDisruptted = delegate { };

		private string transferId;

		private int blockSize;

		private int speedDelay;

		/// <summary>
		/// The size of each file read, which SendFile raises to at least blockSize. It can be set
		/// before sending to read several blocks per disk access.
		/// </summary>
		private int curBlockDataLength;

		private Thread sendThread;

		private string cancelReason;

		private bool disruptRaised = false;

		private object locker = new object();

		/// <summary>
		/// The offset seen at the previous CheckNetworkSpeed call, valid only once speedChecked is
		/// true.
		/// </summary>
		private ulong lastSentPosition = 0UL;

		private bool speedChecked = false;
	}
}
