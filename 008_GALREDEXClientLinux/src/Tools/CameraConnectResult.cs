namespace SOLTADEX.Passive
{
    /// <summary>
    /// The client's connect result of a tile's camera and microphone before any connect has ended.
    /// </summary>
    public static class CameraConnectResult
    {
        /// <summary>
        /// No result yet: a value outside ConnectResult, so it equals none of the connect results.
        /// </summary>
        public const ConnectResult None = (ConnectResult)(-1);
    }
}
