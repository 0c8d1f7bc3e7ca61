/*
 * Carries the group ID and chat type needed to create a chat group.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 创建聊天群契约
    /// </summary>
    public class ChatGroupContract
    {
        public string GroupID { get; set; }
        public ChatType ChatType { get; set; }

    }
}
