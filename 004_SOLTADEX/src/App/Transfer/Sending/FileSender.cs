/*
 * Receives file packages that can arrive out of order, writes them to a temporary file in index
 * order, and moves that file to the target path once the bytes written reach the file size. A
 * package that arrives early is parked in a cache slot keyed by its index. Each in-order write
 * then drains any consecutive cached packages. Progress, completion and disruption are reported
 * through delegate fields whose handlers are added and removed by compare-exchange loops.
 * MonitorTimeout is meant to be called repeatedly and cancels when no package arrived since its
 * previous call; Cancel nulls the stream so ReceivePackage stops writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Helpers;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Resources;



namespace App.Transfer.Sending
{
	//接收文件的接收器
	internal class FileSender : TransceiverCore.ProjectSession
	{
		EventSafeTrigger eventSafeTrigger;
		IAgileLogger logger;

		string targetFilePath;//像创建的文件目录，类似于d:\aa.doc
		string tempFilePath;//正在下载的文件的存放目录
		/// <summary>
		/// Counts bytes actually written to the file, not bytes merely received, and completion is
		/// detected only when it equals fileSize exactly.
		/// </summary>
		ulong bytesSent;//已收到包字节数
		FileStream fileStream;//文件流
		ulong fileSize;//文件总字节数
		string fileID;//文件ID
		/// <summary>
		/// Volatile so a flag set by Cancel is read fresh by ReceivePackage and MonitorTimeout.
		/// </summary>
		volatile bool cancelled;
		string localPath;

		//接收到一个包后，会触发一次
		CbFileSendedProgress progressHandler;
		//传输失败时，会触发一次
		CbFileTransDisruptted disruptedHandler;
		//传输完成，会触发一次
		CbGeneric<string> completedHandler;

		//--------------------------------------
		int receivedPackageCount;
		/// <summary>
		/// Byte arithmetic wraps, so after index 255 the next expected index is (byte)256, which is
		/// 0.
		/// </summary>
		byte lastWrittenIndex;
		/// <summary>
		/// Holds each early package at its Index until every package before it has been written.
		/// </summary>
		FilePackage[] cachedPackages;
		/// <summary>
		/// Snapshot of receivedPackageCount taken by the previous MonitorTimeout call.
		/// </summary>
		int lastCheckedPackageCount;
		bool firstCheckDone;

		//--------------------------------------
		public string TargetFilePath()
		{
			return this.targetFilePath;
		}

		public string TempFilePath()
		{
			return this.tempFilePath;
		}

		public ulong BytesSent()
		{
			return this.bytesSent;
		}

		/// <summary>
		/// Retries the combine until no other thread replaced progressHandler between the read and
		/// the CompareExchange, so concurrent adds are not lost.
		/// </summary>
		public void AddSendProgressHandler(CbFileSendedProgress value)
		{
			CbFileSendedProgress val = progressHandler;
			while (true)
			{
				CbFileSendedProgress val2 = val;
				CbFileSendedProgress value2 = (CbFileSendedProgress)Delegate.Combine(val2, value);
				val = Interlocked.CompareExchange(ref progressHandler, value2, val2);
				if (val == val2)
				{
					return;
				}
			}
		}

		public void RemoveSendProgressHandler(CbFileSendedProgress value)
		{
			CbFileSendedProgress val = progressHandler;
			while (true)
			{
				CbFileSendedProgress val2 = val;
				CbFileSendedProgress value2 = (CbFileSendedProgress)Delegate.Remove(val2, value);
				val = Interlocked.CompareExchange(ref progressHandler, value2, val2);
				if (val == val2)
				{
					return;
				}
			}
		}

		public void AddDisruptedHandler(CbFileTransDisruptted value)
		{
			CbFileTransDisruptted val = disruptedHandler;
			while (true)
			{
				CbFileTransDisruptted val2 = val;
				CbFileTransDisruptted value2 = (CbFileTransDisruptted)Delegate.Combine(val2, value);
				val = Interlocked.CompareExchange(ref disruptedHandler, value2, val2);
				if (val == val2)
				{
					break;
				}
			}
		}

		public void RemoveDisruptedHandler(CbFileTransDisruptted value)
		{
			CbFileTransDisruptted val = disruptedHandler;
			while (true)
			{
				CbFileTransDisruptted val2 = val;
				CbFileTransDisruptted value2 = (CbFileTransDisruptted)Delegate.Remove(val2, value);
				val = Interlocked.CompareExchange(ref disruptedHandler, value2, val2);
				if (val == val2)
				{
					break;
				}
			}
		}

		public event CbGeneric<string> FileTransCompleted
		{
			add
			{
				CbGeneric<string> val = completedHandler;
				while (true)
				{
					CbGeneric<string> val2 = val;
					CbGeneric<string> value2 = (CbGeneric<string>)Delegate.Combine(val2, value);
					val = Interlocked.CompareExchange(ref completedHandler, value2, val2);
					if (val == val2)
					{
						break;
					}
				}
			}
			remove
			{
				CbGeneric<string> val = completedHandler;
				while (true)
				{
					CbGeneric<string> val2 = val;
					CbGeneric<string> value2 = (CbGeneric<string>)Delegate.Remove(val2, value);
					val = Interlocked.CompareExchange(ref completedHandler, value2, val2);
					if (val == val2)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Waits one second, then raises the completed handlers synchronously with fileID.
		/// </summary>
		private void NotifyCompletedDelayed()
		{
			Thread.Sleep(1000);
			eventSafeTrigger.Action(ResourceStringDecoder.DecodeResourceString(27976), completedHandler, fileID);
		}

		public void ReceivePackage(FilePackage package)
		{
			// A null stream means the transfer was cancelled, so late packages are dropped.
			if (cancelled || fileStream == null)
			{
				return;
			}

			// Counted before ordering, so MonitorTimeout sees activity even when a package is only
			// cached.
			receivedPackageCount++;
			// Example: lastWrittenIndex 4 and package 5 arrives, so 5 is written, then cached 6
			// and 7 if present, and the loop stops at the first empty slot.
			if (package.Index == (byte)(lastWrittenIndex + 1))
			{
				this.WritePackage(package);
				lastWrittenIndex++;
				byte b;
				for (b = (byte)(lastWrittenIndex + 1); cachedPackages[b] != null; b = (byte)(lastWrittenIndex + 1))
				{
					FilePackage cached = cachedPackages[b];
					cachedPackages[b] = null;
					this.WritePackage(cached);
					lastWrittenIndex++;
				}
			}
			else//否则，为保证正确的文件写入，先存储先写入缓冲
			{
				// A second package with the same index replaces the one already cached.
				cachedPackages[package.Index] = package;
			}
		}

		private void WritePackage(FilePackage package)
		{
			try
			{
				fileStream.Write(package.Data, 0, package.Data.Length);

				bytesSent += (ulong)package.Data.Length;

				progressHandler(package.ProjectID, fileSize, bytesSent);
				if (bytesSent == fileSize)
				{
					// The stream is flushed and closed before the temporary file is moved to the
					// target path.
					fileStream.Flush();
					fileStream.Close();
					//重命名
					// A file already at the destination is replaced by the one received.
					File.Move(tempFilePath, targetFilePath, true);

					// Completion is raised asynchronously with the package's ProjectID.
					eventSafeTrigger.ActionAsyn(ResourceStringDecoder.DecodeResourceString(27976), completedHandler, package.ProjectID);
				}
			}
			catch (Exception ex)
			{
				//出现异常，通知接收端取消
				logger.Log(ex, ResourceStringDecoder.DecodeResourceString(28016), ErrorLevel.Standard);
				// A write or move failure is logged and reported as InnerError.
				disruptedHandler(fileID, FileTransDisrupttedType.InnerError, ex.Message);
			}
		}

		public void Cancel(FileTransDisrupttedType failType, bool deleteUnIntegratedFile, string exceptionMessage)
		{
			//关闭正在写文件
			try
			{
				// A second Cancel returns here without notifying again, because the first one
				// already cleared fileStream.
				if (fileStream == null)
				{
					return;
				}

				this.cancelled = true;
				// The field is cleared before closing so ReceivePackage stops writing to the
				// closing stream.
				FileStream stream = fileStream;
				fileStream = null;
				try
				{
					stream.Flush();
				}
				finally
				{
					// Close runs even if Flush throws, but that exception then skips the delete
					// and goes to the outer catch.
					stream.Close();
				}

				if (deleteUnIntegratedFile)
				{
					//删除未下载完的文件
					File.Delete(tempFilePath);
				}
			}
			catch (Exception ex)
			{
				logger.Log(ex, "FileSender.Cancel", ErrorLevel.Standard);
			}

			// Disruption is reported even when closing or deleting failed.
			this.disruptedHandler(fileID, failType, exceptionMessage);
		}

		public TransferInfos.TransferStatus GetTransferProgress()
		{
			return new TransferInfos.TransferStatus(fileID, fileSize, bytesSent);
		}

		/// <summary>
		/// Always false; this sender offers no resume.
		/// </summary>
		public bool CanResume()
		{
			return false;
		}

		public string LocalPath()
		{
			return localPath;
		}

		public ulong FileSize()
		{
			return fileSize;
		}

		/// <summary>
		/// The first call only takes a snapshot. Example: counts of 0 then 0 cancel with
		/// Timeout4FirstPackage, and 10 then 10 cancel with NetworkSpeedSlow. Both cancel paths
		/// keep the temporary file.
		/// </summary>
		public void MonitorTimeout()
		{
			if (cancelled)
			{
				return;
			}

			if (!firstCheckDone)
			{
				lastCheckedPackageCount = receivedPackageCount;
				firstCheckDone = true;
				return;
			}

			int num = receivedPackageCount - lastCheckedPackageCount;
			if (num > 0)
			{
				lastCheckedPackageCount = receivedPackageCount;
				return;
			}

			if (receivedPackageCount == 0)
			{
				this.Cancel(FileTransDisrupttedType.Timeout4FirstPackage, false, ResourceStringDecoder.DecodeResourceString(27186));
			}
			else
			{
				this.Cancel(FileTransDisrupttedType.NetworkSpeedSlow, false, ResourceStringDecoder.DecodeResourceString(12604));
			}
		}
	}
}
