/*
 * Group membership contract: callers add and remove handlers for member-added, member-removed and
 * member-list notifications, query a group's members and admins by name, and add, remove, rename
 * or delete.
 */
using ESBasic;
using System.Collections.Generic;

namespace GroupManagement
{
    interface ActionChannel
    {
        void AddMemberAddedHandler(CbGeneric<string, string> handler);
        void RemoveMemberAddedHandler(CbGeneric<string, string> handler);
        void AddMemberRemovedHandler(CbGeneric<string, string> handler);
        void RemoveMemberRemovedHandler(CbGeneric<string, string> handler);
        /// <summary>
        /// List handlers get a string with a whole list of strings, unlike the paired-string member
        /// handlers.
        /// </summary>
        void AddMembersListHandler(CbGeneric<string, List<string>> handler);
        void RemoveMembersListHandler(CbGeneric<string, List<string>> handler);

        List<string> GetGroupMembers(string groupname);
        List<string> GetGroupAdmins(string groupname);

        void AddMember(string user, string content);
        void RemoveMember(string user, string content);
        void RenameGroup(string user, string content);
        void DeleteGroup(string user);
    }
}
