namespace FileCaching
{
    /// <summary>
    /// The resumable-file cache the transfer manager keeps partly sent files in; FileCache and
    /// NullFileCache implement it.
    /// </summary>
    internal interface IFileCache : System.IDisposable
    {
        int TTL4ResumedFileItem { get; set; }

        void Store(FileCaching.Items.CacheFileItem item);

        FileCaching.Items.CacheFileItem Find(FileCaching.Queries.FileTransferTask task);

        void Remove(FileCaching.Items.CacheFileItem item, bool deleteFile);

        void Purge();
    }
}
