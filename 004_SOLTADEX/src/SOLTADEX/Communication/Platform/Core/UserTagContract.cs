/*
 * Pairs a user ID with a tag held as raw bytes.
 */
namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 用户标签
    /// </summary>
    public class UserTagContract
    {
        /// <summary>
        /// UserID
        /// </summary>
        private string userID;

        /// <summary>
        /// UserID
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }


        /// <summary>
        /// Tag,建议用Json文本
        /// </summary>
        private byte[] tag;

        /// <summary>
        /// Tag
        /// </summary>
        public byte[] Tag
        {
            get { return tag; }
            // The bytes are stored as given; the field's note suggests JSON text, which the caller
            // must encode into bytes itself.
            set { tag = value; }
        }
        
    }
}
