/*
 * Keeps named groups of member strings in memory, creating a group on first addition and deleting
 * it once a removal leaves it with no members. GroupRegistry stores each Group under its name. Its
 * add, remove and create calls run under one lock, while the lookup and setter calls read the
 * dictionary directly. Group holds a sorted member set, a Marked flag and a Label, and turns
 * itself into a GroupInformation for outside callers. A group emptied by RemoveFromGroup or
 * RemoveGroupMembers is gone, so later lookups treat that name as absent until it is added again.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using ESBasic.Collections;
using ESBasic.ObjectManagement.Managers;
using GroupModel;

namespace GroupMembership
{
    internal class GroupRegistry
    {
        /// <summary>
        /// Only the add, remove and create methods take this lock, so each lookup, create-or-drop and
        /// member change they make happens as one step; the read methods and the marked and label
        /// setters go to the dictionary without it.
        /// </summary>
        private object lockObj = new object();

        // Key为群组名,Value为群组.
        private SafeDictionary<string, Group> dynamicGroupsDict = new SafeDictionary<string, Group>();

        /// <summary>
        /// 向一个（不存在则自动创建）群组中添加一个在线用户。
        /// </summary>
        /// <returns>群组是否为新建的.</returns>
        public bool AddToGroup(string groupName, string member)
        {
            lock (this.lockObj)
            {
                bool existed = false;
                // The lookup, the create and the read-back all happen inside the lock, so two
                // concurrent adds for a new name cannot both create the group.
                Group group = this.dynamicGroupsDict.Get(groupName);
                if (group == null)
                {
                    this.dynamicGroupsDict.Add(groupName, new Group(groupName));
                    group = this.dynamicGroupsDict.Get(groupName);
                    // Despite its name, this flag is true only when the group was created by this
                    // call, and that is what the method returns.
                    existed = true;
                }

                group.Members.Add(member);
                return existed;
            }
        }

        /// <summary>
        /// 从群组中删除一个成员.
        /// </summary>
        /// <returns>删除后，群组是否空了.</returns>
        public bool RemoveFromGroup(string groupName, string member)
        {
            lock (this.lockObj)
            {
                bool becomeEmpty = false;
                Group group = this.dynamicGroupsDict.Get(groupName);
                if (group == null)
                {
                    // An unknown group returns false and creates nothing.
                    return becomeEmpty;
                }

                group.Members.Remove(member);
                // A group is removed from the dictionary as soon as its last member leaves. For
                // example, removing "a" from a group holding only "a" deletes that group and
                // returns true.
                if (group.Members.Count == 0)
                {
                    this.dynamicGroupsDict.Remove(groupName);
                    becomeEmpty = true;
                }
                return becomeEmpty;
            }
        }

        public bool AddGroupMembers(string groupName, List<string> members)
        {
            lock (this.lockObj)
            {
                bool existed = false;
                Group group = this.dynamicGroupsDict.Get(groupName);
                if (group == null)
                {
                    this.dynamicGroupsDict.Add(groupName, new Group(groupName));
                    group = this.dynamicGroupsDict.Get(groupName);
                    existed = true;
                }

                // All given members go into the one group in a single call, under the same
                // create-if-absent rule as AddToGroup.
                group.Members.Add(members);
                return existed;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns>删除后，群组是否空了.</returns>
        public bool RemoveGroupMembers(string groupName, List<string> members)
        {
            lock (this.lockObj)
            {
                bool becomeEmpty = false;
                Group group = this.dynamicGroupsDict.Get(groupName);
                if (group == null)
                {
                    return becomeEmpty;
                }

                // Each listed member is removed first, and the emptiness check runs only once,
                // after the whole loop.
                foreach (string member in members)
                {
                    group.Members.Remove(member);
                }
                if (group.Members.Count == 0)
                {
                    this.dynamicGroupsDict.Remove(groupName);
                    becomeEmpty = true;
                }
                return becomeEmpty;
            }
        }

        /// <summary>
        /// 获取与指定成员同在某个群组中的所有成员（不包括该成员自己）.
        /// </summary>
        public List<string> GetPeers(string member)
        {
            // Members of every group that contains the member are merged into one sorted set, and
            // the member is then removed. For example, with groups {a,b} and {c,d}, asking for "a"
            // matches only the first group and returns [b].
            SortedArray<string> set = new SortedArray<string>();
            List<Group> groups = this.dynamicGroupsDict.GetAll();
            foreach (Group group in groups)
            {
                if (group.Members.Contains(member))
                {
                    set.Add(group.Members.GetAll());
                }
            }
            set.Remove(member);
            return set.GetAll();
        }

        /// <summary>
        /// 获取成员所在的群组名.
        /// </summary>
        public List<string> GetGroupsOfMember(string member)
        {
            var result = new List<string>();
            // Unlike GetPeers, this runs no lock and returns an empty list when the member is in
            // no group.
            List<Group> groups = this.dynamicGroupsDict.GetAllReadonly();
            foreach (Group group in groups)
            {
                if (group.Members.Contains(member))
                {
                    result.Add(group.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取成员列表.
        /// </summary>
        public List<string> GetMembers(string groupName)
        {
            Group group = this.dynamicGroupsDict.Get(groupName);
            if (group == null)
            {
                // A missing group gives null rather than an empty list, so callers must check for
                // it.
                return null;
            }

            return group.Members.GetAll();
        }

        public Group GetGroup(string groupName)
        {
            return this.dynamicGroupsDict.Get(groupName);
        }

        public bool IsMarked(string groupName)
        {
            Group group = this.dynamicGroupsDict.Get(groupName);
            if (group != null)
            {
                return group.Marked;
            }
            return false;
        }

        public List<string> GetGroupNames()
        {
            return this.dynamicGroupsDict.GetKeyList();
        }

        public void SetMarked(string groupName, bool muted)
        {
            Group group = this.dynamicGroupsDict.Get(groupName);
            if (group != null)
            {
                // The flag takes whatever value is passed in, so the same call both sets and
                // clears it.
                group.Marked = muted;
            }
        }

        public void CreateGroup(string groupName, List<string> members)
        {
            lock (this.lockObj)
            {
                // Unlike AddGroupMembers, this refuses an existing name instead of merging into
                // it.
                if (this.dynamicGroupsDict.Contains(groupName))
                {
                    throw new Exception(string.Format("Group [{0}] already existed.", groupName));
                }

                this.dynamicGroupsDict.Add(groupName, new Group(groupName, members));
            }
        }

        public void SetLabel(string groupName, string content)
        {
            Group group = this.dynamicGroupsDict.Get(groupName);
            if (group != null)
            {
                // A missing group is silently ignored, as in SetMarked.
                group.Label = content;
            }
        }
    }
}

namespace GroupModel
{
    internal class Group
    {
        public string Name;
        public string Label;
        public SortedArray<string> Members;
        public bool Marked;

        #region 构造器

        public Group(string groupName)
            : this(groupName, null)
        {

        }

        /// <summary>
        /// Passing null for members leaves the group with an empty member set. Label is not set by
        /// either constructor, so it stays null until SetLabel is called.
        /// </summary>
        public Group(string groupName, List<string> members)
        {
            this.Members = new SortedArray<string>();
            this.Marked = false;
            this.Name = groupName;

            if (members != null)
            {
                this.Members.Add(members);
            }
        }

        #endregion

        public SOLTADEX.Communication.Plus.Application.DynamicGroup.GroupInformation ToGroupInformation()
        {
            // The outside view carries the name, the label and the member list returned by GetAll.
            return new SOLTADEX.Communication.Plus.Application.DynamicGroup.GroupInformation(this.Name, this.Label, this.Members.GetAll());
        }
    }
}
