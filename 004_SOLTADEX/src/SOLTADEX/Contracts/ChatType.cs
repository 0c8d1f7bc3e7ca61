namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Audio is 0, so a default ChatType means Audio.
    /// </summary>
    public enum ChatType
    {
        Audio,
        Video
    }

}
