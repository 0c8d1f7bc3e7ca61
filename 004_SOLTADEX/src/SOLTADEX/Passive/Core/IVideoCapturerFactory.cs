namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Creates one video capturer for a chosen device index.
    /// </summary>
    public interface IVideoCapturerFactory
    {
        IVideoCapturer CreateVideoCapturer(int deviceIndex);
    }
}
