using System;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// The length is passed by ref, so the callee may change how many bytes count as valid.
    /// </summary>
    public delegate void CbAudioIn(IntPtr szAudio, ref int nAudioLen, long nATimeStamp);

    /// <summary>
    /// The callee fills the buffer and may change the byte count through the ref length.
    /// </summary>
    public delegate void CbAudioOut(IntPtr szAudio, ref int nAudioLen);
}
