namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
	/// <summary>
	/// Message types of file transfer.
	/// Each code is an offset that Initialize shifts by StartKey (300); server and client build the same room.
	/// </summary>
	public class FileMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
	{
		public FileMessageTypeRoom() : base(300)
		{
		}

		public int FilePackageData { get; set; } = 1;
		public int RejectOrAcceptFile { get; set; } = 2;
		public int BeginSendFile { get; set; } = 3;
		public int CancelFileSending { get; set; } = 4;
		public int CancelFileReceiving { get; set; } = 5;
		public int SingleFileRevFinishedNotify { get; set; } = 6;
		public int ContinueTransFile { get; set; } = 7;
	}
}
