namespace SOLTADEX.Passive.Video
{
    /// <summary>
    /// Unknown is -1, so a default value of 0 means a .NET client.
    /// </summary>
    public enum MachineType
    {
        Unknown = -1,
        DotNET = 0,
        Android,
        IOS,
        Web,
        // The client's names for an iPhone's and an iPad's video client.
        IphoneVC = IOS,
        IpadVC = IOS
    }
}
