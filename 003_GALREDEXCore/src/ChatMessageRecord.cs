using System;

namespace GALREDEX.Core
{
    /// <summary>
    /// 用于保存聊天信息记录。
    /// </summary>
    public class ChatMessageRecord
    {
        /// <summary>
        /// 消息的唯一标识。
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 消息发送时间。
        /// </summary>
        public DateTime MessageTime { get; set; }

        /// <summary>
        /// 消息发送者ID。
        /// </summary>
        public string SpeakerID { get; set; }

        /// <summary>
        /// 消息接收者ID。
        /// </summary>
        public string ListenerID { get; set; }

        /// <summary>
        /// 消息类型。
        /// </summary>
        public int ChatMessageType { get; set; }

        /// <summary>
        /// 消息内容，可以为空。
        /// </summary>
        public string ContentStr { get; set; }
    }
}
