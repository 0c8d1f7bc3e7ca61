using System;

using ESBasic;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Encoder whose output comes back both as a return value and through FrameEncoded.
    /// </summary>
    public interface IVideoEncoder : IDisposable
    {
        int QuantCoef { get; set; }

        /// <summary>
        /// Setting forceIFrame lets a receiver that joins late start decoding from this frame.
        /// </summary>
        EncodedResult Encode(byte[] imageBuff, bool forceIFrame);

        EncodedResult EncodeYuv420p(byte[] yuv, bool forceIFrame);

        event CbGeneric<EncodedResult> FrameEncoded;
    }
}
