namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Creates one audio capturer for a chosen device index.
    /// </summary>
    public interface IAudioCapturerFactory
    {
        //deviceIndex为到speaker的index
        Audio.IAudioCapturer CreateAudioCapturer(int deviceIndex);
    }
}
