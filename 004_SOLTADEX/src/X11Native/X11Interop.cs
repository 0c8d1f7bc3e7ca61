using static SOLTADEX.GlobalUtil;
using SOLTADEX.Passive;
using System;
using System.Runtime.InteropServices;

namespace X11Native
{
    /// <summary>
    /// XInitThreads must run before any other Xlib call when Xlib is used from more than one
    /// thread.
    /// </summary>
    internal class X11Interop
    {
        // https://techbase.kde.org/Projects/Xorg/Screenshots
        [DllImport("libX11.so.6")]
        internal static extern int XInitThreads();

        /// <summary>
        /// A null name uses the DISPLAY environment variable, and zero is returned when no
        /// connection can be made.
        /// </summary>
        [DllImport("libX11.so.6")]
        internal static extern IntPtr XOpenDisplay(string display);

        [DllImport("libX11.so.6")]
        internal static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        internal static extern IntPtr XRootWindow(IntPtr display, int screen_number);

        [DllImport("libX11.so.6")]
        internal static extern int XDisplayWidth(IntPtr display, int screen_number);

        [DllImport("libX11.so.6")]
        internal static extern int XDisplayHeight(IntPtr display, int screen_number);

        [DllImport("libX11.so.6")]
        internal static extern IntPtr XGetImage(
            IntPtr display,
            IntPtr drawable,
            int x,
            int y,
            int width,
            int height,
            int plane_mask,
            int format);

        /// <summary>
        /// Frees both the image structure and its pixel data.
        /// </summary>
        [DllImport("libX11.so.6")]
        internal static extern int XDestroyImage(
            IntPtr ximage);

        public static int GetStubValue()
        {
            return 1;
        }

        /// <summary>
        /// Always reports a scale of 1 on both axes, so screen coordinates are used unscaled.
        /// </summary>
        public static void GetUnitScale(out float scaleX, out float scaleY)
        {
            scaleX = 1f;
            scaleY = 1f;
        }
    }
}
