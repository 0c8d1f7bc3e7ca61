namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    using FileCaching.Items;
    using FileCaching.Queries;

    /// <summary>
    /// The receiving side of the file engine as the file message handler calls it: data packages,
    /// offered tasks, the cached partial file a resume starts from, and cancelling.
    /// </summary>
    internal interface ITransferService
    {
        void ReceiveFilePackage(string sourceUserID, FilePackage package);

        CacheFileItem PrepareReceiving(FileTransferTask task);

        void AddTask(FileTransferTask task);

        void CancelReceiving(string projectID, FileTransDisrupttedType type, string cause);
    }
}
