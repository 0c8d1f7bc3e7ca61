using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Loggers;
using App.Spectrum;
using PropertySerialization;
using GG6YdED6eTRNc8dLQfl;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.Core;
using Localization;
using SOLTADEX.Passive;
using x8ET6MpyTpMmF9XmDf8;
using ESBasic.ObjectManagement;
using q8ZymBDWbGRqf0xqCHp;
using nF2WGhD29T4ZnuLG5gB;
using FkFL1TDMMFeOgMQdahb;


namespace AudioCapture
{
	internal class AudioCaptureService : IDisposable, IAudioChannel
	{
		private int encodedFramesPerPackage;
		private IAudioCapturerFactory audioCapturerFactory;
		private IAudioCapturer audioCapturer;
		private IAgileLogger logger;
		private bool started;
		private int sampleRate;
		private int frameSize;
		private q8ZymBDWbGRqf0xqCHp.AudioMixer audioMixer;
		private FkFL1TDMMFeOgMQdahb.AudioEncoder audioEncoder;
		internal static byte[] pcmBuffer;
		private CbGeneric<byte[]> encodedFrameHandlers;
		private CbGeneric<byte[]> rawFrameHandlers;
		private CbGeneric<byte[]> mixedFrameHandlers;
		private CbGeneric<byte[]> inputFrameHandlers;
		private CbGeneric<string, int> volumeChangedHandlers;
		private CbGeneric<List<UserDecibel>> decibelsHandlers;
		private byte[] lastInputFrame;
		private string currentUserId;
		private int decibelReportCounter;
		private CircleQueue<byte[]> captureQueue;
		private List<byte[]> frameBatch;
		private BatchQueue<byte> playbackQueue;
		private bool mute;
		private int speakerIndex;
		private int microphoneDeviceIndex;
		private AudioInputMode inputMode;
		private float volume;
		private bool outputAudio;
		private bool disposed;
		private bool deviceCheckResult;
		private DateTime deviceCheckTime;
		private bool speakerValid;
		private object syncLocker;

