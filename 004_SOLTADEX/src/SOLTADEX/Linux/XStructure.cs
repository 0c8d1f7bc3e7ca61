/*
 * Supplies Linux interop types: an Xlib image layout for reading pixel data, a plain record of one
 * camera capture mode, and two key-code enums. KeysymWindows and KeysymLinux declare the same
 * member names, so a key can be mapped between a Windows virtual-key code and an X11 keysym by
 * looking up the same name in the other enum.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLTADEX.Linux
{
    /// <summary>
    /// Sequential layout follows the field order of Xlib's XImage, so reordering or resizing any
    /// field shifts the offset of every later one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct _XImage
    {
        public int width;
        public int height;
        public int xoffset;
        public int format;
        /// <summary>
        /// Points at native pixel memory held by the XImage. Row y starts at data + y *
        /// bytes_per_line, and padding can make that stride larger than width * bits_per_pixel / 8;
        /// for example, 640 pixels at 32 bits need at least 2560 bytes per row.
        /// </summary>
        public IntPtr data;
        public int byte_order;
        public int bitmap_unit;
        public int bitmap_bit_order;
        public int bitmap_pad;
        public int depth;
        public int bytes_per_line;
        public int bits_per_pixel;
        /// <summary>
        /// ulong is 64 bits, the size of C unsigned long on 64-bit Linux, and these masks must
        /// match that size.
        /// </summary>
        public ulong red_mask;
        public ulong green_mask;
        public ulong blue_mask;
    }

    // For Linux
    public struct CameraCapacity
    {
        /// <summary>
        /// One capture mode as plain ints: frame size in pixels, frames per second, and two numeric
        /// type codes whose meaning comes from the code that fills them.
        /// </summary>
        public int Width;
        public int Height;
        public int Fps;
        public int CameraImageType;
        public int PixelFormat;
    }

    /// <summary>
    /// Windows virtual-key codes under the same names as KeysymLinux; letters and top-row digits
    /// have no member, so only these keys can be translated by name.
    /// </summary>
    public enum KeysymWindows
    {
        ESC = 27,
        F1 = 112,
        F2 = 113,
        F3 = 114,
        F4 = 115,
        F5 = 116,
        F6 = 117,
        F7 = 118,
        F8 = 119,
        F9 = 120,
        F10 = 121,
        F11 = 122,
        F12 = 123,
        Pause = 192,
        Underline = 189,
        Equal = 187,
        BackSpace = 8,
        Tab = 9,
        CapsLock = 20,
        LeftShift = 160,
        LeftCtrl = 162,
        LeftWin = 91,
        LeftAlt = 164,
        RightShift = 161,
        RightCtrl = 163,
        RightWin = 92,
        RightAlt = 165,
        LeftBrackets = 219,
        RightBrackets = 221,
        Slash = 220,
        Semicolon = 186,
        QuoteLeft = 222,
        Enter = 13,
        Comma = 188,
        Period = 190,
        BackSlash = 191,
        Menu = 93,
        Insert = 45,
        Home = 36,
        PageUp = 33,
        Delete = 46,
        End = 35,
        PageDown = 34,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        PrintScreen = 44,
        ScrollLock = 145,
        PauseBreak = 19,
        NumLock = 144,
        Divide = 111,
        Multiply = 106,
        Minus = 109,
        Plus = 107,
        Zero = 96,
        One = 97,
        Two = 98,
        Three = 99,
        Four = 100,
        Five = 101,
        Six = 102,
        Seven = 103,
        Eight = 104,
        Nine = 105,
        Decimal = 110
    }

    /// <summary>
    /// X11 keysym values; the function and special keys use the 0xff00 block, and the printable
    /// keys use their character code.
    /// </summary>
    public enum KeysymLinux
    {
        ESC = 0xff1b,
        F1 = 0xffbe,
        F2 = 0xffbf,
        F3 = 0xffc0,
        F4 = 0xffc1,
        F5 = 0xffc2,
        F6 = 0xffc3,
        F7 = 0xffc4,
        F8 = 0xffc5,
        F9 = 0xffc6,
        F10 = 0xffc7,
        F11 = 0xffc8,
        F12 = 0xffc9,
        /// <summary>
        /// A char literal converts implicitly to the int underlying type, and a Latin-1 keysym
        /// equals its character code, so '[' is stored as 0x5b.
        /// </summary>
        Pause = '`',
        Underline = '-',
        Equal = '=',
        BackSpace = 0xff08,
        Tab = 0xff09,
        CapsLock = 0xffe5,
        LeftShift = 0xffe1,
        LeftCtrl = 0xffe3,
        LeftWin = 0xffeb,
        LeftAlt = 0xffe9,
        RightShift = 0xffe2,
        RightCtrl = 0xffe4,
        RightWin = 0xffec,
        RightAlt = 0xffea,
        LeftBrackets = '[',
        RightBrackets = ']',
        Slash = '\\',
        Semicolon = ';',
        QuoteLeft = '"',
        Enter = 0xff8d,
        Comma = ',',
        Period = '.',
        BackSlash = '/',

        Menu = 0xff67,
        Insert = 0xff63,
        Home = 0xff50,
        PageUp = 0xff55,
        Delete = 0xffff,
        End = 0xff57,
        PageDown = 0xff56,

        Left = 0xff51,
        Up = 0xff52,
        Right = 0xff53,
        Down = 0xff54,

        PrintScreen = 0xff61,
        ScrollLock = 0xff14,
        PauseBreak = 0xff13,


        NumLock = 0xff7f,
        Divide = 0xffaf,
        Multiply = 0xffaa,
        Minus = '-',
        Plus = 0xffab,
        Zero = 0xffb0,
        One = 0xffb1,
        Two = 0xffb2,
        Three = 0xffb3,
        Four = 0xffb4,
        Five = 0xffb5,
        Six = 0xffb6,
        Seven = 0xffb7,
        Eight = 0xffb8,
        Nine = 0xffb9,
        Decimal = 0xffae,
    }
}
