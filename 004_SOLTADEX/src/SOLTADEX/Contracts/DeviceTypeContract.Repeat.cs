/*
 * Names a single multimedia device type, which is the contract's only content.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 设备类型的契约。
    /// </summary>
    public class DeviceTypeContract
    {
        public MultimediaDeviceType MultimediaDeviceType { get; set; }
    }
}
