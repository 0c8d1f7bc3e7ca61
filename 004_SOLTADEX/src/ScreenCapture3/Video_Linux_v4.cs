using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ESBasic;
using SOLTADEX.Passive;
using static SOLTADEX.GlobalUtil;
using SOLTADEX.Linux;
using X11Native;

namespace ScreenCapture3
{
    internal partial class FrameGrabber : ICaptureSource, IDisposable
    {
        private IMultimediaManager _filter;

        private Rectangle _region;
        private int _length;
        private IntPtr _config;
        private IntPtr _display;
        private IntPtr _image;

        public void CaptureFrame(byte[] source)
        {
            // Delegates to CopyFrameData, so the same buffer size and failure rules apply.
            CopyFrameData(source);
        }

        public void CopyFrameData(byte[] source)
        {
            var rect = _region;
            // InternalUpdate reports back only through the _image field, so the check below reads
            // that field after this call returns.
            CursorHelper.ActionOnUISync(new CbGeneric(InternalUpdate));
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

namespace Camera2
{
	internal class CameraCapacityReader : CameraDeviceBase
	{
		/// <summary>
		/// Frame callback of the video capturer
		/// </summary>
		/// <param name="rgba32">RGB32 formated array</param>
		/// <param name="len">array length</param>
		internal delegate void FrameCallback(IntPtr rgba32, int len);

		/// <summary>
		/// Init - C media
		/// </summary>
		/// <param name="index"></param>
		/// <param name="rate"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="onFetchRgba"></param>
		/// <param name="faultCode"></param>
		/// <returns></returns>
		[DllImport("libTelrorixMedia.so")]
		internal static extern IntPtr VideoCapInit(
			int index, int rate, int width, int height, FrameCallback onFetchRgba, ref int faultCode);

		/// <summary>
		/// Start - C media
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		[DllImport("libTelrorixMedia.so")]
		internal static extern bool VideoCapStart(IntPtr context);

		/// <summary>
		/// Stop - C media
		/// </summary>
		/// <param name="context"></param>
		[DllImport("libTelrorixMedia.so")]
		internal static extern void VideoCapStop(IntPtr context);

		/// <summary>
		/// Release - C media
		/// </summary>
		/// <param name="context"></param>
		[DllImport("libTelrorixMedia.so")]
		internal static extern void VideoCapRelease(IntPtr context);

		/// <summary>
		/// Change Capturer Frame Rate
		/// </summary>
		/// <param name="context"></param>
		/// <param name="rate">fps value</param>
        [DllImport("libTelrorixMedia.so")]
		internal static extern void VideoChangeFps(IntPtr context, int rate);


		/// <summary>
		/// Get Capacity
		/// </summary>
		/// <param name="index"></param>
		/// <param name="capacities"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		[DllImport("libTelrorixMedia.so")]
		internal static extern bool GetCameraCapacity(
			int index, [In] [Out] CameraCapacity[] capacities, [In] [Out] ref int length);


		private FrameCallback _onFetch;

		private int _rate;

		private Size _size;

		private int _index;

		private IntPtr _context = IntPtr.Zero;

		/// <summary>
		/// Event Frame Captured
		/// </summary>
		public event CbGeneric<IntPtr, int> FrameCaptured;

		/// <summary>
		/// Event Error Occurred
		/// </summary>
		public event CbGeneric<Exception> ErrorRaised;

		public bool IsAvailable
		{
			get { return false; }
		}

		public bool IsStreaming
		{
			get { return false; }
		}

		/// <summary>
		/// Called from the native library for each frame; the null-conditional call drops the frame
		/// when no listener is attached.
		/// </summary>
		private void OnFetchRgba(IntPtr rgba32, int len)
		{
			FrameCaptured?.Invoke(rgba32, len);
		}

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="index"></param>
		/// <param name="size"></param>
		/// <param name="rate"></param>
		/// <returns></returns>
		public CameraImageType Initialize(int index, Size size, int rate)
		{
			_size = size;
			_index = index;
			_rate = rate;
			// Starts at -1 so a call that never writes the code still returns a defined value,
			// (CameraImageType)(-1).
			int faultCode = -1;
			// If this returns zero, Start returns false and Stop, ChangeFrameRate and Close do
			// nothing.
			_context = VideoCapInit(_index, _rate, _size.Width, _size.Height, _onFetch, ref faultCode);
			return (CameraImageType)faultCode;
		}

		/// <summary>
		/// Change Camera Frame Rate
		/// </summary>
		/// <param name="fps"></param>
		public void ChangeFrameRate(int fps)
		{
			// Calls before Initialize and non-positive rates are ignored and leave _rate
			// unchanged.
			if (_context == IntPtr.Zero || fps <= 0)
			{
				return;
			}
			_rate = fps;
			VideoChangeFps(_context, fps);
		}

		/// <summary>
		/// Start Video Capturer
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			bool result = false;
			// Returns false without calling the native library when there is no context.
			if (_context != IntPtr.Zero)
			{
				result = VideoCapStart(_context);
			}
			return result;
		}

		/// <summary>
		/// Stop Video Capturer
		/// </summary>
		public void Stop()
		{
			if (_context == IntPtr.Zero)
			{
				return;
			}
			VideoCapStop(_context);
		}

		/// <summary>
		/// Release Video Capturer
		/// </summary>
		public void Close()
		{
			if (_context == IntPtr.Zero)
			{
				return;
			}
			VideoCapRelease(_context);
			// Clearing the handle makes a second Close, and later Start, Stop or rate changes,
			// skip the released context.
			_context = IntPtr.Zero;
		}
	}
}
