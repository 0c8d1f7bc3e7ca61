namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Plain width and height pair for video frames.
    /// </summary>
    public struct VideoSize
    {
        public int Width;
        public int Height;
    }
}
