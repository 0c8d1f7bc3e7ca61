/*
 * Describes one group: its ID, an application-defined tag and its member IDs. The parameterless
 * constructor leaves all three null, and the other one sets them from its arguments.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群组信息。
    /// </summary>
    public class GroupInformation
    {
        /// <summary>
        /// 构造器。
        /// </summary>
        public GroupInformation() { }
        /// <summary>
        /// 构造器。
        /// </summary>
        public GroupInformation(string id, string tag, List<string> members)
        {
            this.ID = id;
            this.Tag = tag;
            // The members list is kept as the same object the caller passed, so the caller and
            // this instance share its contents.
            this.Members = members;
        }

        /// <summary>
        /// 群组ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 群组标签。由应用程序自行定义。
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 群组成员。
        /// </summary>
        public List<string> Members { get; set; }
    }
}
