namespace Telrorix.ChatRendering
{
    /// <summary>
    /// Cursor shapes the chat surface can request while the mouse moves over items.
    /// </summary>
    public enum ChatControlCursors
    {
        Arrow,//普通鼠标样式
        Hand, //手型（超链接）
        Wait, //等待样式
    }
}
