/*
 * Holds microphone and speaker state as int flags, and its methods report any non-zero flag as
 * valid.
 */
using SOLTADEX.Passive.Core;
using System.Runtime.CompilerServices;


namespace SOLTADEX.Passive.Core
{
    public struct AudioDeviceState
    {
        #region

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMicrophoneValid()
        {
            return this.MicrophoneValid != 0;
        }
        #endregion


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSpeakerValid()
        {
            return this.SpeakerValid != 0;
        }


        /// <summary>
        /// Zero means invalid; 1, -1 or any other value counts as valid.
        /// </summary>
        public int MicrophoneValid;


        public int SpeakerValid;
    }
}
