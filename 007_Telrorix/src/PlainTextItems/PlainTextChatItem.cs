/*
 * Shows a timestamp as a system line by formatting the given time and passing the result to
 * TextChatItem as its text.
 */
using TextChatItems;
using Telrorix.ChatRendering;


namespace PlainTextItems
{
    /// <summary>
    /// 系统消息类的实例
    /// </summary>
    class PlainTextChatItem : TextChatItem
    {
        public PlainTextChatItem(IRender render, int surfaceWidth, System.DateTime time) : base(render, surfaceWidth, ChatRenderHelper.GetTimeString(time))
        {
        }

    }
}
