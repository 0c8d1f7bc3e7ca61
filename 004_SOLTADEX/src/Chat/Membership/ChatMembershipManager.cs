/*
 * Tracks which terminal ids sit in which rooms, with separate maps for audio and video chats, each
 * guarded by its own lock. JoinGroup and LeaveGroup change one map. When membership actually
 * changes, they release the lock and then raise userJoined or userLeft with the room's member
 * list. AttachServer hooks the server's disconnect event so that a dropped terminal is removed
 * from every room of both types. Rooms are created on first join and removed once their last
 * member leaves.
 */
using ESBasic;
using ESBasic.Collections;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System;
using System.Collections.Generic;
using SOLTADEX.Contracts;

namespace Chat.Membership
{
    /// <summary>
    /// 进行中的会话列表。
    /// </summary>
    internal class ChatMembershipManager
    {        
        /// <summary>
        /// 用户id列表
        /// </summary>
        private SafeDictionary<string, SortedArray<string>> termLisDct;   //roomid：termid[]

        /// <summary>
        /// Video counterpart of termLisDct: it maps a room id to sorted terminal ids, is used for
        /// every ChatType other than Audio, and is guarded by objWriteVideo.
        /// </summary>
        private SafeDictionary<string, SortedArray<string>> termLisWeb;

        /// <summary>
        /// termLisDct锁。
        /// </summary>
        private object objWriteAudio = new object();

        /// <summary>
        /// termLisWeb锁。
        /// </summary>
        private object objWriteVideo = new object();

        /// <summary>
        /// 会话中新增用户事件，传入参数分别为 对话room ID，新增的用户终端id，当前用户列表，会话类型。
        /// </summary>
        private event CbGeneric<string, string, List<string>, ChatType> userJoined;

        /// <summary>
        /// 会话中用户离开事件，传入参数分别为 对话room ID，离开的用户终端id，当前用户列表，会话类型。
        /// </summary>
        private event CbGeneric<string, string, List<string>, ChatType> userLeft;

        private ChatHost serverRef;

        public void AddJoinedHandler(CbGeneric<string, string, List<string>, ChatType> handler)
        {
            this.userJoined += handler;
        }

        public void RemoveJoinedHandler(CbGeneric<string, string, List<string>, ChatType> handler)
        {
            this.userJoined -= handler;
        }

        public void AddLeftHandler(CbGeneric<string, string, List<string>, ChatType> handler)
        {
            this.userLeft += handler;
        }

        public void RemoveLeftHandler(CbGeneric<string, string, List<string>, ChatType> handler)
        {
            this.userLeft -= handler;
        }

        /// <summary>
        /// Disconnect cleanup happens only after this call; until then, terminals that drop stay
        /// listed in their rooms.
        /// </summary>
        public void AttachServer(ChatHost server)
        {
            serverRef = server;
            serverRef.GetConnectionInfo().SomeOneDisconnected += new CbGeneric<UserData, DisconnectReason>(QueryFacade_SomeOneDisconnected);
        }

        /// <summary>
        /// 将用户从会话中清除
        /// </summary>
        void QueryFacade_SomeOneDisconnected(UserData ud, DisconnectReason reason)
        {
            // Audio and video are cleared one after the other, each under its own lock, so a
            // terminal in rooms of both types yields a separate userLeft call per room and type.
            OnTermDisconnect(ud.UserID, ChatType.Audio);
            OnTermDisconnect(ud.UserID, ChatType.Video);
        }

