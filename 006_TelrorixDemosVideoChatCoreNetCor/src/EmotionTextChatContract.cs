/*
 * Adds a text content string to the shared chat fields.
 */
namespace Telrorix.Demos.VideoChat.Core.NetCore
{
    public class EmotionTextChatContract : BaseChatContract
    {
        public string ContentStr { get; set; }
    }
}
