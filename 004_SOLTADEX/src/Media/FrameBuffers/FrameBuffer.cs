using System;
using System.Runtime.CompilerServices;

namespace Media.FrameBuffers
{
    /// <summary>
    /// Holds one frame's bytes together with the time it was stamped.
    /// </summary>
    class FrameBuffer
    {
        public byte[] Data;
        public DateTime Timestamp;
    }
}
