/*
 * Holds only a group ID, as a request that names one group; the empty constructor leaves GroupID
 * null until it is set.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    public class GroupContract //获取群组信息
    {
        public GroupContract()
        {
        }

        string _GroupID;
        /// <summary>
        /// 群ID        
        /// </summary>
        public string GroupID { get => _GroupID; set => _GroupID = value; }

    }
}
