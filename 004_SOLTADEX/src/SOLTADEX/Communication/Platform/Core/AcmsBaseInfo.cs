/*
 * Holds an application communication server's protocol limits: the header length used when sending
 * messages and the maximum length of a single message. It is Serializable so the two can be
 * serialized together.
 */
using System;

namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 应用通信服务器的基本信息，包括消息头长度，单个消息的最大长度等等
    /// </summary>
    [Serializable]
    public class AcmsBaseInfo
    {
        public AcmsBaseInfo()
        {
        }

        public AcmsBaseInfo(int messageHeaderLen, int maxLengthOfMessage)
        {
            this.messageHeaderLen = messageHeaderLen;
            this.maxLengthOfMessage = maxLengthOfMessage;
        }

        /// <summary>
        /// 用于消息的传输的消息头的长度
        /// </summary>
        private int messageHeaderLen;

        /// <summary>
        /// 获取或设置用于消息的传输的消息头的长度
        /// </summary>
        public int MessageHeaderLen
        {
            get { return messageHeaderLen; }
            set { messageHeaderLen = value; }
        }


        /// <summary>
        /// 单个消息的最大长度
        /// </summary>
        private int maxLengthOfMessage;

        /// <summary>
        /// 单个消息的最大长度
        /// </summary>
        public int MaxLengthOfMessage
        {
            get { return maxLengthOfMessage; }
            // Neither length is validated, so a zero or negative value is stored as given.
            set { maxLengthOfMessage = value; }
        }
        
    }


   
}
