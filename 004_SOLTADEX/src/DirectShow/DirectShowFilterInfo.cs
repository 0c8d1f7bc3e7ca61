namespace DirectShow
{

    using SOLTADEX.Engine.DShow.Core;

    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack 1 with sequential layout fixes the field order and removes padding, so the fields must
    /// keep this order to match native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    [ComVisible(false)]
    internal struct DirectShowFilterInfo
    {

        public IBaseFilter Filter;

        public FilterCategory Category;

        /// <summary>
        /// Stored inline as 128 UTF-16 chars including the terminator, so at most 127 characters
        /// survive and longer names are cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Name;
    }
}
