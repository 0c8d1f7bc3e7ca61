/*
 * Holds a changed group tag: which group, its new Tag, and the ID of the operator who set it. Each
 * is a plain string property over its own field and stays null until assigned.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupTagChangedNotifyContract //群备注修改通知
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

        string _OperatorID;//修改人的id
        /// <summary>
        /// 操作员的ID        
        /// </summary>
        public string OperatorID { get => _OperatorID; set => _OperatorID = value; }

    }
}