        /// <summary>
        /// 终端掉线
        /// </summary>
        void OnTermDisconnect(string termId, ChatType type)
        {
            // Collects each room id with its remaining members while locked, so the userLeft
            // handlers can run after the lock is released.
            Dictionary<string, List<string>> dctRoomUserList = new Dictionary<string, List<string>>();
            object objLock;
            SafeDictionary<string, SortedArray<string>> dctChatTerm;

            if (type == ChatType.Audio)
            {
                objLock = objWriteAudio;
                dctChatTerm=this.termLisDct;
            }
            else
            {
                objLock = objWriteVideo;
                dctChatTerm = this.termLisWeb;
            }

            lock (objLock)
            {
                // Keys are read into a list before the loop, and the loop then removes rooms from
                // the dictionary as they empty.
                List<string> roomIdLis = dctChatTerm.GetKeyList();

                SortedArray<string> termidLis = null;
                foreach (string roomId in roomIdLis)
                {
                    termidLis = dctChatTerm.Get(roomId);

                    if (!termidLis.Contains(termId))
                    {
                        continue;
                    }

                    termidLis.Remove(termId);
                    if (termidLis.Count == 0)
                    {
                        dctChatTerm.Remove(roomId);
                    }
                    // A room that just emptied is still reported, with an empty member list.
                    dctRoomUserList.Add(roomId, termidLis.GetAllReadonly());

                }
            }

            if (this.userLeft == null)
            {
                return;
            }

            foreach (KeyValuePair<string, List<string>> pair in dctRoomUserList)
            {
                this.userLeft(pair.Key, termId, pair.Value, type);
            }
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ChatMembershipManager()
        {
            this.termLisDct = new SafeDictionary<string, SortedArray<string>>();
            this.termLisWeb = new SafeDictionary<string, SortedArray<string>>();
            
        }

        /// <summary>
        /// 将一个用户加入会话中
        /// </summary>
        public List<string> JoinGroup(string termId, string roomId, ChatType type)
        {
            // Null ids change nothing and return an empty list rather than null.
            if (termId == null || roomId == null)
            {
                return new List<string>();
            }

            bool isAlreadyALive = false;
            List<string> ret = null;

            // Audio selects objWriteAudio with termLisDct; any other type selects the video lock
            // with termLisWeb.
            object objWrite = type == ChatType.Audio ? objWriteAudio : objWriteVideo;
            lock (objWrite)
            {
                SafeDictionary<string, SortedArray<string>> termLisDct
                    = type == ChatType.Audio ? this.termLisDct : this.termLisWeb;
                // The first join to an unknown room creates its list. Example: room R is absent
                // and terminal A joins, so R becomes [A] and userJoined(R, A, [A], type) fires.
                SortedArray<string> termList = termLisDct.Get(roomId);
                if (termList == null)
                {
                    termList = new SortedArray<string>();
                    termLisDct.Add(roomId, termList);
                }

                //会议室中无此term
                isAlreadyALive = termList.Contains(termId);
                // A repeat join changes nothing and raises no event but still returns the list.
                // For example, if R holds [A, B] and A joins again, [A, B] is returned.
                if (!isAlreadyALive)
                {
                    termList.Add(termId);
                }

                //此时，更新对象引用
                ret = termList.GetAllReadonly();
            }

            // The delegate is copied to a local, so a handler removed on another thread between
            // the null test and the call cannot cause a null invocation.
            CbGeneric<string, string, List<string>, ChatType> joined = this.userJoined;
            if (!isAlreadyALive && joined != null)
            {
                // Raised outside the lock, and only when a joined handler is registered.
                joined(roomId, termId, ret, type);
            }

            return ret;
        }

        /// <summary>
        /// 将用户从某会话中清除---用户点击挂断按钮等情形
        /// </summary>
        public void LeaveGroup(string termId, string roomId, ChatType type)
        {
            if (termId == null || roomId == null)
            {
                return;
            }

            object objWrite = type == ChatType.Audio ? objWriteAudio : objWriteVideo;

            bool isTermIdExisted = false;
            List<string> ret = null;
            lock (objWrite)
            {
                SafeDictionary<string, SortedArray<string>> termLisDct
                    = type == ChatType.Audio ? this.termLisDct : this.termLisWeb;

                SortedArray<string> termIdLis = termLisDct.Get(roomId);
                if (termIdLis == null)
                {
                    // Returning inside the lock releases it. An unknown room means nothing is
                    // removed and no event is raised.
                    return;
                }

                isTermIdExisted = termIdLis.Contains(termId);
                if (isTermIdExisted)
                {
                    termIdLis.Remove(termId);
                    // The list is read before an emptied room is dropped. For example, if R holds
                    // [A, B] and B leaves, the handlers get (R, B, [A], type).
                    ret = termIdLis.GetAllReadonly();

                    if (termIdLis.Count == 0)
                    {
                        termLisDct.Remove(roomId);
                    }
                }
            }

            if (isTermIdExisted)
            {
                if (userLeft != null)
                {
                    userLeft(roomId, termId, ret, type);
                }
            }

        }

        /// <summary>
        /// 获取指定roomId的用户ID列表
        /// </summary>
        public List<string> GetGroupMembers(ChatType chatType,string roomId)
        {
            SafeDictionary<string, SortedArray<string>> dctVessel = chatType == ChatType.Audio ? this.termLisDct : this.termLisWeb;
            SortedArray<string> termIdList = dctVessel.Get(roomId);

            if (termIdList == null)
            {
                // Returns null both for a room never joined and for one whose last member left,
                // because empty rooms are removed.
                return null;
            }
             
            return termIdList.GetAllReadonly();
        }     
    }
}
