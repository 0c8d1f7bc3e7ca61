using System;

namespace SOLTADEX.Windows
{
    /// <summary>
    /// Field order and types follow the Win32 BITMAPINFOHEADER, so they must not be reordered.
    /// </summary>
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    /// <summary>
    /// Mirrors Win32 HARDWAREINPUT; field order must match the native layout.
    /// </summary>
    public struct HARDWAREINPUT
    {
        public int uMsg;
        public short wParamL;
        public short wParamH;
    }

    /// <summary>
    /// type selects which member of the union is valid, as in Win32 SendInput.
    /// </summary>
    public struct INPUT
    {
        public uint type;
        public MouseKeybdHardwareInputUnion mkhi;
    }

    /// <summary>
    /// Mirrors Win32 KEYBDINPUT; the IntPtr field keeps the size correct on both 32-bit and 64-bit.
    /// </summary>
    public struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    /// <summary>
    /// Mirrors Win32 MOUSEINPUT; dwFlags decides whether dx and dy are absolute or relative.
    /// </summary>
    public struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
}
