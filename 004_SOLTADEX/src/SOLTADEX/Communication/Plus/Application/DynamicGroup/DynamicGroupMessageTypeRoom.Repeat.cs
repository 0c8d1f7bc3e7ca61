/*
 * Holds the integer message codes for dynamic groups, covering client requests and the server's
 * notifications, each as a settable property. No code is assigned in this class, so every one
 * stays zero until set. The PushKeyList override then reports three of these codes, read at the
 * moment it is called.
 */
namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 动态群组的消息类别房间。
    /// </summary>
    public class DynamicGroupMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
    {
        /// <summary>
        /// 获取群组信息。
        /// </summary>
        public int GetGroupInfomation { get; set; }

        /// <summary>
        /// 加入群组。
        /// </summary>
        public int JoinGroup { get; set; }

        /// <summary>
        /// 退出群组。
        /// </summary>
        public int QuitGroup { get; set; }

        /// <summary>
        /// 拉入群组。
        /// </summary>
        public int PullIntoGroup { get; set; }

        /// <summary>
        /// 踢出群组。
        /// </summary>
        public int RemoveFromGroup { get; set; }

        /// <summary>
        /// 某人加入群组通知。
        /// </summary>
        public int SomeoneJoinGroupNotify { get; set; }

        /// <summary>
        /// 某人退出群组通知。
        /// </summary>
        public int SomeoneQuitGroupNotify { get; set; }

        /// <summary>
        /// 某人被拉入群组通知。
        /// </summary>
        public int PullIntoGroupNotify { get; set; }

        /// <summary>
        /// 某人被踢出群组通知。
        /// </summary>
        public int RemoveFromGroupNotify { get; set; }

        /// <summary>
        /// 某群友某人被拉入群组通知。
        /// </summary>
        public int SomeonePullIntoGroupNotify { get; set; }

        /// <summary>
        /// 某群友某人被踢出群组通知。
        /// </summary>
        public int SomeoneRemoveFromGroupNotify { get; set; }

        /// <summary>
        /// 某群友离开群组通知。
        /// </summary>
        public int GroupmateOfflineNotify { get; set; }

        /// <summary>
        /// 某群友回到群组通知。
        /// </summary>
        public int GroupmateOnlineNotify { get; set; }

        /// <summary>
        /// 被邀请入群通知。
        /// </summary>
        public int InvitedJoinGroupNotify { get; set; }

        /// <summary>
        /// 获取自己所在的群组。
        /// </summary>
        public int GetMyGroups { get; set; }

        /// <summary>
        /// 更改群标签。
        /// </summary>
        public int SetGroupTag { get; set; }

        /// <summary>
        /// 群标签更改通知。
        /// </summary>
        public int GroupTagChangedNotify { get; set; }

        /// <summary>
        /// 邀请入群。
        /// </summary>
        public int InviteJoinGroup { get; set; }

        /// <summary>
        /// 获取在线的群友。
        /// </summary>
        public int GetOnlineGroupmates { get; set; }

        /// <summary>
        /// 广播。
        /// </summary>
        public int Broadcast { get; set; }
        /// <summary>
        /// Returns the codes for getting my groups, getting group information and getting online
        /// groupmates, in that order.
        /// </summary>
        public override System.Collections.Generic.IList<int> PushKeyList
        {
            get
            {
                // A new list is built on every read, so changes a caller makes to the returned
                // list are never kept. A code set after a read only shows up on the next read.
                System.Collections.Generic.IList<int> list = new System.Collections.Generic.List<int>();
                // If none of the three codes has been set, the list holds three zeros. For
                // example, with only GetMyGroups set to 7, the result is 7, 0, 0.
                list.Add(this.GetMyGroups);
                list.Add(this.GetGroupInfomation);
                list.Add(this.GetOnlineGroupmates);
                return list;
            }
        }
    }
}
