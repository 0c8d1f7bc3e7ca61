using SOLTADEX.Communication.Plus.Core;
using System.Collections.Generic;
//群组聊天专用的消息类型
//使用自己的数字标记！
namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
   /// <summary>
   /// Group chat message type codes, defaulting to 21 through 40 with one code per message kind.
   /// Each code has a setter, so a host can remap it. Keep every code distinct, or two message
   /// kinds would share one number.
   /// </summary>
   public class DynamicGroupMessageTypeRoom : BaseMessageTypeRoom
    {
        int _GetGroupInfomation = 21;
        public int GetGroupInfomation { get => _GetGroupInfomation; set => _GetGroupInfomation = value; }
        int _JoinGroup = 22;
        public int JoinGroup { get => _JoinGroup; set => _JoinGroup = value; }
        int _QuitGroup = 23;
        public int QuitGroup { get => _QuitGroup; set => _QuitGroup = value; }
        int _PullIntoGroup = 24;
        public int PullIntoGroup { get => _PullIntoGroup; set => _PullIntoGroup = value; }
        int _RemoveFromGroup = 25;
        public int RemoveFromGroup { get => _RemoveFromGroup; set => _RemoveFromGroup = value; }
        int _SomeoneJoinGroupNotify = 26;
        public int SomeoneJoinGroupNotify { get => _SomeoneJoinGroupNotify; set => _SomeoneJoinGroupNotify = value; }
        int _SomeoneQuitGroupNotify = 27;
        public int SomeoneQuitGroupNotify { get => _SomeoneQuitGroupNotify; set => _SomeoneQuitGroupNotify = value; }
        int _PullIntoGroupNotify = 28;
        public int PullIntoGroupNotify { get => _PullIntoGroupNotify; set => _PullIntoGroupNotify = value; }
        int _RemoveFromGroupNotify = 29;
        public int RemoveFromGroupNotify { get => _RemoveFromGroupNotify; set => _RemoveFromGroupNotify = value; }
        int _SomeonePullIntoGroupNotify = 30;
        public int SomeonePullIntoGroupNotify { get => _SomeonePullIntoGroupNotify; set => _SomeonePullIntoGroupNotify = value; }
        int _SomeoneRemoveFromGroupNotify = 31;
        public int SomeoneRemoveFromGroupNotify { get => _SomeoneRemoveFromGroupNotify; set => _SomeoneRemoveFromGroupNotify = value; }
        int _GroupmateOfflineNotify = 32;
        public int GroupmateOfflineNotify { get => _GroupmateOfflineNotify; set => _GroupmateOfflineNotify = value; }
        int _GroupmateOnlineNotify = 33;
        public int GroupmateOnlineNotify { get => _GroupmateOnlineNotify; set => _GroupmateOnlineNotify = value; }
        int _InvitedJoinGroupNotify = 34;
        public int InvitedJoinGroupNotify { get => _InvitedJoinGroupNotify; set => _InvitedJoinGroupNotify = value; }
        int _GetMyGroups = 35;
        public int GetMyGroups { get => _GetMyGroups; set => _GetMyGroups = value; }
        int _SetGroupTag = 36;
        public int SetGroupTag { get => _SetGroupTag; set => _SetGroupTag = value; }
        int _GroupTagChangedNotify = 37;
        public int GroupTagChangedNotify { get => _GroupTagChangedNotify; set => _GroupTagChangedNotify = value; }
        int _InviteJoinGroup = 38;
        public int InviteJoinGroup { get => _InviteJoinGroup; set => _InviteJoinGroup = value; }
        int _GetOnlineGroupmates = 39;
        public int GetOnlineGroupmates { get => _GetOnlineGroupmates; set => _GetOnlineGroupmates = value; }
        int _Broadcast = 40;
        public int Broadcast { get => _Broadcast; set => _Broadcast = value; }

        /// <summary>
        /// This builds a new list on every read from the current field values. A remapped code
        /// therefore shows up here, and edits to the returned list are not kept.
        /// </summary>
        public override IList<int> PushKeyList
        {
            get
            {
                // Only these three codes are listed, in this order. No other group message type
                // code in this class is added.
                IList<int> list = new List<int>();
                list.Add(_GetMyGroups);//要接收通知
                list.Add(_GetGroupInfomation);//群组信息变更
                list.Add(_GetOnlineGroupmates);//联系人上下线
                return list;
            }
        }
    }
}
