/*
 * Keeps an in-memory map from group name to GroupInfo, tracking which members belong to which
 * group, plus each group's description and enabled flag. The add and remove methods create a group
 * entry on its first member and drop it once its last member leaves. Their boolean result reports
 * exactly that change, so a caller can tell when a group appears or disappears. Lookups find the
 * groups that contain a member, a group's members, or its enabled state. Mutating methods hold a
 * shared lock around each read-then-change step on the map.
 */
using System;
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Collections;
using GroupModel;

namespace App.Caching
{
    ///<summary>
    /// key为group Name。
    ///</summary>
    internal class PageCache
    {
        /// <summary>
        /// Held by the methods that look up a group and then add, create or remove it, so the
        /// lookup and the change act as one step among those callers.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Returns true only when this call created the group. For example, adding "a" to a missing
        /// "g" returns true, and then adding "b" to "g" returns false.
        /// </summary>
        public bool TryAddMember(string group, string member)
        {
            lock (this.locker)
            {
                bool retVal = false;
                GroupInfo info = this.dict.Get(group);
                if (info == null)
                {
                    this.dict.Add(group, new GroupInfo(group));
                    // Reads the entry back after adding it, so that the member goes into the
                    // instance held by the map.
                    info = this.dict.Get(group);
                    retVal = true;
                }

                info.members.Add(member);
                return retVal;
            }
        }

        /// <summary>
        /// Returns true only when this removal emptied the group and its entry was dropped. It
        /// returns false for an unknown group or when members remain.
        /// </summary>
        public bool TryRemoveMember(string group, string member)
        {
            lock (this.locker)
            {
                bool retVal = false;
                GroupInfo info = this.dict.Get(group);
                if (info == null)
                {
                    return retVal;
                }

                info.members.Remove(member);

                //去掉空组，以便又添加的话，可以报告
                if (info.members.Count == 0)
                {
                    this.dict.Remove(group);

                    retVal = true;
                }

                return retVal;
            }
        }

        /// <summary>
        /// 如果添加了，存储新组的用户名，即返回true
        /// </summary>
        public bool AddMembers(string group, List<string> subList)
        {
            lock (this.locker)
            {
                // Same rule as TryAddMember: true only when the group was created here, with the
                // whole list added to it in one call.
                bool retVal = false;
                GroupInfo info = this.dict.Get(group);
                if (info == null)
                {
                    this.dict.Add(group, new GroupInfo(group));
                    info = this.dict.Get(group);
                    retVal = true;
                }

                info.members.Add(subList);
                return retVal;
            }
        }

        public bool RemoveMembers(string group, List<string> subList)
        {
            lock (this.locker)
            {
                bool retVal = false;
                GroupInfo info = this.dict.Get(group);
                if (info == null)
                {
                    return retVal;
                }

                // Each name is removed before the emptiness check, so the group is dropped at most
                // once, after the whole list.
                foreach (string sub in subList)
                {
                    info.members.Remove(sub);
                }

                //去掉空组，以便又添加的话，可以报告
                if (info.members.Count == 0)
                {
                    this.dict.Remove(group);

                    retVal = true;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gathers the members of every group that contains sub, without sub itself. For example,
        /// g1 {a,b} and g2 {a,c} with sub "a" yield b and c, in sorted order.
        /// </summary>
        public List<string> GetGroupsContaining(string sub)
        {
             SortedArray<string> retVal = new SortedArray<string>();
            foreach(GroupInfo info in this.dict.GetAll() )
            {
                if(info.members.Contains(sub))
                {
                    retVal.Add(info.members.GetAll());
                }
            }

            // Sub is present in every matched group, so it is taken out after collecting.
            retVal.Remove(sub);
            return retVal.GetAll();
        }

        //只返回组的名字
        public List<string> GetGroupNamesContaining(string sub)
        {
            List<string> retVal = new List<string>();
            foreach (GroupInfo info in this.dict.GetAllReadonly())
            {
                if (info.members.Contains(sub))
                {
                    retVal.Add(info.Name);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null for an unknown group rather than an empty list, so callers must check for
        /// null.
        /// </summary>
        public List<string> GetMembers(string group)
        {
            GroupInfo info = this.dict.Get(group);
            if (info == null)
            {
                return null;
            }

            return info.members.GetAll();
        }

        public GroupInfo GetGroup(string group)
        {
           return dict.Get(group);
        }

        /// <summary>
        /// Also false for a group that was never enabled, since new groups start disabled.
        /// </summary>
        public bool IsGroupEnabled(string group)
        {
            GroupInfo info = dict.Get(group);
            if (info == null)
            {
                return false;
            }

            return info.IsEnabled;
        }

        public List<string> GetGroupNames()
        {
            return this.dict.GetKeyList();
        }

        /// <summary>
        /// Does nothing for an unknown group; it does not create one.
        /// </summary>
        public void SetGroupEnabled(string group, bool isEnabled)
        {
            GroupInfo info = dict.Get(group);
            if (info != null)
            {
                info.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Unlike the add methods, an existing name throws here instead of merging. The new group
        /// starts with the given members and is disabled.
        /// </summary>
        public void CreateGroup(string group, List<string> members)
        {
            lock (this.locker)
            {
                if (this.dict.Contains(group))
                {
                    throw new Exception(string.Format("already exist group with same group name:{0}.", group));
                }

                //create new group
                this.dict.Add(group, new GroupInfo(group, members));
            }
        }

        public void SetDescription(string group, string description)
        {
            GroupInfo info = dict.Get(group);
            if (info != null)
            {
                info.Description = description;
            }
        }

        /// <summary>
        /// Keyed by group name; each value's Name matches its key.
        /// </summary>
        SafeDictionary<string, GroupInfo> dict = new SafeDictionary<string, GroupInfo>();
    }
}

namespace GroupModel
{
    /// <summary>
    /// One group's state: name, description, sorted member set and an enabled flag.
    /// </summary>
    internal class GroupInfo
    {
        public string Name;
        public string Description;
        public SortedArray<string> members;
        public bool IsEnabled;

        /// <summary>
        /// Passes null, so the group starts with no members.
        /// </summary>
        public GroupInfo(string group) : this(group, null)
        {

        }

        public GroupInfo(string group, List<string> subscriberIdList)
        {
            members = new SortedArray<string>();
            // Groups start disabled until SetGroupEnabled is called.
            IsEnabled = false;
            this.Name = group;
            if (subscriberIdList != null)
            {
                this.members.Add(subscriberIdList);
            }
        }

        /// <summary>
        /// Builds the communication-layer view from the name, the description and the current
        /// member list.
        /// </summary>
        public SOLTADEX.Communication.Plus.Application.DynamicGroup.GroupInformation ToGroupInformation()
        {
            return new SOLTADEX.Communication.Plus.Application.DynamicGroup.GroupInformation (this.Name, this.Description, this.members.GetAll());
        }
    }
}
