/*
 * Holds the relative path and the length of the next file to be transferred.
 */
namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    public class FoldTransferingNextFileInfo
    {
        public string RelativeFilePath { get; set; } // 新文件的相对路径

        public ulong FileLength { get; set; } // 新文件的大小
    }
}
