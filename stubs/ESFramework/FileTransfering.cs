// Stand-in: the file-transfer names that 007's chat renderer calls; the disruption type, the progress delegate
// and the disruption texts are 004's (SOLTADEX.Communication.Plus.FileTransceiver, FileTransferMessages).
using ESBasic;
using ESFramework;
using ESPlus.FileTransceiver;
using SOLTADEX.Communication.Plus.FileTransceiver;

namespace ESPlus.Application.FileTransfering
{
	public delegate void CbFileRequestReceived(string projectID, string senderID, ClientType clientType, string localSavePath, ulong totalSize, ResumedProjectItem resumeItem, string comment);

	/// <summary>
	/// The file controller a chat window shows transfers of; the host program hands it in.
	/// </summary>
	public interface IFileController4Render
	{
		event CbGeneric<ITransferingProject> FileRequestSent;
		event CbFileRequestReceived FileRequestReceived;
		IFileTransferingEvents FileTransferingEvents { get; }
		ITransferingProject GetProject(string projectID);
		void BeginReceiveFile(string projectID, string savePath);
		void RejectFile(string projectID);
		void CancelTransfering(string projectID);
	}

	public static class FileTransferingHelper
	{
		public static string GetDescription4DisrupttedType(FileTransDisrupttedType type, bool isSender)
		{
			return FileTransferMessages.DisruptionReasonFormatter.GetDisruptionText(type, isSender);
		}
	}
}

namespace ESPlus.Application.FileTransfering.Passive
{
	/// <summary>
	/// Marks a controller that does only the basic transfers.
	/// </summary>
	public interface IBaseFileController
	{
	}

	/// <summary>
	/// Marks a controller that sends files out (offline files).
	/// </summary>
	public interface IFileOutter
	{
	}
}

namespace ESPlus.FileTransceiver
{
	public interface ITransferingProject
	{
		string ProjectID { get; }
		string ProjectName { get; }
		string Sender { get; }
		ulong TotalSize { get; }
		bool IsSender { get; }
	}

	public interface IFileTransferingEvents
	{
		event CbGeneric<ITransferingProject> FileTransStarted;
		event CbFileSendedProgress FileTransProgress;
		event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;
		event CbGeneric<ITransferingProject> FileTransCompleted;
		event CbGeneric<ITransferingProject> FileResumedTransStarted;
	}

	/// <summary>
	/// A transfer resumed from an earlier, broken one.
	/// </summary>
	public class ResumedProjectItem
	{
	}

	public class TransferingProject : ITransferingProject
	{
		public string ProjectID { get; set; }
		public string SenderID { get; set; }
		public string AccepterID { get; set; }
		public string Comment { get; set; }
		public ulong TotalSize { get; set; }
		public bool IsSender { get; set; }
		public string LocalSavePath { get; set; }
		public string OriginPath { get; set; }
		public string Sender
		{
			get { return this.SenderID; }
		}
		public string ProjectName
		{
			get { return System.IO.Path.GetFileName(this.IsSender ? this.OriginPath : this.LocalSavePath); }
		}
	}
}
