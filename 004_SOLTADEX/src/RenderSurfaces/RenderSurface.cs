using System;
using System.Drawing;
using App.Platform;

namespace RenderSurfaces
{
	/// <summary>
	/// MJPEG decoding session of one frame size over the native media library: each camera frame comes out
	/// as RGBA32 and YUV420P at that size.
	/// </summary>
	internal class RenderSurface
	{
		private IntPtr handle;

		public RenderSurface(Size size)
		{
			this.handle = PlatformLocator.Platform().CreateEncoderSession(size.Width, size.Height, false, false);
		}

		/// <summary>
		/// Decodes one JPEG picture; a null rgba skips that output. False when it gives no picture.
		/// </summary>
		public bool RenderFrame(byte[] jpeg, bool requireKeyFrame, byte[] rgba, byte[] yuv420p)
		{
			if (this.handle == IntPtr.Zero)
			{
				return false;
			}
			return PlatformLocator.Platform().EncodeWithParams(this.handle, jpeg, jpeg.Length, requireKeyFrame, rgba, yuv420p);
		}

		public void Release()
		{
			if (this.handle != IntPtr.Zero)
			{
				PlatformLocator.Platform().ReleaseHandle(this.handle);
				this.handle = IntPtr.Zero;
			}
		}
	}
}
