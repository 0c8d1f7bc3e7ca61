using System;
using System.Drawing;
using App.Platform;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;

namespace FfmpegEncoding
{
	/// <summary>
	/// H.264 encoder of one frame size over the native media library: RGBA32 or YUV420P frames in, Annex B
	/// frames out, as the return value and through FrameEncoded.
	/// </summary>
	internal class FfmpegVideoEncoder : IVideoEncoder, IDisposable
	{
		private IAgileLogger logger;
		private FFMpegVCodecType codecType;
		private Size frameSize;
		private int fps;
		private IntPtr handle;
		private byte[] output;
		private object locker = new object();

		public event CbGeneric<EncodedResult> FrameEncoded;

		public FfmpegVideoEncoder(IAgileLogger logger, bool yuv444First, bool gpu, GpuType gpuType, FFMpegVCodecType codecType, int threadCount, Size frameSize, int srcFps, int targetFps, int keyInterval)
		{
			this.logger = logger;
			this.codecType = codecType;
			this.frameSize = frameSize;
			this.fps = srcFps > 0 ? srcFps : targetFps;
			// Bit rate 0 leaves the rate to the codec's own quality setting.
			if (gpu)
			{
				this.handle = PlatformLocator.Platform().CreateGpuEncoderWithOptions(false, gpuType, frameSize.Width, frameSize.Height, 32, this.fps, 0, 0, keyInterval, false, false);
			}
			else
			{
				this.handle = PlatformLocator.Platform().CreateEncoder(frameSize.Width, frameSize.Height, 32, this.fps, 0, 0, keyInterval, false, false);
			}
			if (this.handle == IntPtr.Zero)
			{
				throw new NotSupportedException(string.Format("{0} encoder can't open for {1}x{2}.", codecType, frameSize.Width, frameSize.Height));
			}
			this.output = new byte[frameSize.Width * frameSize.Height * 4];
		}

		public int QuantCoef { get; set; }

		public EncodedResult Encode(byte[] imageBuff, bool forceIFrame)
		{
			return this.EncodeFrame(imageBuff, forceIFrame, false);
		}

		public EncodedResult EncodeYuv420p(byte[] yuv, bool forceIFrame)
		{
			return this.EncodeFrame(yuv, forceIFrame, true);
		}

		private EncodedResult EncodeFrame(byte[] image, bool forceIFrame, bool yuv420p)
		{
			EncodedResult result;
			lock (this.locker)
			{
				if (this.handle == IntPtr.Zero)
				{
					return null;
				}
				int length = this.output.Length;
				// The bridge names VideoEncodeRGBA32 EncodeFrame and VideoEncodeYUV420P DecodeFrame.
				bool done = yuv420p ? PlatformLocator.Platform().DecodeFrame(this.handle, image, this.fps, forceIFrame, this.output, ref length)
					: PlatformLocator.Platform().EncodeFrame(this.handle, image, this.fps, forceIFrame, this.output, ref length);
				if (!done || length <= 0)
				{
					return null;
				}
				byte[] data = new byte[length];
				Buffer.BlockCopy(this.output, 0, data, 0, length);
				result = new EncodedResult(data, HasIdrSlice(data));
			}
			this.FrameEncoded?.Invoke(result);
			return result;
		}

		/// <summary>
		/// An Annex B frame is a key frame when one of its NAL units is an IDR slice (type 5).
		/// </summary>
		private static bool HasIdrSlice(byte[] data)
		{
			for (int i = 0; i + 3 < data.Length; i++)
			{
				if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1 && (data[i + 3] & 0x1F) == 5)
				{
					return true;
				}
			}
			return false;
		}

		public void Dispose()
		{
			lock (this.locker)
			{
				if (this.handle != IntPtr.Zero)
				{
					PlatformLocator.Platform().DestroyEncoder(this.handle);
					this.handle = IntPtr.Zero;
				}
			}
		}
	}
}