		public bool Mute
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mute; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				mute = value;
			}
		}

		public int SpeakerIndex
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return speakerIndex; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Changing the device restarts capture so the new index is used; errors are
				// logged, not thrown, because a property setter is the caller.
				try
				{
					if (value == speakerIndex)
					{
						return;
					}

					speakerIndex = value;
					SetDeviceCheckResult(true);

					if (started)
					{
						StopCapture();
						StartCapture();
					}
				}
				catch (Exception exception)
				{
					logger.Log(exception, ResourceCipher.ReadEmbeddedString(15926), ErrorLevel.High);
				}
			}
		}

		public int MicrophoneDeviceIndex
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return microphoneDeviceIndex; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				try
				{
					if (value == microphoneDeviceIndex)
					{
						return;
					}

					microphoneDeviceIndex = value;
					SetDeviceCheckResult(true);

					if (started)
					{
						StopCapture();
						StartCapture();
					}
				}
				catch (Exception exception)
				{
					logger.Log(exception, ResourceCipher.ReadEmbeddedString(15986), ErrorLevel.High);
				}
			}
		}

		public AudioInputMode GetInputMode()
		{
			return inputMode;
		}

		public void SetInputMode(AudioInputMode mode)
		{
			if (mode == inputMode)
			{
				return;
			}

			inputMode = mode;

			// Restart is needed because the capturer is chosen only in StartCapture.
			if (started)
			{
				StopCapture();
				StartCapture();
			}
		}

		public float GetVolume()
		{
			return volume;
		}

		public void SetVolume(float newVolume)
		{
			volume = newVolume;
			// Only volume-controlled capturers take the new volume live; others get it on the next
			// start.
			if (audioCapturer is VolumeControlledCapturer volumeCapturer)
			{
				volumeCapturer.ATXP3yKeaw(newVolume);
			}
		}

		public bool OutputAudio
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return outputAudio; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				outputAudio = value;
			}
		}

		public bool IsDisposed()
		{
			return disposed;
		}

		/// <summary>
		/// A failed device check counts as a fault only for 10 seconds; after that it reports
		/// healthy again so the caller may retry.
		/// </summary>
		public bool IsMicrophoneFaulted()
		{
			bool result;

			if (!deviceCheckResult)
			{
				if ((DateTime.Now - deviceCheckTime).TotalSeconds > 10.0D)
				{
					deviceCheckResult = true;
				}
			}

			result = deviceCheckResult;

			return result;
		}

		private void SetDeviceCheckResult(bool result)
		{
			deviceCheckResult = result;
			deviceCheckTime = DateTime.Now;
		}

		public bool IsSpeakerValid()
		{
			return speakerValid;
		}

		public void StartCapture()
		{
			lock (syncLocker)
			{
				if (disposed)
				{
					return;
				}

				if (SOLTADEX.Passive.AdvancedOptions.GetInstance().DontUseAudioDevice)
				{
					return;
				}

				if (started)
				{
					return;
				}

				SetDeviceCheckResult(true);

				bool processingReady = App.Platform.PlatformLocator.Platform().ApplyFlags(SOLTADEX.Passive.AdvancedOptions.GetInstance().UseAEC4Audio, SOLTADEX.Passive.AdvancedOptions.GetInstance().UseNS4Audio, SOLTADEX.Passive.AdvancedOptions.GetInstance().UseAGC4Audio, SOLTADEX.Passive.AdvancedOptions.GetInstance().UseAEQ4Audio);
				if (!processingReady)
				{
					SetDeviceCheckResult(false);
					throw new Exception(ResourceCipher.ReadEmbeddedString(16064));
				}

				bool devicesOpened = App.Platform.PlatformLocator.Platform().SetAudioFormat(microphoneDeviceIndex, speakerIndex, (uint)sampleRate);
				if (!devicesOpened)
				{
					SetDeviceCheckResult(false);
					throw new Exception(ResourceCipher.ReadEmbeddedString(16122));
				}

				AudioDeviceState deviceState = App.Platform.PlatformLocator.Platform().GetAudioState();
				if (!deviceState.IsSpeakerValid() && !deviceState.IsMicrophoneValid())
				{
					SetDeviceCheckResult(false);
					throw new Exception(ResourceCipher.ReadEmbeddedString(16178));
				}

				SetDeviceCheckResult(deviceState.IsMicrophoneValid());
				speakerValid = deviceState.IsSpeakerValid();

				// Modes not matched below leave audioCapturer null, and then frames must arrive
				// through PushInput.
				if (inputMode == AudioInputMode.OnlyExtendAudioCapturer)
				{
					audioCapturer = audioCapturerFactory.CreateAudioCapturer(microphoneDeviceIndex);
				}

				if (inputMode == AudioInputMode.OnlyMicrophone && microphoneDeviceIndex == -1)
				{
					audioCapturer = new x8ET6MpyTpMmF9XmDf8.SilentAudioCapturer();
				}

				if (inputMode == AudioInputMode.BothSoundcardAndMicrophone)
				{
					audioCapturer = new GG6YdED6eTRNc8dLQfl.VolumeControlledCapturer(this, new x8ET6MpyTpMmF9XmDf8.SilentAudioCapturer(), volume);
				}

				if (inputMode == AudioInputMode.BothExtendAndMicrophone)
				{
					IAudioCapturer extendCapturer = audioCapturerFactory.CreateAudioCapturer(microphoneDeviceIndex);
					if (extendCapturer != null)
					{
						// Encoded data cannot be volume-adjusted and mixed with the microphone, so
						// this combination is refused.
						if (extendCapturer.IsEncodedAudioData)
						{
							throw new Exception(ResourceCipher.ReadEmbeddedString(16238));
						}

						audioCapturer = new GG6YdED6eTRNc8dLQfl.VolumeControlledCapturer(this, extendCapturer, volume);
					}
				}

				if (audioCapturer != null)
				{
					audioCapturer.AudioCaptured += new CbGeneric<byte[]>(OnAudioCaptured);
					audioCapturer.StartAudio();
				}

				// Read at each start so a changed package size takes effect on restart.
				encodedFramesPerPackage = SOLTADEX.Passive.AdvancedOptions.GetInstance().EncodedAudioFrameCountInPackage;
				started = true;
			}
		}

		private void OnAudioCaptured(byte[] frame)
		{
			if (encodedFrameHandlers != null)
			{
				captureQueue.Enqueue(frame);
			}
			else
			{
				if (rawFrameHandlers != null)
				{
					captureQueue.Enqueue(frame);
				}
			}
		}

		public void StopCapture()
		{
			lock (syncLocker)
			{
				if (SOLTADEX.Passive.AdvancedOptions.GetInstance().DontUseAudioDevice)
				{
					return;
				}

				if (disposed || !started)
				{
					return;
				}

				// Devices are released before the capturer is disposed, and speaker validity is
				// cleared until the next start.
				App.Platform.PlatformLocator.Platform().IsHardwareAccelerated();

				speakerValid = false;

				if (audioCapturer != null)
				{
					audioCapturer.StopAudio();
					audioCapturer.Dispose();
					audioCapturer = null;
				}

				started = false;
			}
		}

		/// <summary>
		/// Runs StopCapture on a new thread so the caller is not blocked by the lock or device
		/// shutdown; the started check here is unlocked and only a shortcut.
		/// </summary>
		public void StopCaptureAsync()
		{
			if (disposed || !started)
			{
				return;
			}

			Thread stopThread = new Thread(new ThreadStart(StopCapture));
			stopThread.Start();
		}

		public void Dispose()
		{
			// StopCapture runs before the mixer and encoder are disposed so no capture callback
			// uses them afterwards.
			lock (syncLocker)
			{
				StopCapture();

				audioMixer.Dispose();

				audioEncoder.Dispose();

				disposed = true;
			}
		}

		/// <summary>
		/// Lock-free add: retries until no other thread swapped the delegate between the read and
		/// the CompareExchange, so concurrent add/remove calls never lose a handler.
		/// </summary>
		private static void CombineHandler<T>(ref T handlers, T handler) where T : class
		{
			T current = handlers;
			T previous;
			do
			{
				previous = current;
				T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)handler);
				current = Interlocked.CompareExchange(ref handlers, combined, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Lock-free removal, same retry rule as CombineHandler; removing a handler that was never
		/// added leaves the list unchanged.
		/// </summary>
		private static void RemoveHandler<T>(ref T handlers, T handler) where T : class
		{
			T current = handlers;
			T previous;
			do
			{
				previous = current;
				T remaining = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)handler);
				current = Interlocked.CompareExchange(ref handlers, remaining, previous);
			}
			while ((object)current != (object)previous);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddEncodedFrameHandler(CbGeneric<byte[]> handler)
		{
			CombineHandler(ref encodedFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveEncodedFrameHandler(CbGeneric<byte[]> handler)
		{
			RemoveHandler(ref encodedFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void AddRawFrameHandler(CbGeneric<byte[]> handler)
		{
			CombineHandler(ref rawFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RemoveRawFrameHandler(CbGeneric<byte[]> handler)
		{
			RemoveHandler(ref rawFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddMixedFrameHandler(CbGeneric<byte[]> handler)
		{
			CombineHandler(ref mixedFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveMixedFrameHandler(CbGeneric<byte[]> handler)
		{
			RemoveHandler(ref mixedFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddInputFrameHandler(CbGeneric<byte[]> handler)
		{
			CombineHandler(ref inputFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveInputFrameHandler(CbGeneric<byte[]> handler)
		{
			RemoveHandler(ref inputFrameHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddVolumeChangedHandler(CbGeneric<string, int> handler)
		{
			CombineHandler(ref volumeChangedHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveVolumeChangedHandler(CbGeneric<string, int> handler)
		{
			RemoveHandler(ref volumeChangedHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddDecibelsHandler(CbGeneric<List<UserDecibel>> handler)
		{
			CombineHandler(ref decibelsHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveDecibelsHandler(CbGeneric<List<UserDecibel>> handler)
		{
			RemoveHandler(ref decibelsHandlers, handler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReportDecibels(UserDecibel loudest, List<UserDecibel> decibels)
		{
			if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.All)
			{
				return;
			}

			++decibelReportCounter;
			if (decibelReportCounter < 20)
			{
				return;
			}

			decibelReportCounter = 0;

			string userId = loudest == null ? null : loudest.UserID;
			int decibel = loudest == null ? 0 : loudest.Decibel;

			if(SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DeviceIsWorking(SOLTADEX.MultimediaDeviceType.Microphone) && SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().OutputAudio)
			{
				int ownDecibel = App.Spectrum.SpectrumAnalyzer.ComputeSpectrumPeak(lastInputFrame);
				// The local user is listed only when the peak is above zero, but still replaces
				// the loudest remote speaker when louder.
				if(ownDecibel > 0)
				{
					decibels.Add(new UserDecibel() { UserID = currentUserId, Decibel = ownDecibel });
				}

				if(ownDecibel > decibel)
				{
					userId = currentUserId;
					decibel = ownDecibel;
				}
			}
			
			// Handlers run on the thread pool so slow subscribers cannot stall the playback read;
			// decibel handlers fire only when volume handlers exist.
			if (volumeChangedHandlers != null)
			{
				Task.Run(delegate
				{
					volumeChangedHandlers(userId, decibel);
					decibelsHandlers?.Invoke(decibels);
				});
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessCaptureQueue()
		{
			try
			{
				while(!disposed)
				{
					byte[] frame = captureQueue.Dequeue();

					if(frame == null)
					{
						if(!started && frameBatch.Count > 0)
						{
							frameBatch.Clear();
						}

						Thread.Sleep(20);
						continue;
					}

					// Capturers that already deliver encoded data skip the encoder; raw frame
					// handlers only see frames this service encoded itself.
					byte[] encoded = null;
					if(audioCapturer != null && audioCapturer.IsEncodedAudioData)
					{
						encoded = frame;
					}
					else
					{
						encoded = audioEncoder.Encode(frame);
						if(encoded != null && rawFrameHandlers != null)
						{
							rawFrameHandlers(encoded);
						}
					}

					// The encoder may return null, for example while it buffers input; such frames
					// are skipped and do not count toward a package.
					if(encoded == null)
					{
						continue;
					}

					frameBatch.Add(encoded);

					// A package is sent every encodedFramesPerPackage encoded frames, e.g. 5
					// frames of 20 ms each give one 100 ms package. The batch is cleared even when
					// output is off, so muted periods are discarded rather than sent late.
					if(frameBatch.Count >= encodedFramesPerPackage)
					{
						byte[] package = PropertySerialization.Serializer.GetInstance().Serialize<AudioFrameBufferContract>(new AudioFrameBufferContract(frameBatch));
						frameBatch.Clear();

						if(outputAudio && encodedFrameHandlers != null)
						{
							encodedFrameHandlers(package);
						}
					}
				}
			}
			catch(Exception exception)
			{
				logger.Log(exception, ResourceCipher.ReadEmbeddedString(15768), ErrorLevel.High);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void PushInput(byte[] frame)
		{
			try
			{
				lastInputFrame = frame;

				if(inputFrameHandlers != null)
				{
					inputFrameHandlers(frame);
				}

				if(audioCapturer != null)
				{
					return;
				}

				if (encodedFrameHandlers == null && rawFrameHandlers == null)
				{
					return;
				}

				captureQueue.Enqueue(frame);
			}
			catch(Exception exception)
			{
				logger.Log(exception, ResourceCipher.ReadEmbeddedString(15832), ErrorLevel.High);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] ReadFrame()
		{
			try
			{
				UserDecibel loudest = null;
				List<UserDecibel> decibels = null;

				// While muted the mixer is still drained so speaker levels keep updating and
				// incoming audio does not pile up.
				if(mute)
				{
					audioMixer.QpoPjbPxJ8(out loudest, out decibels);
					ReportDecibels(loudest, decibels);
					return null;
				}

				if(playbackQueue.Count < frameSize)
				{
					byte[] mixed = audioMixer.QpoPjbPxJ8(out loudest, out decibels);
					ReportDecibels(loudest, decibels);

					if(mixed == null)
					{
						return null;
					}

					playbackQueue.Enqueue(mixed);
				}

				byte[] frame = playbackQueue.Dequeue(frameSize);

				if(frame != null && mixedFrameHandlers != null)
				{
					mixedFrameHandlers(frame);
				}

				return frame;
			}
			catch(Exception exception)
			{
				logger.Log(exception, ResourceCipher.ReadEmbeddedString(15878), ErrorLevel.High);
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CopyPcmBuffer(IntPtr destination, ref int length)
		{
			length = frameSize;
			Marshal.Copy(pcmBuffer, 0, destination, length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public q8ZymBDWbGRqf0xqCHp.AudioMixer GetAudioMixer() => audioMixer;
    }
}
