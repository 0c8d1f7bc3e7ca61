using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ESBasic;
using SOLTADEX.Linux;

namespace CameraCapture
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

		public CameraCapacityReader()
		{
			_onFetch = OnFetchRgba;
		}

		public void AddFrameListener(CbGeneric<IntPtr, int> handler)
		{
			FrameCaptured += handler;
		}

		public void AddErrorListener(CbGeneric<Exception> handler)
		{
			ErrorRaised += handler;
		}

		public bool IsStreamingPaused
		{
			get { return false; }
		}

		public bool IsCaptureBlocked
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
		public CameraImageType Configure(int index, Size size, int rate)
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
