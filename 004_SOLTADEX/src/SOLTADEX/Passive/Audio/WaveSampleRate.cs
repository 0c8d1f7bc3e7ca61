namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// Values equal the sample rate in Hz, so a cast gives the rate directly.
    /// </summary>
    public enum WaveSampleRate
    {
        SR8K = 8000,
        SR16K = 16000,
        SR32K = 32000
    }
}
