using System;

namespace GALREDEX.LinuxCore
{
    /// <summary>
    /// 文本聊天消息记录
    /// </summary>
    public class ChatMessageRecord
    {
        /// <summary>
        /// guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 消息时间
        /// </summary>
        public DateTime MessageTime { get; set; }

        /// <summary>
        /// 发送者的 ID
        /// </summary>
        public string SpeakerID { get; set; }

        /// <summary>
        /// 接收者的 ID
        /// </summary>
        public string ListenerID { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public int ChatMessageType { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string ContentStr { get; set; }
    }
}
