using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using App.Platform;
using ESBasic.Loggers;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;
using SOLTADEX.Tools;
using Xunit;

namespace SOLTADEX.Tests
{
	// The media path over the native library: video codec, Speex, colour conversion, camera capture and
	// device discovery.
	public class MediaTests
	{
		private static byte[] Gradient(int width, int height)
		{
			byte[] rgba = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = (y * width + x) * 4;
					rgba[i] = (byte)(x * 255 / width);
					rgba[i + 1] = (byte)(y * 255 / height);
					rgba[i + 2] = 128;
					rgba[i + 3] = 255;
				}
			}
			return rgba;
		}

		private static byte[] Tone(int amplitude, int start, int samples)
		{
			byte[] frame = new byte[samples * 2];
			for (int i = 0; i < samples; i++)
			{
				short v = (short)(amplitude * Math.Sin(2 * Math.PI * 440 * (start + i) / 8000.0));
				BitConverter.GetBytes(v).CopyTo(frame, i * 2);
			}
			return frame;
		}

		private static double Rms(byte[] pcm)
		{
			double sum = 0;
			for (int i = 0; i + 1 < pcm.Length; i += 2)
			{
				double v = BitConverter.ToInt16(pcm, i);
				sum += v * v;
			}
			return Math.Sqrt(sum / (pcm.Length / 2));
		}

		[Fact]
		public void FrameEncodedAndDecodedComesBackAtItsSizeAndCloseToItsPixels()
		{
			Size size = new Size(320, 240);
			byte[] image = Gradient(size.Width, size.Height);
			var encoder = new FfmpegEncoding.FfmpegVideoEncoder(new EmptyAgileLogger(), false, false, GpuType._Unknown, FFMpegVCodecType.libx264, 1, size, 15, 15, 30);
			var decoder = new GpuVideoDecoding.HardwareVideoDecoder(new EmptyAgileLogger(), IntPtr.Zero, false, GpuType._Unknown, FFMpegVCodecType.libx264, 1, size);
			byte[] raised = null;
			decoder.FrameDecoded += delegate (byte[] frame) { raised = frame; };
			try
			{
				EncodedResult encoded = encoder.Encode(image, true);
				Assert.True(encoded.IsIFrame);
				Assert.True(encoded.Data.Length < image.Length / 4);
				byte[] decoded = decoder.Decode(encoded.Data, true);
				Assert.Equal(size.Width * size.Height * 4, decoded.Length);
				Assert.Same(decoded, raised);
				long diff = 0;
				for (int i = 0; i < image.Length; i += 4)
				{
					diff += Math.Abs(image[i] - decoded[i]) + Math.Abs(image[i + 1] - decoded[i + 1]) + Math.Abs(image[i + 2] - decoded[i + 2]);
				}
				Assert.True(diff / (double)(size.Width * size.Height * 3) < 6, "mean difference " + diff / (double)(size.Width * size.Height * 3));

				EncodedResult next = encoder.Encode(image, false);
				Assert.False(next.IsIFrame);
				Assert.NotNull(decoder.Decode(next.Data, true));
			}
			finally
			{
				encoder.Dispose();
				decoder.Close();
			}
			Assert.Null(encoder.Encode(image, true));
			Assert.Null(decoder.Decode(new byte[10], true));
		}

		[Fact]
		public void EncoderRefusesAnOddFrameSize()
		{
			Assert.Throws<NotSupportedException>(() => new FfmpegEncoding.FfmpegVideoEncoder(new EmptyAgileLogger(), false, false, GpuType._Unknown, FFMpegVCodecType.libx264, 1, new Size(321, 240), 15, 15, 30));
		}

		[Fact]
		public void SpeexRoundTripOfAToneKeepsItsLevel()
		{
			var encoder = new Encoding.SpeexEncoder(320, 8);
			IntPtr decoder = PlatformLocator.Platform().AllocateBuffer(8000, 160);
			try
			{
				Assert.Throws<ArgumentException>(() => encoder.Encode(new byte[100]));
				double inLevel = 0;
				double outLevel = 0;
				for (int f = 0; f < 25; f++)
				{
					byte[] pcm = Tone(8000, f * 160, 160);
					byte[] encoded = encoder.Encode(pcm);
					Assert.True(encoded.Length > 0 && encoded.Length < 80);
					byte[] decoded = new byte[320];
					PlatformLocator.Platform().FillBuffer(decoder, encoded, encoded.Length, decoded);
					if (f >= 5)
					{
						inLevel += Rms(pcm);
						outLevel += Rms(decoded);
					}
				}
				Assert.InRange(outLevel / inLevel, 0.7, 1.3);
			}
			finally
			{
				PlatformLocator.Platform().FreeBuffer(decoder);
				encoder.Dispose();
			}
			Assert.Null(encoder.Encode(new byte[320]));
		}

		[Fact]
		public void KnownColourConvertsBetweenRgbaAndYuv420pBothWays()
		{
			int w = 4, h = 2;
			byte[] rgba = new byte[w * h * 4];
			for (int i = 0; i < w * h; i++)
			{
				rgba[i * 4] = 255;
				rgba[i * 4 + 3] = 255;
			}
			byte[] yuv = new byte[w * h * 3 / 2];
			PlatformLocator.Platform().MixAudio(w, h, rgba, yuv);
			// Pure red in BT.601 limited range: Y 82, U 90, V 240.
			Assert.InRange(yuv[0], 80, 83);
			Assert.InRange(yuv[w * h], 88, 92);
			Assert.InRange(yuv[w * h + w * h / 4], 238, 241);

			byte[] back = new byte[w * h * 4];
			PlatformLocator.Platform().CopyAudioSamples(yuv, back, w, h);
			Assert.InRange(back[0], 250, 255);
			Assert.InRange(back[1], 0, 4);
			Assert.InRange(back[2], 0, 4);
			Assert.Equal(255, back[3]);
		}

		[Fact]
		public void VideoCapturerDeliversFramesOfTheAskedSizeAtTheAskedRateAndStops()
		{
			Size size = new Size(320, 240);
			var capturer = new VideoCapture.VideoCapturer(size, 20, 0, new EmptyAgileLogger());
			int frames = 0;
			int badLength = 0;
			int rgbaFrames = 0;
			capturer.Yuv420pCaptured += delegate (byte[] yuv)
			{
				Interlocked.Increment(ref frames);
				if (yuv.Length != size.Width * size.Height * 3 / 2)
				{
					Interlocked.Increment(ref badLength);
				}
			};
			capturer.OutputRGBA = true;
			capturer.VideoCaptured += delegate (byte[] rgba, bool flag)
			{
				if (rgba.Length == size.Width * size.Height * 4 && rgba[3] == 255)
				{
					Interlocked.Increment(ref rgbaFrames);
				}
			};
			try
			{
				Assert.Equal(size, capturer.VideoSizeRevised);
				capturer.StartVideo();
				Assert.True(capturer.IsVideoCapturing);
				Thread.Sleep(1000);
				capturer.StopVideo();
				int counted = frames;
				Assert.InRange(counted, 12, 26);
				Assert.Equal(0, badLength);
				Assert.True(rgbaFrames > 0);
				Thread.Sleep(200);
				Assert.Equal(counted, frames);
				Assert.False(capturer.IsVideoCapturing);
			}
			finally
			{
				capturer.Dispose();
			}
		}

		private class Sink : IAudioBufferSink
		{
			public int Captured;
			public int WrongLength;
			public int Pulled;
			public double Level;

			public void PushRawAudio(byte[] frame)
			{
				Interlocked.Increment(ref this.Captured);
				if (frame.Length != 320)
				{
					Interlocked.Increment(ref this.WrongLength);
				}
				this.Level = Rms(frame);
			}

			public byte[] PullEncodedPacket()
			{
				Interlocked.Increment(ref this.Pulled);
				return null;
			}
		}

		[Fact]
		public void AudioDeviceHandsMicrophoneFramesToTheSinkAndAsksItForSpeakerFrames()
		{
			Sink sink = new Sink();
			AudioBridge.AudioStreamBridge.SetBufferHandler(sink);
			AudioBridge.AudioStreamBridge.StartAudio();
			Assert.True(PlatformLocator.Platform().SetAudioFormat(0, 0, 8000));
			AudioDeviceState state = PlatformLocator.Platform().GetAudioState();
			Assert.True(state.IsMicrophoneValid() && state.IsSpeakerValid());
			Thread.Sleep(300);
			// Stopped as the audio engine stops it: the device, then the bridge, whose callbacks the next start binds again.
			PlatformLocator.Platform().IsHardwareAccelerated();
			AudioBridge.AudioStreamBridge.StopAudio();
			int captured = sink.Captured;
			Assert.InRange(captured, 8, 20);
			Assert.Equal(0, sink.WrongLength);
			Assert.True(sink.Pulled > 0);
			Assert.InRange(sink.Level, 50, 1000);
			Thread.Sleep(100);
			Assert.Equal(captured, sink.Captured);
		}

		[Fact]
		public void DeviceDiscoveryFindsTheCameraMicrophoneAndSpeaker()
		{
			List<CameraInformation> cameras = Camera.GetCameras();
			Assert.Single(cameras);
			Assert.Equal(0, cameras[0].Index);
			Assert.Contains(cameras[0].CameraCapabilities, c => c.VideoSize == new Size(640, 480));
			Assert.Equal(0, Camera.GetFirstValidCamera());
			int fps;
			Assert.True(Camera.Support(0, new Size(640, 480), out fps));
			Assert.True(fps > 0);
			Assert.False(Camera.Support(0, new Size(123, 45), out fps));
			Assert.False(Camera.Support(3, new Size(640, 480), out fps));
			Assert.Equal(new Size(1280, 720), Camera.MatchCameraVideoSize2(0, 2000));

			List<MicrophoneInformation> microphones = SoundDevice.GetMicrophones();
			List<SpeakerInformation> speakers = SoundDevice.GetSpeakers();
			Assert.NotEmpty(microphones);
			Assert.NotEmpty(speakers);
			Assert.False(string.IsNullOrEmpty(microphones[0].Name));
			Assert.Equal(microphones.Count, SoundDevice.GetMicrophoneCount());
			Assert.Equal(microphones[microphones.Count - 1].Index, SoundDevice.GetFirstAvailableMicrophoneIndex());
			Assert.Equal(speakers[speakers.Count - 1].Index, SoundDevice.GetFirstAvailableSpeakerIndex());
		}

		// The audio engine as the manager makes it: the microphone's encoded packages, handed to the mixer as one
		// owner's audio (as MicrophoneConnector hands on what arrives for its owner), are decoded and mixed into the
		// frames the speaker plays; once that owner is stopped, its audio is not.
		[Fact]
		public void AnOwnersAudioIsDecodedIntoTheSpeakersFramesUntilTheOwnerIsStopped()
		{
			Audio.Capture.AudioSessionManager.Create("ann", null, 8000, 1, new EmptyAgileLogger());
			try
			{
				AudioCapture.AudioConstants engine = Audio.Capture.AudioSessionManager.Instance().Session();
				Audio.Caching.AudioCacheEngine mixer = engine.GetAudioMixer();
				engine.OutputAudio = true;
				int[] loud = new int[2];
				int phase = 0;
				engine.AddEncodedAudioReadyHandler(package => mixer.QueuePage("bob", package));
				engine.AddAudioPacketReadyHandler(frame =>
				{
					short peak = 0;
					for (int i = 0; i + 1 < frame.Length; i += 2)
					{
						peak = Math.Max(peak, Math.Abs(BitConverter.ToInt16(frame, i)));
					}
					if (peak > 100)
					{
						Interlocked.Increment(ref loud[phase]);
					}
				});
				mixer.Subscribe("bob", MediaCommand.ChannelState.Play);
				Audio.Capture.AudioSessionManager.Instance().SetRunning(true);
				Assert.True(SpinWait.SpinUntil(() => loud[0] > 10 && mixer.GetLevel("bob") > 0, 10000), "loud frames played: " + loud[0]);

				mixer.Subscribe("bob", MediaCommand.ChannelState.Stop);
				mixer.Flush("bob");
				Thread.Sleep(300);
				phase = 1;
				Thread.Sleep(1000);
				Assert.Equal(0, loud[1]);
			}
			finally
			{
				Audio.Capture.AudioSessionManager.Instance().Dispose();
			}
		}

		// Two members speaking loudly at once: the mixer turns the sum down where it would pass the 16-bit
		// limit, so far fewer samples are clipped than the plain sum would clip.
		[Fact]
		public void TwoLoudVoicesMixedTogetherAreTurnedDownRatherThanClipped()
		{
			AutoGain.AutoGainProcessor mixer = new AutoGain.AutoGainProcessor();
			int clipped = 0;
			int overLimit = 0;
			for (int f = 0; f < 20; f++)
			{
				byte[] voice = Tone(20000, f * 160, 160);
				byte[] mixed = mixer.Mix(new List<byte[]> { voice, voice });
				for (int i = 0; f >= 10 && i < mixed.Length; i += 2)
				{
					if (Math.Abs((int)BitConverter.ToInt16(mixed, i)) >= 32767)
					{
						clipped++;
					}
					if (Math.Abs(2 * BitConverter.ToInt16(voice, i)) > 32767)
					{
						overLimit++;
					}
				}
			}
			Assert.True(clipped < overLimit / 2, clipped + " of " + overLimit + " samples over the limit clipped");
		}
	}
}
