using SOLTADEX.Passive.Audio;

namespace SOLTADEX.Passive.TypeLibrary
{
    /// <summary>
    /// Facts about the PCM the engine plays: 16-bit mono samples.
    /// </summary>
    internal class AudioInfoCenter
    {
        public static readonly AudioInfoCenter Instance = new AudioInfoCenter();

        /// <summary>
        /// A silent frame lasting milliseconds at sampleRate (320 bytes for 20 ms at 8 kHz).
        /// </summary>
        public byte[] GenerateSilenceAudio(WaveSampleRate sampleRate, int milliseconds)
        {
            return new byte[(int)sampleRate * milliseconds / 1000 * 2];
        }
    }
}
