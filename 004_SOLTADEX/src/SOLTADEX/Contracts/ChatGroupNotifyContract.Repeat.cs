/*
 * Pairs a user ID with a group ID and chat type for a chat group message notification.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 聊天组消息通知契约
    /// </summary>
    public class ChatGroupNotifyContract
    {
        public string UserID { get; set; }
        public string GroupID { get; set; }
        public ChatType ChatType { get; set; }
    }
}
