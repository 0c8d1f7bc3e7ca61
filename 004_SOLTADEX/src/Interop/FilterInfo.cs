/*
 * Packed, sequential interop struct holding a filter name, stored inline as a fixed 128-character
 * Unicode buffer, and its IFilterGraph.
 */
using System.Runtime.InteropServices;
using SOLTADEX.Engine.DShow.Core;

namespace Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    [ComVisible(false)]
    internal struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string FilterName;
        public IFilterGraph Graph;
    }
}
