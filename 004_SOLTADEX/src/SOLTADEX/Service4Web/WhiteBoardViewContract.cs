namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 视图通知消息
    /// </summary>
    public class WhiteBoardViewContract : IBaseContract
    {
        /// <summary>
        /// 消息的接受者
        /// </summary>
        public string DestID { get; set; }
        /// <summary>
        /// 视图ID
        /// </summary>
        public string ViewID { get; set; }
    }
}
