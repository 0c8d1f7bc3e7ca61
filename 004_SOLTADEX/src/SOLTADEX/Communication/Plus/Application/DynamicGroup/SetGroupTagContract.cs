namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 设置群标签的协议。
    /// </summary>
    public class SetGroupTagContract
    {
        /// <summary>
        /// 群ID。
        /// </summary>
        public string GroupID { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }
    }
}
