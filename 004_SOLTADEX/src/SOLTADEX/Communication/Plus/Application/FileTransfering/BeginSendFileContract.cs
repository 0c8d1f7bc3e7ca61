namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
    /// <summary>
    /// The offer of a file to a user: the transfer's ID, the path on the sending side, its last
    /// change, its size and the sender's comment.
    /// </summary>
    public class BeginSendFileContract
    {
        public string ProjectID { get; set; }

        public bool IsFolder { get; set; }

        public string OriginPath { get; set; }

        public System.DateTime LastUpdateTime { get; set; }

        public ulong TotalSize { get; set; }

        public string Comment { get; set; }
    }
}
