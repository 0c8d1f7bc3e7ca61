namespace SOLTADEX.CoursewareTransfer.Passive
{
    /// <summary>
    /// Idel is 0, so a default state is idle.
    /// </summary>
    public enum SynchronizePanelState
    {
        /// <summary>
        /// 空闲
        /// </summary>
        Idel,

        /// <summary>
        /// 正在下载课件
        /// </summary>
        Downloading,

        /// <summary>
        /// 正在上传课件
        /// </summary>
        Uploading,
    }

    /// <summary>
    /// Running is 0, so a default value reads as Running.
    /// </summary>
    public enum HttpDownloaderState
    {
        Running,
        Paused,
        Cancelled,
        Completed
    }
}
