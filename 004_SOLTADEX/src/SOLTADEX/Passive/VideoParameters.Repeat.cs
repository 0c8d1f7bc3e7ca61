/*
 * Serializable holder of a frame size, frame rate, quality, bitrate and queued frame count, each
 * stored through a plain property. ToString puts them into a format decoded from resources, with
 * the bitrate shown in thousands.
 */
using System;

namespace SOLTADEX.Passive
{
    [Serializable]
    public class VideoParameters
    {
        #region fields
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Drawing.Size size;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int fps;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int quality;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int bitrate;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int queuedFrameCount;
        #endregion

        #region property
        /// <summary>
        /// Size is a struct, so the getter returns a copy. To change the stored value, assign a
        /// whole new Size; setting Width on the result does not change it.
        /// </summary>
        public System.Drawing.Size Size
        {
            get { return size; }
            set { size = value; }
        }

        public int FPS
        {
            get { return fps; }
            set { fps = value; }
        }

        public int Quality
        {
            get { return quality; }
            set { quality = value; }
        }

        public int Bitrate
        {
            get { return bitrate; }
            set { bitrate = value; }
        }

        public int QueuedFrameCount
        {
            get { return queuedFrameCount; }
            set { queuedFrameCount = value; }
        }
        #endregion
        public VideoParameters()
        {
        }

        public override string ToString()
        {
            // The integer step truncates before the float step, keeping one decimal: 1500000
            // becomes 15000, then 1500.
            float num = this.Bitrate / 100 / 10f;
            // The placeholders are filled by position: width, height, quality, FPS, queued count
            // and scaled bitrate are {0} to {5}.
            return string.Format(Resources.ResourceStringDecoder.DecodeResourceString(3744), new object[] { this.Size.Width, this.Size.Height, this.Quality, this.FPS, this.QueuedFrameCount, num });
        }
    }
}
