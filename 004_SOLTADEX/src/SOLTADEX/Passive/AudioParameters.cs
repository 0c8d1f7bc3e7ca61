/*
 * Serializable audio frame rate and bitrate, with a ToString that reads like "25fps 32kbps".
 */
using System;

namespace SOLTADEX.Passive
{
    [Serializable]
    public class AudioParameters
    {
        public int FPS { get; set; }

        public int Bitrate { get; set; }

        public AudioParameters()
        {
        }

        public AudioParameters(int fps, int bitrate)
        {
            FPS = fps;
            Bitrate = bitrate;
        }

        public override string ToString()
        {
            // Integer division truncates first, so 12345 becomes 123, then 12.3.
            float kbps = Bitrate / 100/ 10f;

            return $"{FPS}fps {kbps}kbps";
        }
    }
}
