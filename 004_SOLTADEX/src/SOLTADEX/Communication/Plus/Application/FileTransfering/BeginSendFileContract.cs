using System;

namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
    /// <summary>
    /// The offer of a file or folder that the sender makes before any package goes out.
    /// </summary>
    public class BeginSendFileContract
    {
        public string ProjectID { get; set; }

        public bool IsFolder { get; set; }

        /// <summary>
        /// The path on the sender's side; the receiver shows its file name.
        /// </summary>
        public string OriginPath { get; set; }

        /// <summary>
        /// With OriginPath and TotalSize, what a resume matches a cached partial file by.
        /// </summary>
        public DateTime LastUpdateTime { get; set; }

        public ulong TotalSize { get; set; }

        public string Comment { get; set; }
    }
}
