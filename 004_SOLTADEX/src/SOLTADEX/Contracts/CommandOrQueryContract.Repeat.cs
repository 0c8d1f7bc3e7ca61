/*
 * Bundles a target multimedia device type, an integer command type and the command's raw bytes for
 * one command or query.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 发送命令或查询命令契约。
    /// </summary>
    public class CommandOrQueryContract
    {
        public MultimediaDeviceType MultimediaDeviceType { get; set; }
        /// <summary>
        /// A plain int, so the sender and the receiver must agree on what each value means.
        /// </summary>
        public int CommandType { get; set; }
        public byte[] Command { get; set; }
    }
}
