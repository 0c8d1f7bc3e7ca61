namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 声音最大者
    /// </summary>
    public class MaxVoiceSpeakerNotifiedContract : IBaseContract
    {
        /// <summary>
        /// 发言者ID
        /// </summary>
        public string UserID
        { get; set; }

        /// <summary>
        /// 分贝大小
        /// </summary>
        public int Decibel { get; set; }
    }
}
