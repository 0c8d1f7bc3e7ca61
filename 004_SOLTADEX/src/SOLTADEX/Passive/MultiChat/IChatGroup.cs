using System.Collections.Generic;

using ESBasic;

namespace SOLTADEX.Passive.MultiChat
{
    /// <summary>
    /// One chat room; events report who joins and who leaves.
    /// </summary>
    public interface IChatGroup
    {
        event CbGeneric<IChatUnit> SomeoneJoin;//SomeoneJoin(谁，音频项，视频项)

        /// <summary>
        /// Like SomeoneJoin, but the first argument also names the room.
        /// </summary>
        event CbGeneric<string, IChatUnit> SomeoneJoin2;//前一个参数指代房间，方便测试

        event CbGeneric<string> SomeoneExit;

        event CbGeneric<string, string> SomeoneExit2;//用于测试

        string GroupID { get; }

        SOLTADEX.Contracts.ChatType ChatType { get; }

        IChatUnit MyChatUnit { get; set; }

        /// <summary>
        /// Looks up one member of the group by ID.
        /// </summary>
        IChatUnit GetMember(string memberID);

        List<IChatUnit> GetOtherMembers();
    }
}
