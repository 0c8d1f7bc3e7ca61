/*
 * Image header for native interop with nine int fields and two short fields, laid out in order
 * with 2-byte packing, so it takes 40 bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace NativeStructs
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    [ComVisible(false)]
    internal struct ImageHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ColorsUsed;
        public int ColorsImportant;
    }
}
