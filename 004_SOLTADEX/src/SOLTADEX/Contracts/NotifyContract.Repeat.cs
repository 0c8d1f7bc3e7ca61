/*
 * Carries a notification with the device type it concerns, an integer notify type and raw content
 * bytes.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 服务端通知客户端的契约。
    /// </summary>
    public class NotifyContract
    {
        public MultimediaDeviceType MultimediaDeviceType { get; set; }
        public int NotifyType { get; set; }
        public byte[] Content { get; set; }
    }
}
