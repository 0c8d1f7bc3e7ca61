/*
 * Plain value struct grouping source and target rectangles, flags, an index, a timestamp and an
 * image header.
 */
using System;
using System.Runtime.InteropServices;
using Interop2;
using NativeStructs;

namespace MediaInterop
{
    [ComVisible(false)]
    internal struct VideoStreamCaps
    {
        public ScreenRect Source;
        public ScreenRect Target;
        public int Flags;
        public int Index;
        public long Timestamp;
        public ImageHeader Header;
    }
}
