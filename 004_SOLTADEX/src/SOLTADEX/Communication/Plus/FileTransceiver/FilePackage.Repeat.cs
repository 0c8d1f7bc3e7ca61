/*
 * Serializable packet carrying a byte chunk with its session ID, index and package type.
 */
using System;

namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    [Serializable]
    public class FilePackage
    {
        public string ProjectID { get; set; } // 一个传输会话的唯一标识

        /// <summary>
        /// Being a byte, the index can only range from 0 to 255.
        /// </summary>
        public byte Index { get; set; }

        public byte[] Data { get; set; }

        public PackageType PackageType { get; set; }
    }
}
