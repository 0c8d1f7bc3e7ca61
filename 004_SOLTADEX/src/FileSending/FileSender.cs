/*
 * Receives file packages that carry an index byte, writes them to a stream in index order, and
 * reports progress, completion and interruption through delegate callbacks. HandlePackage writes a
 * package at once when its index follows the last one written; otherwise it parks the package in
 * pendingPackages until the gap is filled. WritePackage adds to the byte count and raises
 * completion when the count reaches totalBytes. Cancel releases the stream and marks the session
 * cancelled, after which arriving packages are dropped. CheckNetworkSpeed compares package counts
 * between successive calls and cancels when none arrived in between.
 */
using System;
using System.IO;
using System.Threading;

namespace FileSending
{
	internal class FileSender : TransceiverCore.ProjectSession
	{
		private ESBasic.Helpers.EventSafeTrigger eventSafeTrigger;
		private ESBasic.Loggers.IAgileLogger logger;
		private ulong transferredBytes;
		private Stream stream;
		private ulong totalBytes;
		private string projectID;
		/// <summary>
		/// Volatile so that a Cancel on one thread is seen by HandlePackage and CheckNetworkSpeed
		/// running on other threads.
		/// </summary>
		private volatile bool cancelled;
		private string filePath;
		private SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress fileProgress;
		private SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted fileDisruptted;
		private ESBasic.CbGeneric<string> fileTransCompleted;
		/// <summary>
		/// Counts every accepted package, including ones parked out of order, and is the figure
		/// CheckNetworkSpeed measures.
		/// </summary>
		private int packageCount;
		/// <summary>
		/// Index of the last package written; byte arithmetic makes the sequence wrap from 255 back
		/// to 0.
		/// </summary>
		private byte lastIndex;
		/// <summary>
		/// Holds out-of-order packages in the slot of their index byte until every earlier package
		/// has been written.
		/// </summary>
		private SOLTADEX.Communication.Plus.FileTransceiver.FilePackage[] pendingPackages;
		/// <summary>
		/// Snapshot of packageCount taken at the previous CheckNetworkSpeed call.
		/// </summary>
		private int lastPackageCount;
		private bool speedChecked;

		public string DisplayName()
		{
			return Resources.ResourceStringDecoder.DecodeResourceString(28140);
		}

		public string Description()
		{
			return Resources.ResourceStringDecoder.DecodeResourceString(28140);
		}

		public ulong BytesSent()
		{
			return this.transferredBytes;
		}

