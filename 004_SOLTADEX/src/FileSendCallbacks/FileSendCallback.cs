namespace FileSendCallbacks
{
	/// <summary>
	/// A file offered to this side: its project ID, the sending user, the file name, its size, the
	/// cached partial file it may resume from (or null) and the sender's comment.
	/// </summary>
	internal delegate void FileSendCallback(string projectID, string senderID, string fileName, ulong totalSize, FileCaching.Items.CacheFileItem resumedItem, string comment);
}
