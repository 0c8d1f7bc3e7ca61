using Newtonsoft.Json;

namespace SOLTADEX.Communication.Plus.Raid.DynamicGroup
{
    /// <summary>
    /// 表示对讲广播契约
    /// </summary>
    public class BroadcastAudioContract
    {
        /// <summary>
        /// 广播发送者ID
        /// </summary>
        public string BroadcasterID { get; set; }
        
        /// <summary>
        /// 广播目标群组ID
        /// </summary>
        public string GroupID { get; set; }
        
        /// <summary>
        /// 音频数据
        /// </summary>
        public byte[] Data { get; set; }
    }
}
