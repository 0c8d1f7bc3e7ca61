namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
    /// <summary>
    /// The receiver's answer to an offer; on acceptance it says how much it already holds, so
    /// the sender can resume.
    /// </summary>
    public class RejectOrAcceptFileContract
    {
        public string ProjectID { get; set; }

        public bool Agree { get; set; }

        public string RejectCause { get; set; }

        /// <summary>
        /// Bytes of the project already received.
        /// </summary>
        public ulong ReceivedCount { get; set; }

        /// <summary>
        /// For a folder, the file that was being received when the transfer broke off, and its
        /// bytes received.
        /// </summary>
        public string DisrupttedFileRelativePath { get; set; }

        public ulong DisrupttedFileReceivedCount { get; set; }
    }
}
