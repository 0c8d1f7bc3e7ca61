namespace Telrorix.ChatRendering
{
    /// <summary>
    /// Transfer progress of a file message, which decides how the file box is drawn.
    /// </summary>
    public enum FileTransState
    {
        NotStart,
        Trasnfering,
        Paused,

        /// <summary>
        ///成功传输完毕 
        /// </summary>
        Completed,

        /// <summary>
        /// 主动取消传输 
        /// </summary>
        Cancelled,

        /// <summary>
        /// 意外中断 
        /// </summary>
        Disruptted
    }

    /// <summary>
    /// Buttons shown in a file message box.
    /// </summary>
    public enum FileBoxButtonType
    {
        Open,
        OpenFolder,
        /// <summary>
        ///接受。
        /// </summary>
        Accept,
        Cancel,
        Reject,
        TurnOffline
    }
}
