/*
 * Serializable holder of an audio frame rate and a bitrate, both kept as plain ints. ToString puts
 * them into a decoded resource format, with the bitrate shown in thousands.
 */
using System;

namespace SOLTADEX.Passive
{
    [Serializable]
    public class AudioParameters
    {
        #region fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int fps;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int bitrate;
        #endregion

        #region property

        public int FPS
        {
            get 
            { 
                return this.fps; 
            }
            set 
            { 
                this.fps = value; 
            }
        }

        public int Bitrate
        {
            get 
            { 
                return this.bitrate; 
            }
            set 
            { 
                this.bitrate = value; 
            }
        }
        #endregion

        public AudioParameters()
        {
        }


        public override string ToString()
        {
            // Bitrate / 100 is integer division and truncates before the float division by 10, so
            // one decimal place is kept: 64999 becomes 649, then 64.9.
            float num = this.Bitrate / 100 / 10f;
            return string.Format(Resources.ResourceStringDecoder.DecodeResourceString(3864), (object)this.FPS, (object)num);
        }
    }
}
