namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
    /// <summary>
    /// 单个文件的通知消息
    /// </summary>
    public class SingleFileNotifyContract
    {
        /// <summary>
        /// Identifies the project that the notified file belongs to.
        /// </summary>
        public string ProjectID { get; set; }

    }
}
