/*
 * Describes a chat session for web clients: its type, its group, the current member and the other
 * participants' IDs.
 */
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Contracts;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// Plain property bag with no checks, so the ID list may be null, empty or hold duplicates.
    /// </summary>
    public class ChatGroupContract : IBaseContract
    {
        #region IChatGroup 成员
        /// <summary>
        ///  快速，快捷组。
        /// </summary>
        public ChatType ChatType { get; set; }
        /// <summary>
        /// ID of the chat group this contract describes.
        /// </summary>
        public string GroupID { get; set; }
        /// <summary>
        /// 快速通话时可为当前成员账号。聊天组消息时可为登录账号
        /// </summary>
        public string CurrentMemberID { get; set; }
        /// <summary>
        /// 其他对方ID集合 快速通话时另一方。聊天组消息时，为参与者ID 包括自己。
        /// </summary>
        public List<string> OtherMemberIDs { get; set; }
        #endregion
    }
}
