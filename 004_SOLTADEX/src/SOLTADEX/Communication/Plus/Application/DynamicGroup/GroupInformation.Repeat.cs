/*
 * Describes one group: its ID, a Tag naming the group, and the member ID list. It can be built
 * empty and filled through the properties, or built in one step by the three-argument constructor;
 * nothing is checked, so null values are stored as given.
 */
using System.Collections.Generic;
using Message;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupInformation
    {
        public GroupInformation()
        {
        }

        /// <summary>
        /// Members keeps the caller's list reference, so later edits to that list show up here.
        /// </summary>
        public GroupInformation(string id, string tag, List<string> members)
        {
            ID = id;
            Tag = tag;
            Members = members;
        }
        string _ID;
        /// <summary>
        /// 群ID
        /// </summary>
        public string ID { get => _ID; set => _ID = value; }

        string _Tag;
        /// <summary>
        /// 群备注称呼（双工用来体现自己为用户取的名称） 
        /// </summary>
        public string Tag { get => _Tag; set => _Tag = value; }

        List<string> _Members;
        /// <summary>
        /// 成员ID列表
        /// </summary>
        public List<string> Members { get => _Members; set => _Members = value; }
    }
}
