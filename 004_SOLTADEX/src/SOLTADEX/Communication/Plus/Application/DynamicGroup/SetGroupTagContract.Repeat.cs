/*
 * Requests a new tag for one group, carrying only the group ID and the Tag; unlike
 * GroupTagChangedNotifyContract it holds no operator ID, and both strings stay null until set.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class SetGroupTagContract //改群备注
    {
        

        string _GroupID;
        /// <summary>
        /// 群ID        
        /// </summary>
        public string GroupID { get => _GroupID; set => _GroupID = value; }

        string _Tag;
        /// <summary>
        /// 群备注称呼（双工用来体现自己为用户取的名称）        
        /// </summary>
        public string Tag { get => _Tag; set => _Tag = value; }

        
    }
}
