/*
 * Sends and receives courseware files kept under one local root directory over a chat host's
 * connection. BindSession subscribes to the host's data sender, so an incoming file offer whose
 * comment parses as courseware parameters is saved beneath the root, and each finished transfer
 * raises TransferCompleted with its full path. Incoming messages can ask for a file to be sent
 * back or for a directory listing. Every path built from request data passes IsUnderLocalDirectory
 * before the disk is touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PropertySerialization;
using Abstractions;
using ESBasic;
using ESBasic.Helpers;
using ServerInfo;
using SOLTADEX.CoursewareTransfer;
using Localization;
using FileCaching.Items;
using InformationHandling;
using FileCaching.Queries;
using App.Discovery;

namespace CoursewareTransfer.Client
{
	internal class CoursewareTransferHandler : IRequestHandler, IConnectionHost
	{
		public CoursewareTransferTypes TransferTypes
		{
			get
			{
				return this.transferTypes;
			}
			set
			{
				this.transferTypes = value;
			}
		}

		public string LocalDirectory
		{
			get
			{
				return this.localDirectory;
			}
			set
			{
				this.localDirectory = value;
				// The trailing separator keeps later concatenations and the prefix test in
				// IsUnderLocalDirectory working on whole directory names.
				if (!this.localDirectory.EndsWith(FileHelper.GetFilePathSeparatorChar().ToString()))
				{
					this.localDirectory += FileHelper.GetFilePathSeparatorChar();
				}
				if (!Directory.Exists(this.localDirectory))
				{
					Directory.CreateDirectory(this.localDirectory);
				}
			}
		}

		public event CbGeneric<string> TransferCompleted;

		public void BindSession(ChatHost host)
		{
			this.chatHost = host;
			// LocalDirectory must be set before this call, since Directory.CreateDirectory throws
			// on a null path.
			if (!Directory.Exists(this.localDirectory))
			{
				Directory.CreateDirectory(this.localDirectory);
			}
			this.chatHost.GetDataSender().FileRequestReceived += this.OnFileRequestReceived;
			this.chatHost.GetDataSender().FileReceivingEvents.FileTransCompleted += this.OnFileTransCompleted;
		}

		private void OnFileTransCompleted(FileTransferInfo info)
		{
			if (this.TransferCompleted != null)
			{
				// The cast assumes the data sender reports completions as FileTransferTask
				// instances.
				this.TransferCompleted(((FileTransferTask)info).GetFileFullPath());
			}
		}

		private void OnFileRequestReceived(string fileID, string senderID, string fileName, ulong totalSize, CacheFileItem resumedItem, string comment)
		{
			CoursewareTransferParameters coursewareTransferParameters = Comment4CoursewareTransfer.Parse(comment);
			// A null result means the comment is not a courseware transfer comment, so the offer
			// is left unanswered here.
			if (coursewareTransferParameters == null)
			{
				return;
			}
			string text = this.localDirectory + FileHelper.GetFilePathSeparatorChar() + coursewareTransferParameters.ServerRelativeDirPath + FileHelper.GetFilePathSeparatorChar() + coursewareTransferParameters.FileRelativePath;
			// Offers whose relative parts resolve outside the root, for example through '..'
			// segments, are dropped without receiving anything.
			if (!this.IsUnderLocalDirectory(text))
			{
				return;
			}
			FileHelper.EnsureDirectoryExist(text);
			this.chatHost.GetDataSender().BeginReceiveFile(fileID, text);
		}

		public bool CanHandle(int messageType)
		{
			return this.transferTypes.Contains(messageType);
		}

		public void HandleInformation(string sourceUserID, int informationType, byte[] info)
		{
			if (informationType != this.transferTypes.DownloadFiles)
			{
				return;
			}
			DownloadFileContract downloadFileContract = Serializer.GetInstance().Deserialize<DownloadFileContract>(info, 0);
			string text = string.Format(ResourceCipher.ReadEmbeddedString(21016), new object[]
			{
				this.localDirectory,
				downloadFileContract.ServerRelativeDir,
				downloadFileContract.FileRelativePath,
				FileHelper.GetFilePathSeparatorChar()
			});
			// A missing or out-of-root file is answered with FileNotExistNotify carrying only the
			// UTF-8 file name, which FallbackTransferHandler turns into FileNameReceived.
			if (!this.IsUnderLocalDirectory(text) || !File.Exists(text))
			{
				string fileNameNoPath = FileHelper.GetFileNameNoPath(text);
				this.chatHost.GetProtocolHandler().Send(sourceUserID, this.transferTypes.FileNotExistNotify, System.Text.Encoding.UTF8.GetBytes(fileNameNoPath));
				return;
			}
			// The relative path travels in the file comment, which the receiving handler reads
			// back with Comment4CoursewareTransfer.Parse.
			string text2 = Comment4CoursewareTransfer.BuildComment(downloadFileContract.FileRelativePath, "");
			string fileID;
			((IRunnable)this.chatHost.GetDataSender()).BeginSendFile(sourceUserID, text, text2, out fileID);
		}

		public byte[] HandleQuery(string sourceUserID, int queryType, byte[] query)
		{
			if (queryType != this.transferTypes.ReqDirectoryInfo)
			{
				// Null is returned for other query types and for directories that resolve outside
				// the root.
				return null;
			}
			string text = string.Format(ResourceCipher.ReadEmbeddedString(21050), this.localDirectory, System.Text.Encoding.UTF8.GetString(query), FileHelper.GetFilePathSeparatorChar());
			if (!this.IsUnderLocalDirectory(text))
			{
				return null;
			}
			ulong directorySize = FileHelper.GetDirectorySize(text);
			List<string> offspringFiles = FileHelper.GetOffspringFiles(text);
			// The reply lists every file beneath the directory together with its total size,
			// narrowed to int.
			ResDirectoryContract o = new ResDirectoryContract(offspringFiles, (int)directorySize);
			return Serializer.GetInstance().Serialize<ResDirectoryContract>(o);
		}

		private bool IsUnderLocalDirectory(string path)
		{
			string separator = FileHelper.GetFilePathSeparatorChar().ToString();
			// Both paths go through Path.GetFullPath so '.' and '..' segments are resolved before
			// comparing.
			string baseDir = Path.GetFullPath(this.localDirectory);
			if (!baseDir.EndsWith(separator))
			{
				baseDir += separator;
			}
			string fullPath = Path.GetFullPath(path);
			// Example with root C:\data\: C:\data\a.txt passes, while C:\dataX\a.txt and
			// C:\data\..\b.txt fail; the second test accepts the root itself written without a
			// trailing separator.
			return fullPath.StartsWith(baseDir, StringComparison.Ordinal) || string.Equals(fullPath + separator, baseDir, StringComparison.Ordinal);
		}

		private CoursewareTransferTypes transferTypes;

		private string localDirectory;

		private ChatHost chatHost;
	}
}
