using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ESBasic;
using SOLTADEX.Passive;
using static SOLTADEX.GlobalUtil;
using SOLTADEX.Linux;
using X11Native;

namespace ScreenCapture
{
    internal partial class FrameGrabber : PacketWriting.IPacketWriter, IDisposable
    {
        private IMultimediaManager _filter;

        private Rectangle _region;
        private int _length;
        private IntPtr _config;
        private IntPtr _display;
        private IntPtr _image;

        /// <summary>
        /// Grabs the region of the given X screen through its own display connection; the buffer
        /// handed to WritePacket takes width * height * 4 bytes.
        /// </summary>
        public FrameGrabber(int screenIndex, Rectangle region)
        {
            _region = region;
            _length = region.Width * region.Height * 4;
            _display = X11Interop.XOpenDisplay(null);
            _config = X11Interop.XRootWindow(_display, screenIndex);
        }

        public void Dispose()
        {
            if (_display != IntPtr.Zero)
            {
                X11Interop.XCloseDisplay(_display);
                _display = IntPtr.Zero;
            }
        }

        public void WritePacket(byte[] source)
        {
            // Delegates to CopyFrameData, so the same buffer size and failure rules apply.
            CopyFrameData(source);
        }

        public void CopyFrameData(byte[] source)
        {
            var rect = _region;
            // InternalUpdate reports back only through the _image field, so the check below reads
            // that field after this call returns.
            UiDispatcher.ActionOnUISync(new CbGeneric(InternalUpdate));
            // Zero means XGetImage returned no image, so nothing is copied and the region size is
            // reported instead.
            if (_image == IntPtr.Zero)
            {
                throw new InvalidOperationException(string.Format("X11 failed to load image {0} x {1} .", rect.Width, rect.Height));
            }

            var image = Marshal.PtrToStructure<_XImage>(_image);
            // Copies exactly _length bytes, so source must hold at least that many or Marshal.Copy
            // throws.
            Marshal.Copy(image.data, source, 0, _length);
            // Frees the XImage and its pixel buffer, so image.data must not be read after this.
            X11Interop.XDestroyImage(_image);
        }

        private void InternalUpdate()
        {
            var rect = _region;
            // Plane mask -1 selects all planes and format 2 is ZPixmap, giving packed pixels row
            // by row.
            _image = X11Interop.XGetImage(_display, _config,
                        rect.X, rect.Y, rect.Width, rect.Height, -1, 2);
        }
    }
}