		public void AddProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress a)
		{
			// Lock-free add: combine with the current delegate and swap it in only if no other
			// thread replaced it meanwhile, otherwise retry with the newer value.
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress b = this.fileProgress;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress c;
			do
			{
				c = b;
				SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress d = (SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress)System.Delegate.Combine(c, a);
				b = System.Threading.Interlocked.CompareExchange(ref this.fileProgress, d, c);
			}
			while ((object)b != c);
		}
		public void RemoveProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress a)
		{
			// Same compare-and-swap retry as the add methods, using Delegate.Remove instead.
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress b = this.fileProgress;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress c;
			do
			{
				c = b;
				SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress d = (SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress)System.Delegate.Remove(c, a);
				b = System.Threading.Interlocked.CompareExchange(ref this.fileProgress, d, c);
			}
			while ((object)b != c);
		}

		public void AddDisruptedListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted a)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted b = this.fileDisruptted;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted c;
			do
			{
				c = b;
				SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted d = (SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted)System.Delegate.Combine(c, a);
				b = System.Threading.Interlocked.CompareExchange(ref this.fileDisruptted, d, c);
			}
			while ((object)b != c);
		}
		public void RemoveDisruptedListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted a)
		{
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted b = this.fileDisruptted;
			SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted c;
			do
			{
				c = b;
				SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted d = (SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted)System.Delegate.Remove(c, a);
				b = System.Threading.Interlocked.CompareExchange(ref this.fileDisruptted, d, c);
			}
			while ((object)b != c);
		}

		public event ESBasic.CbGeneric<string> FileTransCompleted
		{
			add
			{
				ESBasic.CbGeneric<string> cbGeneric = this.fileTransCompleted;
				ESBasic.CbGeneric<string> cbGeneric2;
				do
				{
					cbGeneric2 = cbGeneric;
					ESBasic.CbGeneric<string> value2 = (ESBasic.CbGeneric<string>)System.Delegate.Combine(cbGeneric2, value);
					cbGeneric = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<string>>(ref this.fileTransCompleted, value2, cbGeneric2);
				}
				while (cbGeneric != cbGeneric2);
			}
			remove
			{
				ESBasic.CbGeneric<string> cbGeneric = this.fileTransCompleted;
				ESBasic.CbGeneric<string> cbGeneric2;
				do
				{
					cbGeneric2 = cbGeneric;
					ESBasic.CbGeneric<string> value2 = (ESBasic.CbGeneric<string>)System.Delegate.Remove(cbGeneric2, value);
					cbGeneric = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<string>>(ref this.fileTransCompleted, value2, cbGeneric2);
				}
				while (cbGeneric != cbGeneric2);
			}
		}

		private void NotifyCompletedLater()
		{
			// Waits one second, then raises the completion callback synchronously on the calling
			// thread.
			System.Threading.Thread.Sleep(1000);
			this.eventSafeTrigger.Action<string>(Resources.ResourceStringDecoder.DecodeResourceString(27976), this.fileTransCompleted, this.projectID);
		}

		public void HandlePackage(SOLTADEX.Communication.Plus.FileTransceiver.FilePackage a)
		{
			// Packages arriving after Cancel, or while no stream is set, are dropped without being
			// counted.
			if (!this.cancelled && this.stream != null)
			{
				this.packageCount++;
				// The expected index wraps, so after lastIndex 255 the next expected index is 0.
				byte b = (byte)(this.lastIndex + 1);
				bool flag = a.Index == b;
				if (flag)
				{
					this.WritePackage(a);
					this.lastIndex++;
					b = (byte)(this.lastIndex + 1);
					// Drains parked packages that now follow in sequence. For example, with
					// lastIndex 4 and package 6 parked, the arrival of 5 writes 5 and then 6, and
					// the loop stops when slot 7 is empty.
					while (this.pendingPackages[(int)b] != null)
					{
						SOLTADEX.Communication.Plus.FileTransceiver.FilePackage fp = this.pendingPackages[(int)b];
						this.pendingPackages[(int)b] = null;
						this.WritePackage(fp);
						this.lastIndex++;
						b = (byte)(this.lastIndex + 1);
					}
				}
				else
				{
					// A later package with the same index overwrites one already parked in its
					// slot.
					this.pendingPackages[(int)a.Index] = a;
				}
			}
		}

		private void WritePackage(SOLTADEX.Communication.Plus.FileTransceiver.FilePackage a)
		{
			try
			{
				this.stream.Write(a.Data, 0, a.Data.Length);
				this.transferredBytes += (ulong)((long)a.Data.Length);
				this.fileProgress(a.ProjectID, this.totalBytes, this.transferredBytes);
				// Completion is detected by exact equality, so it fires when the running total
				// lands exactly on totalBytes.
				if (this.transferredBytes == this.totalBytes)
				{
					this.stream.Flush();
					// Completion is raised asynchronously so that the receive path is not held up
					// by listeners.
					this.eventSafeTrigger.ActionAsyn<string>(Resources.ResourceStringDecoder.DecodeResourceString(27976), this.fileTransCompleted, a.ProjectID);
				}
			}
			catch (Exception e)
			{
				// A failed write is logged and reported as an inner error, but the session is not
				// marked cancelled.
				this.logger.Log(e, Resources.ResourceStringDecoder.DecodeResourceString(28016), ESBasic.Loggers.ErrorLevel.Standard);
				this.fileDisruptted(this.projectID, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.InnerError, e.Message);
			}
		}

		public void Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType a, bool b, string c)
		{
			try
			{
				// Returning when the stream is already gone means a repeat call raises no second
				// disruption callback.
				bool flag = this.stream == null;
				if (flag)
				{
					return;
				}
				this.cancelled = true;
				Stream s = this.stream;
				// The field is cleared before flushing so that HandlePackage stops using the
				// stream at once; the using block then disposes it.
				this.stream = null;
				using (s)
				{
					s.Flush();
				}
			}
			catch (Exception e)
			{
				this.logger.Log(e, "FileSender.Cancel", ESBasic.Loggers.ErrorLevel.Standard);
			}
			// Reached even when flushing or disposing threw, so listeners still learn of the
			// interruption.
			this.fileDisruptted(this.projectID, a, c);
		}

		public TransferInfos.TransferStatus GetTransferInfo()
		{
			return new TransferInfos.TransferStatus(this.projectID, this.totalBytes, this.transferredBytes);
		}

		public bool IsResumable()
		{
			return false;
		}

		public string FilePath()
		{
			return this.filePath;
		}

		public ulong TotalBytes()
		{
			return this.totalBytes;
		}

		public void CheckNetworkSpeed()
		{
			if (this.cancelled)
			{
				return;
			}
			// The first call only records a baseline, so reaching a verdict takes at least two
			// calls.
			if (!this.speedChecked)
			{
				this.lastPackageCount = this.packageCount;
				this.speedChecked = true;
				return;
			}
			int num = this.packageCount - this.lastPackageCount;
			// Any new package since the last call counts as progress and moves the baseline
			// forward.
			bool flag2 = num > 0;
			if (flag2)
			{
				this.lastPackageCount = this.packageCount;
				return;
			}
			// There has been no progress since the last call. A count of zero means the first
			// package never came; otherwise the link is judged too slow. For example, a count of
			// 10 at both calls gives NetworkSpeedSlow.
			bool flag = this.packageCount == 0;
			if (flag)
			{
				this.Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.Timeout4FirstPackage, false, "");
			}
			else
			{
				this.Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType.NetworkSpeedSlow, false, "");
			}
		}
	}
}
