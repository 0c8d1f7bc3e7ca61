using System;
using System.Drawing;
using ESBasic;

namespace CameraCapture
{
	/// <summary>
	/// Image type of the frames a camera delivers, as the native library reports it in
	/// CameraCapacity.CameraImageType and in VideoCapInit's fault code; -1 is a format that is not usable.
	/// </summary>
	public enum CameraImageType
	{
		Unknown = -1,
		RGB24 = 0,
		MJPG = 1,
		YUY2 = 2,
		I420 = 3
	}

	/// <summary>
	/// A camera device the video capturer drives: configured for an index, size and rate, it hands each
	/// raw frame to its frame listeners between Start and Stop.
	/// </summary>
	internal interface CameraDeviceBase
	{
		void AddFrameListener(CbGeneric<IntPtr, int> handler);

		void AddErrorListener(CbGeneric<Exception> handler);

		bool IsStreamingPaused { get; }

		bool IsCaptureBlocked { get; }

		CameraImageType Configure(int index, Size size, int rate);

		void ChangeFrameRate(int rate);

		bool Start();

		void Stop();

		void Close();
	}
}
