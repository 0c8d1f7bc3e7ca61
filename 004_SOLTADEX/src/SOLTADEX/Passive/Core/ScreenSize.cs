namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Holds both the actual screen size and a packed size for the same screen.
    /// </summary>
    public struct ScreenSize
    {
        public int Width;
        public int Height;
        public int WidthPacked;
        public int HeightPacked;
    }
}
