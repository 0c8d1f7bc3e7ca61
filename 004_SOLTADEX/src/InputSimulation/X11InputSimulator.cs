using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace InputSimulation
{
    /// <summary>
    /// Plays a remote guest's keyboard and mouse on the local X display through the XTest
    /// extension. Key values are the guest's virtual-key codes; letters, digits and space are
    /// their own keysyms, the other keys are mapped below.
    /// </summary>
    internal static class X11InputSimulator
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string display);

        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);

        private const int XK_Shift_L = 0xFFE1;
        private static readonly object locker = new object();
        private static IntPtr display;

        private static IntPtr Display()
        {
            if (display == IntPtr.Zero)
            {
                display = XOpenDisplay(null);
            }
            return display;
        }

        private static int ToKeysym(byte keyValue)
        {
            if (keyValue >= 0x70 && keyValue <= 0x87)
            {
                return 0xFFBE + keyValue - 0x70; // F1..F24
            }
            switch (keyValue)
            {
                case 0x08: return 0xFF08; // back space
                case 0x09: return 0xFF09; // tab
                case 0x0D: return 0xFF0D; // return
                case 0x10: return XK_Shift_L;
                case 0x11: return 0xFFE3; // control
                case 0x12: return 0xFFE9; // alt (VK_MENU)
                case 0x14: return 0xFFE5; // caps lock
                case 0x1B: return 0xFF1B; // escape
                case 0x21: return 0xFF55; // page up
                case 0x22: return 0xFF56; // page down
                case 0x23: return 0xFF57; // end
                case 0x24: return 0xFF50; // home
                case 0x25: return 0xFF51; // left
                case 0x26: return 0xFF52; // up
                case 0x27: return 0xFF53; // right
                case 0x28: return 0xFF54; // down
                case 0x2D: return 0xFF63; // insert
                case 0x2E: return 0xFFFF; // delete
                case 0x5B: return 0xFFEB; // left windows key
            }
            return keyValue;
        }

        private static void Key(int keysym, bool down)
        {
            IntPtr d = Display();
            byte keycode = XKeysymToKeycode(d, (IntPtr)keysym);
            // A keysym with no key on this keyboard is dropped.
            if (keycode == 0)
            {
                return;
            }
            XTestFakeKeyEvent(d, keycode, down, 0);
        }

        public static void SendKey(byte keyValue, bool down)
        {
            lock (locker)
            {
                Key(ToKeysym(keyValue), down);
                XFlush(Display());
            }
        }

        /// <summary>
        /// Types each character as a press and a release; upper-case letters and the shifted
        /// symbols of a US keyboard are typed with shift held.
        /// </summary>
        public static void TypeText(string text)
        {
            lock (locker)
            {
                foreach (char c in text)
                {
                    int keysym = c < 0x100 ? c : 0x01000000 | c;
                    bool shift = char.IsUpper(c) || "~!@#$%^&*()_+{}|:\"<>?".IndexOf(c) >= 0;
                    if (shift)
                    {
                        Key(XK_Shift_L, true);
                    }
                    Key(keysym, true);
                    Key(keysym, false);
                    if (shift)
                    {
                        Key(XK_Shift_L, false);
                    }
                }
                XFlush(Display());
            }
        }

        public static void MoveMouse(Point point)
        {
            lock (locker)
            {
                XTestFakeMotionEvent(Display(), -1, point.X, point.Y, 0);
                XFlush(Display());
            }
        }

        /// <summary>
        /// Moves to the point, then presses or releases the left (button 1) or right (button 3)
        /// button there.
        /// </summary>
        public static void SimulateMouseClick(bool left, bool down, Point point)
        {
            lock (locker)
            {
                XTestFakeMotionEvent(Display(), -1, point.X, point.Y, 0);
                XTestFakeButtonEvent(Display(), left ? 1u : 3u, down, 0);
                XFlush(Display());
            }
        }

        /// <summary>
        /// One wheel notch per 120 of delta (at least one): button 4 scrolls up, button 5 down.
        /// </summary>
        public static void ScrollWheel(int delta)
        {
            lock (locker)
            {
                uint button = delta > 0 ? 4u : 5u;
                int notches = Math.Max(1, Math.Abs(delta) / 120);
                for (int i = 0; i < notches; i++)
                {
                    XTestFakeButtonEvent(Display(), button, true, 0);
                    XTestFakeButtonEvent(Display(), button, false, 0);
                }
                XFlush(Display());
            }
        }
    }
}
