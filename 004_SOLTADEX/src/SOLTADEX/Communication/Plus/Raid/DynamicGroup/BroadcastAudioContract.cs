using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// 广播合同
    /// </summary>
    public class BroadcastAudioContract
    {
        /// <summary>
        /// 广播者ID
        /// </summary>
        public string BroadcasterID { get; set; }

        /// <summary>
        /// 群组ID
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// 广播的数据
        /// </summary>
        public byte[] Data { get; set; }
    }
}
