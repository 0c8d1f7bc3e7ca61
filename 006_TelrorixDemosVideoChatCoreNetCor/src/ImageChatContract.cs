/*
 * Adds raw image bytes to the shared chat fields.
 */
namespace Telrorix.Demos.VideoChat.Core.NetCore
{
    public class ImageChatContract : BaseChatContract
    {
        public byte[] ImgData { get; set; }
    }
}
