/*
 * Tells members that a group's tag changed, giving the group ID, the new tag and the operator's
 * ID.
 */
namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群标签更改通知的协议。
    /// </summary>
    public class GroupTagChangedNotifyContract
    {
        public GroupTagChangedNotifyContract()
        {
        }

        public GroupTagChangedNotifyContract(string groupID, string tag, string operatorID)
        {
            this.GroupID = groupID;
            this.Tag = tag;
            this.OperatorID = operatorID;
        }

        public string GroupID { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 操作人ID
        /// </summary>
        public string OperatorID { get; set; }
    }
}
