using TextChatItems;
using Telrorix.ChatRendering;


namespace PlainTextItems
{
    /// <summary>
    /// 系统消息类的实例
    /// </summary>
    class PlainTextChatItem : TextChatItem
    {

    }
}
