/*
 * Tracks, separately for audio and video, which users are in a chat with each user, and reports
 * changes through events. Each map is keyed by the remote ID and holds a sorted set of local IDs.
 * RegisterMember and UnregisterMember edit one entry, and a disconnect reported by the bound sink
 * runs RemoveFromAll for both chat types. Writes take the lock for their chat type. Events fire
 * only after that lock is released and carry a read-only snapshot of the remaining members.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Contracts;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic.Server;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Collections;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace ChatMembership
{
    internal class ChatMembershipTracker
    {
        private jwquhdNga4nhY1lcJiG.ISink sink;
        /// <summary>
        /// <用户ID,<对方ID>
        /// </summary>
        private SafeDictionary<string, SortedArray<string>> audioMembers;
        /// <summary>
        /// <用户ID,<对方ID>
        /// </summary>
        private SafeDictionary<string, SortedArray<string>> videoMembers;
        /// <summary>
        /// Guards audioMembers, while videoLocker guards videoMembers, so audio changes and video
        /// changes never wait on each other.
        /// </summary>
        private object audioLocker;
        private object videoLocker;
        /// <summary>
        /// Arguments are the remote ID, the local ID that changed, that remote ID's member list
        /// after the change, and the chat type.
        /// </summary>
        public event CbGeneric<string, string, List<string>, ChatType> MemberAdded;
        public event CbGeneric<string, string, List<string>, ChatType> MemberRemoved;

        /// <summary>
        /// Must be called before disconnects are tracked, because it is what subscribes to the
        /// sink's disconnection event.
        /// </summary>
        public void BindClient(jwquhdNga4nhY1lcJiG.ISink server)
        {
            this.sink = server;
            this.sink.GetConnectionInfo().SomeOneDisconnected += new CbGeneric<UserData, JJpBNMUabshSZ8OfgT2.ConnectionContext>(this.OnSomeOneDisconnected);
        }

        private void OnSomeOneDisconnected(UserData userData, JJpBNMUabshSZ8OfgT2.ConnectionContext kind)
        {           
            this.RemoveFromAll(userData.UserID, ChatType.Audio);
            this.RemoveFromAll(userData.UserID, ChatType.Video);
        }

        /// <summary>
        /// Removes the user from every entry of one chat type and drops entries left empty.
        /// MemberRemoved is raised once for each entry that held the user; keys where the user was
        /// absent are skipped and raise nothing.
        /// </summary>
        private void RemoveFromAll(string userID,ChatType chatType)
        {
            Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
            object LockObj = (chatType == ChatType.Audio) ? this.audioLocker : this.videoLocker;
            SafeDictionary<string, SortedArray<string>> dictionary2 = (chatType == ChatType.Audio) ? this.audioMembers : this.videoMembers;
            lock (LockObj)
            {
                foreach (string str in dictionary2.GetKeyList())
                {
                    SortedArray<string> sortedArray = dictionary2.Get(str);
                    if (sortedArray.Contains(userID))
                    {
                        sortedArray.Remove(userID);
                        if (sortedArray.Count == 0)
                        {
                            dictionary2.Remove(str);
                        }
                    }
                    else
                    {
                        continue;
                    }                    
                    // The snapshot is taken after removal, so an entry emptied here reports an
                    // empty member list.
                    dictionary.Add(str, sortedArray.GetAllReadonly());                   
                }
            }

            // Events are raised outside the lock, so handlers run without holding it.
            if (this.MemberRemoved != null)
            {
                foreach (KeyValuePair<string, List<string>> item in dictionary)
                {
                    this.MemberRemoved(item.Key, userID, item.Value, chatType);
                }
            }
        }

        /// <summary>
        /// Adds localID to remoteID's member set and returns the set. On an empty audio map,
        /// RegisterMember("A", "B", Audio) creates B -&gt; [A], raises MemberAdded("B", "A", ["A"],
        /// Audio) and returns ["A"]. Repeating the call adds nothing, raises no event and returns
        /// ["A"] again. A null ID returns an empty list and changes nothing.
        /// </summary>
        public List<string> RegisterMember(string localID,string remoteID,ChatType chatType)
        {       
            if (localID == null || remoteID == null)
            {
                return new List<string>();
            }
           
            bool localIdExist = false;
            List<string> remoteIDs = null;
            object LockObj = (chatType == ChatType.Audio) ? this.audioLocker : this.videoLocker;
            lock (LockObj)
            {
                SafeDictionary<string, SortedArray<string>> dictionary = (chatType == ChatType.Audio) ? this.audioMembers : this.videoMembers;
                SortedArray<string> sortedArray = dictionary.Get(remoteID);
                if (sortedArray == null)
                {
                    sortedArray = new SortedArray<string>();
                    dictionary.Add(remoteID, sortedArray);
                }

                localIdExist = sortedArray.Contains(localID);
                if (!localIdExist)
                {
                    sortedArray.Add(localID);
                }
                
                remoteIDs = sortedArray.GetAllReadonly();

            }
            if (!localIdExist && this.MemberAdded != null)
            {
                this.MemberAdded(remoteID, localID, remoteIDs, chatType);
            }

            return remoteIDs;
        }

        /// <summary>
        /// Removes localID from remoteID's set and raises MemberRemoved only if localID was there,
        /// passing the remaining list; an emptied entry is dropped from the map. Null IDs or an
        /// unknown remoteID return without change.
        /// </summary>
        public void UnregisterMember(string localID, string remoteID, ChatType chatType)
        {
            if (localID == null || remoteID == null)
            {
                return;
            }

            bool localIdExist=false;
            List<string> remoteIDs = null;
            object LockObj = (chatType == ChatType.Audio) ? this.audioLocker : this.videoLocker;
            lock (LockObj)
            {
                SafeDictionary<string, SortedArray<string>> dictionary = (chatType == ChatType.Audio) ? this.audioMembers : this.videoMembers;
                SortedArray<string> sortedArray = dictionary.Get(remoteID);
                if (sortedArray == null)
                {
                    return;
                }

                localIdExist = sortedArray.Contains(localID);

                if (localIdExist)
                {
                    sortedArray.Remove(localID);
                    remoteIDs = sortedArray.GetAllReadonly();
                    if (sortedArray.Count == 0)
                    {
                        dictionary.Remove(remoteID);
                    }
                }
            }

            if (localIdExist && this.MemberRemoved != null)
            {
                MemberRemoved(remoteID, localID, remoteIDs, chatType);
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the user has no entry for that chat type.
        /// </summary>
        public List<string> GetMembers(ChatType chatType, string userID)
        {
            SafeDictionary<string, SortedArray<string>> dictionary = (chatType == ChatType.Audio) ? this.audioMembers : this.videoMembers;
            SortedArray<string> sortedArray = dictionary.Get(userID);
            if (sortedArray == null)
            {
                return null;
            }
            else
            {
                return sortedArray.GetAllReadonly();
            }
        }
    }
}
