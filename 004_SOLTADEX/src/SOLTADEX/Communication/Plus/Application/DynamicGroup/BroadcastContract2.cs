namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 广播的协议。
    /// </summary>
    public class BroadcastContract2
    {
        public BroadcastContract2()
        {
        }

        public BroadcastContract2(string groupID, int informationType, byte[] content, string tag)
        {
            this.GroupID = groupID;
            this.InformationType = informationType;
            this.Content = content;
            this.Tag = tag;
        }

        /// <summary>
        /// 群组ID
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// 广播的信息类型。
        /// </summary>
        public int InformationType { get; set; }

        /// <summary>
        /// 广播的内容。
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// 标签。
        /// </summary>
        public string Tag { get; set; }
    }
}
