/*
 * Describes a message for a single user whose posting depends on another message. Besides the
 * bytes and the destination ID, it holds the token of the message that decides whether posting
 * happens, a count of messages to discard from posting, and whether an earlier message comes
 * before this one. There is no logic here; callers read and set the five properties directly.
 */
namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 依赖于其它消息的消息
    /// </summary>
    public class TransferedDependentMessageContract
    {
        public TransferedDependentMessageContract()
        {
        }

        public TransferedDependentMessageContract(byte[] msg, string destUserID, string token4RecordPosting, int discardPostingCount, bool dependOnPre)
        {
            this.Msg = msg;
            this.DestUserID = destUserID;
            this.Token4RecordPosting = token4RecordPosting;
            this.DiscardPostingCount = discardPostingCount;
            this.DependOnPre = dependOnPre;
        }


        /// <summary>
        /// 消息
        /// </summary>
        private byte[] msg;

        /// <summary>
        /// 获取消息
        /// </summary>
        public byte[] Msg
        {
            get { return msg; }
            set { msg = value; }
        }


        /// <summary>
        /// 消息的目标UserID
        /// </summary>
        private string destUserID;

        /// <summary>
        /// 获取或设置消息的目标UserID
        /// </summary>
        public string DestUserID
        {
            get { return destUserID; }
            set { destUserID = value; }
        }
        

        /// <summary>
        /// 判断是否投递的依据的消息的token
        /// </summary>
        private string token4RecordPosting;

        /// <summary>
        /// 获取或设置判断是否投递的依据的消息的token
        /// </summary>
        public string Token4RecordPosting
        {
            get { return token4RecordPosting; }
            // Null or empty tokens are accepted; nothing here ties the token to an actual message.
            set { token4RecordPosting = value; }
        }

        /// <summary>
        /// 须要废弃投递的消息数
        /// </summary>
        private int discardPostingCount;

        /// <summary>
        /// 获取或设置须要废弃投递的消息数
        /// </summary>
        public int DiscardPostingCount
        {
            get { return discardPostingCount; }
            // Not checked, so zero or a negative count is stored as given.
            set { discardPostingCount = value; }
        }

        /// <summary>
        /// 是否有前面消息
        /// </summary>
        private bool dependOnPre;

        /// <summary>
        /// 获取或设置该依赖消息是否有前面消息
        /// </summary>
        public bool DependOnPre
        {
            get { return dependOnPre; }
            set { dependOnPre = value; }
        }
    }
}
