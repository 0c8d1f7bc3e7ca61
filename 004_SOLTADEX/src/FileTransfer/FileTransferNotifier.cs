/*
 * Carries a file transfer's lifecycle notifications (start, rejection, resumption, send progress,
 * disruption and completion) as the events of IFileTransferNotifier. Each private On method raises
 * one event, passes its arguments through unchanged, and does nothing when no handler is attached.
 */
namespace FileTransfer
{
	internal class FileTransferNotifier : IFileTransferNotifier
	{
		public event ESBasic.CbGeneric<FileTransferEventArgs> TransferStarted;

		public event ESBasic.CbGeneric<FileTransferEventArgs> TransferRejected;

		public event ESBasic.CbGeneric<FileTransferEventArgs> TransferResumed;

		public event SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress SendProgress;

		public event ESBasic.CbGeneric<FileTransferEventArgs, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> TransferDisrupted;

		public event ESBasic.CbGeneric<FileTransferEventArgs> FileTransCompleted;

		/// <summary>
		/// NoInlining keeps each raise method as its own frame instead of letting the JIT fold it
		/// into a caller.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnTransferStarted(FileTransferEventArgs args)
		{
			// An event with no subscribers is null, so invoking it without this check would throw
			// NullReferenceException.
			if (TransferStarted != null)
			{
				TransferStarted(args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnSendProgress(string fileId, ulong totalSize, ulong sentSize)
		{
			// Handlers get raw byte counts, not a percentage: totalSize 1000 with sentSize 250
			// means 25 percent sent.
			if (SendProgress != null)
			{
				SendProgress(fileId, totalSize, sentSize);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnTransferRejected(FileTransferEventArgs args)
		{
			if (TransferRejected != null)
			{
				TransferRejected(args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnTransferDisrupted(FileTransferEventArgs args, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disruptType)
		{
			// The disruption type travels beside the args so handlers can tell why the transfer
			// stopped.
			if (TransferDisrupted != null)
			{
				TransferDisrupted(args, disruptType);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFileTransCompleted(FileTransferEventArgs args)
		{
			if (FileTransCompleted != null)
			{
				FileTransCompleted(args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnTransferResumed(FileTransferEventArgs args)
		{
			if (TransferResumed != null)
			{
				TransferResumed(args);
			}
		}
	}
}
