using System;
using System.Drawing;
using App.Platform;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;

namespace GpuVideoDecoding
{
	/// <summary>
	/// H.264 decoder of one frame size over the native media library: each frame comes back as RGBA32 at that
	/// size, returned and raised through FrameDecoded. The pictures are not rendered on the GPU.
	/// </summary>
	internal class HardwareVideoDecoder : IVideoDecoder
	{
		private IAgileLogger logger;
		private Size frameSize;
		private bool gpuDecode;
		private IntPtr handle;
		private object locker = new object();

		public event CbGeneric<byte[]> FrameDecoded;

		public HardwareVideoDecoder(IAgileLogger logger, IntPtr outputHwnd, bool gpu, GpuType gpuType, FFMpegVCodecType codecType, int threadCount, Size frameSize)
		{
			this.logger = logger;
			this.frameSize = frameSize;
			this.gpuDecode = gpu;
			if (gpu)
			{
				this.handle = PlatformLocator.Platform().CreateGpuEncoder(gpuType, frameSize.Width, frameSize.Height, 0, 32, false, true);
			}
			else
			{
				this.handle = PlatformLocator.Platform().CreateDecoder(frameSize.Width, frameSize.Height, 0, 32, false, false);
			}
			if (this.handle == IntPtr.Zero)
			{
				throw new NotSupportedException(string.Format("{0} decoder can't open for {1}x{2}.", codecType, frameSize.Width, frameSize.Height));
			}
		}

		public bool GpuRendering
		{
			get { return false; }
		}

		public bool GpuDecode
		{
			get { return this.gpuDecode; }
		}

		/// <summary>
		/// Null when the data gives no picture (yet) or the decoder is closed.
		/// </summary>
		public byte[] Decode(byte[] dataBuffer, bool copyDataFromGPU)
		{
			byte[] image;
			lock (this.locker)
			{
				if (this.handle == IntPtr.Zero)
				{
					return null;
				}
				image = new byte[this.frameSize.Width * this.frameSize.Height * 4];
				int length = image.Length;
				if (!PlatformLocator.Platform().DecodeBuffer(this.handle, dataBuffer, dataBuffer.Length, image, ref length))
				{
					return null;
				}
			}
			this.FrameDecoded?.Invoke(image);
			return image;
		}

		public void ChangeRenderRegion(int x, int y, int w, int h)
		{
		}

		public void ChangeDxva2HWND(IntPtr hwnd)
		{
		}

		public void RenderOnUIRefreshed()
		{
		}

		public void Close()
		{
			lock (this.locker)
			{
				if (this.handle != IntPtr.Zero)
				{
					PlatformLocator.Platform().DestroyDecoder(this.handle);
					this.handle = IntPtr.Zero;
				}
			}
		}
	}
}
