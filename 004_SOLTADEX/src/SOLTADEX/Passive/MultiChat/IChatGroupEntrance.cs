namespace SOLTADEX.Passive.MultiChat
{
    public interface IChatGroupEntrance
    {
        /// <summary>
        /// 进行Join操作之前，必须确保自己已经开启了音频和视频
        /// </summary>
        /// <param name="chatType"></param>
        /// <param name="chatGroupID"></param>
        /// <returns></returns>
        IChatGroup Join(SOLTADEX.Contracts.ChatType chatType, string chatGroupID);

        /// <summary>
        /// Leaves the group named by chat type and group ID.
        /// </summary>
        void Exit(SOLTADEX.Contracts.ChatType chatType, string chatGroupID);

        IChatUnit CreateChatUnit(string userID);
    }
}
