namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Audio is 0, so a default ChatType means Audio.
    /// </summary>
    public enum ChatType
    {
        Audio,
        Video,
        // The client's names for a room's chat: the server makes rooms of Video groups.
        TextualAndVideo = Video,
        MultiChat = Video
    }

}
