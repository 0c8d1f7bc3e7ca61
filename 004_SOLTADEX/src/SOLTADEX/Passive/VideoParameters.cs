/*
 * Serializable set of video stream values with auto-properties, a constructor that takes all five,
 * and a ToString that reads like "640 X 480, quality=..., BitRate=...K".
 */
using System;
using System.Drawing;
using ESBasic;
using ESBasic.Helpers;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Video stream property.
    /// </summary>
    [Serializable]
    public class VideoParameters
    {
        public VideoParameters()
        {
        }

        /// <summary>
        /// Values are stored as given, with no range checks. The parameter order is size, fps,
        /// quality, bitrate, queued count.
        /// </summary>
        public VideoParameters(Size size, int fps, int quality, int bitrate, int queuedFrameCount)
        {
            this.Size = size;
            this.FPS = fps;
            this.Quality = quality;
            this.Bitrate = bitrate;
            this.QueuedFrameCount = queuedFrameCount;
        }

        public Size Size { get; set; }

        public int FPS { get; set; }

        public int Quality { get; set; }

        public int Bitrate { get; set; }

        public int QueuedFrameCount { get; set; }

        public override string ToString()
        {
            // Integer then float division gives thousands with one decimal: 2048000 becomes 20480,
            // then 2048, and 999 becomes 9, then 0.9.
            float bitrateK = this.Bitrate / 100 / 10.0f;
            return string.Format("{0} X {1}, quality={2}, FPS={3}, QueuedFrameCount={4}, BitRate={5}K", this.Size.Width, this.Size.Height, this.Quality, this.FPS, this.QueuedFrameCount, bitrateK);
        }


    }
}
