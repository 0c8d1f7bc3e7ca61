namespace AudioCapture
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Audio.Caching;
    using AudioCapture.Buffered;
    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement;
    using App.Platform;
    using SOLTADEX;
    using SOLTADEX.Passive;
    using SOLTADEX.Passive.Audio;
    using SOLTADEX.Passive.Core;
    using Resources;
    using PropertySerialization;
    using SpectrumAnalysis;

    /// <summary>
    /// 采集麦克风音频并编码打包，同时混合接收到的音频用于播放
    /// </summary>
    internal class AudioConstants : IDisposable, IAudioBufferSink
    {
        private int encodedFrameCountInPackage;
        private IAudioCapturerFactory audioCapturerAbstractFactory;
        private IAudioCapturer audioCapturer;
        private IAgileLogger logger;
        private bool isAudioStarted;
        private int audioSampleRate;
        private int playFrameLength;
        private AudioCacheEngine audioCacheEngine;
        private Codecs.AudioEncoder audioEncoder;
        /// <summary>
        /// Buffer2Intptr copies from this shared static buffer, so all instances share it.
        /// </summary>
        internal static byte[] pcmSamples;
        private CbGeneric<byte[]> encodedAudioReady;
        private CbGeneric<byte[]> rawAudioCaptured;
        private CbGeneric<byte[]> audioPacketReady;
        private CbGeneric<byte[]> audioDataReceived;
        private CbGeneric<string, int> userDecibelChanged;
        private CbGeneric<System.Collections.Generic.List<UserDecibel>> decibelListReady;
        private byte[] lastCapturedAudioFrame;
        private string myUserID;
        private int audioPackageIntervalCount;
        private CircleQueue<byte[]> audioFrameQueueForEncode;
        private System.Collections.Generic.List<byte[]> audioFramesForEncode;
        private BatchQueue<byte> batchQueueForPlayer;
        private bool mute;
        private int speakerIndex;
        private int microphoneDeviceIndex;
        private AudioInputMode audioInputMode;
        private float micGain;
        private bool outputAudio;
        private bool isDisposed;
        private bool isMicrophoneWorking;// 麦克风是否正常工作
        private DateTime dtMicrophoneWorkingUpdate;
        private bool isSpeakerValid;
        private object lockObj;

        /// <summary>
        /// Marks a lost frame in a channel's queue; the mixer leaves it out by reference.
        /// </summary>
        internal static readonly byte[] EmptyFrame = new byte[0];

        /// <summary>
        /// Creates the engine for the local user: the encoder and the mixer at sampleRate, 20 ms
        /// frames of 16-bit PCM, the encode thread, and the audio device's frames routed here.
        /// </summary>
        public AudioConstants(string userID, IAudioCapturerFactory audioCapturerFactory, int sampleRate, int channels, IAgileLogger logger)
        {
            this.myUserID = userID;
            this.audioCapturerAbstractFactory = audioCapturerFactory;
            this.audioSampleRate = sampleRate;
            this.playFrameLength = sampleRate / 50 * 2;
            pcmSamples = new byte[this.playFrameLength];
            this.logger = logger;
            this.lockObj = new object();
            this.micGain = 1f;
            this.audioCacheEngine = new AudioCacheEngine();
            this.audioEncoder = Audio.Codecs.AudioCodecFactory.CreateEncoder(sampleRate, channels);
            this.audioFrameQueueForEncode = new CircleQueue<byte[]>(100);
            this.audioFramesForEncode = new System.Collections.Generic.List<byte[]>();
            this.batchQueueForPlayer = new BatchQueue<byte>();
            AudioBridge.AudioStreamBridge.SetBufferHandler(this);
            new Thread(this.EncodeLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Adds a handler for encoded audio packets.
        /// </summary>
        public void AddEncodedAudioReadyHandler(CbGeneric<byte[]> handler)
        {
            encodedAudioReady = (CbGeneric<byte[]>) Delegate.Combine(encodedAudioReady, handler);
        }

        public void RemoveEncodedAudioReadyHandler(CbGeneric<byte[]> handler)
        {
            encodedAudioReady = (CbGeneric<byte[]>) Delegate.Remove(encodedAudioReady, handler);
        }

        internal void AddRawAudioCapturedHandler(CbGeneric<byte[]> handler)
        {
            rawAudioCaptured = (CbGeneric<byte[]>) Delegate.Combine(rawAudioCaptured, handler);
        }

        internal void RemoveRawAudioCapturedHandler(CbGeneric<byte[]> handler)
        {
            rawAudioCaptured = (CbGeneric<byte[]>) Delegate.Remove(rawAudioCaptured, handler);
        }

        /// <summary>
        /// Adds a handler for frames taken out for playing.
        /// </summary>
        public void AddAudioPacketReadyHandler(CbGeneric<byte[]> handler)
        {
            audioPacketReady = (CbGeneric<byte[]>) Delegate.Combine(audioPacketReady, handler);
        }

        public void RemoveAudioPacketReadyHandler(CbGeneric<byte[]> handler)
        {
            audioPacketReady = (CbGeneric<byte[]>) Delegate.Remove(audioPacketReady, handler);
        }

        public void AddAudioDataReceivedHandler(CbGeneric<byte[]> handler)
        {
            audioDataReceived = (CbGeneric<byte[]>) Delegate.Combine(audioDataReceived, handler);
        }

        public void RemoveAudioDataReceivedHandler(CbGeneric<byte[]> handler)
        {
            audioDataReceived = (CbGeneric<byte[]>) Delegate.Remove(audioDataReceived, handler);
        }

        /// <summary>
        /// 音量改变事件
        /// 参数一：当前说话人名称
        /// 参数二：当前说话人音量
        /// </summary>
        public void AddUserDecibelChangedHandler(CbGeneric<string, int> handler)
        {
            userDecibelChanged = (CbGeneric<string, int>) Delegate.Combine(userDecibelChanged, handler);
        }

        public void RemoveUserDecibelChangedHandler(CbGeneric<string, int> handler)
        {
            userDecibelChanged = (CbGeneric<string, int>) Delegate.Remove(userDecibelChanged, handler);
        }

        /// <summary>
        /// 其他用户音量改变事件
        /// </summary>
        public void AddDecibelListReadyHandler(CbGeneric<System.Collections.Generic.List<UserDecibel>> handler)
        {
            decibelListReady = (CbGeneric<System.Collections.Generic.List<UserDecibel>>) Delegate.Combine(
                decibelListReady, handler);
        }

        public void RemoveDecibelListReadyHandler(CbGeneric<System.Collections.Generic.List<UserDecibel>> handler)
        {
            decibelListReady = (CbGeneric<System.Collections.Generic.List<UserDecibel>>) Delegate.Remove(
                decibelListReady, handler);
        }

        private void RaiseVolumeChangedEvents(UserDecibel maxUser, System.Collections.Generic.List<UserDecibel> others)
        {
            // The All mixing strategy produces no volume events.
            if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.All)
            {
                return;
            }

            // Volume is reported once every 20 mixes. The counter only advances when a frame is
            // actually mixed, so a full player queue delays reports.
            this.audioPackageIntervalCount++;
            if (this.audioPackageIntervalCount < 20)
            {
                return;
            }

            this.audioPackageIntervalCount = 0;

            // With no loudest remote user, the name is null and the level is 0.
            var maxName = maxUser?.UserID;
            var maxV = maxUser == null ? 0 : maxUser.Decibel;

            #region 推送自己的声音大小

            // This user's level is added only when the microphone works and audio is being sent.
            if (MultimediaManagerFactory.GetSingleton().DeviceIsWorking(MultimediaDeviceType.Microphone) &&
                MultimediaManagerFactory.GetSingleton().OutputAudio)
            {
                var maxVolumeMcp = DecibelMeter.ComputeAverageLevel(this.lastCapturedAudioFrame);

                // A silent level is left out of the list.
                if (maxVolumeMcp > 0)
                {
                    var v = new UserDecibel
                    {
                        UserID = this.myUserID,
                        Decibel = maxVolumeMcp
                    };
                    others.Add(v);
                }

                // This user replaces the loudest remote user only when strictly louder. On a tie
                // the remote user is kept.
                if (maxVolumeMcp > maxV)
                {
                    maxName = this.myUserID;
                    maxV = maxVolumeMcp;
                }
            }

            #endregion

            // With no userDecibelChanged handler, decibelListReady never fires, even if it has
            // handlers.
            if (this.userDecibelChanged == null)
            {
                return;
            }

            // Handlers run on the thread pool so that the mixing call is not held up. They receive
            // the same list that MixFrames produced, with this user appended.
            Task.Run(() =>
            {
                this.userDecibelChanged?.Invoke(maxName, maxV);
                this.decibelListReady?.Invoke(others);
            });
        }

        /// <summary>
        /// 编码线程：把采集到的帧编码，凑够一包后序列化并推送
        /// </summary>
        private void EncodeLoop()
        {
            try
            {
                while (!this.isDisposed)
                {
                    // A null result is treated as an empty queue.
                    byte[] frame = this.audioFrameQueueForEncode.Dequeue();
                    if (frame == null)
                    {
                        // When capture has stopped, a partly filled package is dropped so its
                        // frames are not joined with frames from the next session.
                        if (!this.isAudioStarted && this.audioFramesForEncode.Count > 0)
                        {
                            this.audioFramesForEncode.Clear();
                        }

                        // Polls every 20 ms while the queue is empty.
                        Thread.Sleep(20);
                        continue;
                    }

                    byte[] encoded;
                    // Capturers that deliver encoded data bypass the encoder. rawAudioCaptured
                    // then gets nothing, because it only receives this encoder's output.
                    if (this.audioCapturer != null && this.audioCapturer.IsEncodedAudioData)
                    {
                        encoded = frame;
                    }
                    else
                    {
                        encoded = this.audioEncoder.Encode(frame);
                        if (encoded != null)
                        {
                            this.rawAudioCaptured?.Invoke(encoded);
                        }
                    }

                    // A null encoder result does not count toward the package.
                    if (encoded == null)
                    {
                        continue;
                    }

                    this.audioFramesForEncode.Add(encoded);
                    // Frames collect until the package size is reached. With a size of 5, every
                    // fifth encoded frame sends a package. A size of 0 or less sends one package
                    // per frame.
                    if (this.audioFramesForEncode.Count < this.encodedFrameCountInPackage)
                    {
                        continue;
                    }

                    byte[] package = Serializer.GetInstance().Serialize<AudioFrameBufferContract>(
                        new AudioFrameBufferContract(this.audioFramesForEncode));
                    // Serialize before Clear, because the contract is built on this same list.
                    this.audioFramesForEncode.Clear();

                    // With output off, packages are still built and dropped, so the package
                    // boundary keeps moving.
                    if (this.outputAudio)
                    {
                        this.encodedAudioReady?.Invoke(package);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the encode loop for good, because the catch is outside the
                // while loop.
                this.logger.Log(ex, MethodInfo.GetCurrentMethod().Name, ErrorLevel.High);
            }
        }

        /// <summary>
        /// Called when raw audio frame captured from microphone.
        /// </summary>
        public void PushRawAudio(byte[] rawAudioFrame)
        {
            try
            {
                // Kept for the level computed in RaiseVolumeChangedEvents, even when the frame is
                // not queued for encoding.
                this.lastCapturedAudioFrame = rawAudioFrame;

                this.audioDataReceived?.Invoke(rawAudioFrame);

                // While a capturer is active, its own frames feed encoding through
                // OnAudioCaptured. Pushed frames then only update the level meter and
                // audioDataReceived.
                if (this.audioCapturer != null)
                {
                    return;
                }

                // Without encoded or raw handlers, frames are not queued, so the encoder stays
                // idle.
                if (this.encodedAudioReady == null && this.rawAudioCaptured == null)
                {
                    return;
                }

                this.audioFrameQueueForEncode.Enqueue(rawAudioFrame);
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, MethodInfo.GetCurrentMethod().Name, ErrorLevel.High);
            }
        }

        /// <summary>
        /// 取出一帧用于播放
        /// </summary>
        public byte[] PullEncodedPacket()
        {
            UserDecibel maxUser = null;
            System.Collections.Generic.List<UserDecibel> others = null;
            try
            {
                // While muted, frames are still mixed so volume levels keep being reported, but
                // nothing is returned for playback.
                if (this.mute)
                {
                    this.audioCacheEngine.MixFrames(out maxUser, out others);
                    this.RaiseVolumeChangedEvents(maxUser, others);
                    return null;
                }

                // At most one mixed frame is added per call. If the queue is still short, Dequeue
                // decides what is returned.
                if (this.batchQueueForPlayer.Count < this.playFrameLength)
                {
                    var ret = this.audioCacheEngine.MixFrames(out maxUser, out others);
                    this.RaiseVolumeChangedEvents(maxUser, others);
                    if (ret == null)
                    {
                        return null;
                    }

                    this.batchQueueForPlayer.Enqueue(ret);
                }

                byte[] samples = this.batchQueueForPlayer.Dequeue(this.playFrameLength);
                if (samples != null)
                {
                    this.audioPacketReady?.Invoke(samples);
                }

                return samples;
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, MethodInfo.GetCurrentMethod().Name, ErrorLevel.High);
                return null;
            }
        }

        /// <summary>
        /// 把buffer里面的数据拷贝到Intptr里，用于播放一帧
        /// </summary>
        private void Buffer2Intptr(IntPtr ptr, ref int length)
        {
            // The length is always playFrameLength, so pcmSamples must hold at least that many
            // bytes.
            length = this.playFrameLength;
            Marshal.Copy(pcmSamples, 0, ptr, length);
        }

        public AudioCacheEngine GetAudioMixer()
        {
            return this.audioCacheEngine;
        }

        /// <summary>
        /// Gets or sets a value indicating whether mute.
        /// </summary>
        public bool Mute
        {
            get
            {
                return this.mute;
            }

            set
            {
                this.mute = value;
            }
        }

        /// <summary>
        /// Gets or sets index of speaker.
        /// </summary>
        public int SpeakerIndex
        {
            get
            {
                return this.speakerIndex;
            }

            set
            {
                try
                {
                    if (value == this.speakerIndex)
                    {
                        return;
                    }

                    this.speakerIndex = value;
                    // Marking the microphone working restarts the fault timer for the new device.
                    this.SetMicrophoneWorking(true);

                    // A running session restarts to apply the change. Otherwise the new value is
                    // used at the next start.
                    if (this.isAudioStarted)
                    {
                        this.StopAudioCapture();
                        this.StartAudioCapture();
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Log(ex, MethodInfo.GetCurrentMethod().Name, ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// Gets or sets index of microphone.
        /// </summary>
        public int MicrophoneDeviceIndex
        {
            get
            {
                return this.microphoneDeviceIndex;
            }

            set
            {
                try
                {
                    if (value == this.microphoneDeviceIndex)
                    {
                        return;
                    }

                    this.microphoneDeviceIndex = value;
                    this.SetMicrophoneWorking(true);

                    if (this.isAudioStarted)
                    {
                        this.StopAudioCapture();
                        this.StartAudioCapture();
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Log(ex, MethodInfo.GetCurrentMethod().Name, ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// Gets audio IO mode.
        /// </summary>
        public AudioInputMode GetInputMode()
        {
            return this.audioInputMode;
        }

        /// <summary>
        /// Sets audio IO mode.
        /// </summary>
        public void SetInputMode(AudioInputMode value)
        {
            if (value == this.audioInputMode)
            {
                return;
            }

            this.audioInputMode = value;
            // When stopped, the new mode takes effect at the next start.
            if (!this.isAudioStarted)
            {
                return;
            }

            this.StopAudioCapture();
            this.StartAudioCapture();
        }

        /// <summary>
        /// Gets gain for speech transmission (1.0 = 100%).
        /// </summary>
        public float GetVolumeGain()
        {
            return this.micGain;
        }

        /// <summary>
        /// Sets gain for speech transmission (1.0 = 100%).
        /// </summary>
        public void SetVolumeGain(float value)
        {
            // Stored first so that capturers created later use it. Only a BufferedAudioCapturer
            // takes the change while running.
            this.micGain = value;

            if (this.audioCapturer is BufferedAudioCapturer audioCapture)
            {
                audioCapture.Volume = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether output audio.
        /// </summary>
        public bool OutputAudio
        {
            get
            {
                return this.outputAudio;
            }

            set
            {
                this.outputAudio = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether disposed.
        /// </summary>
        public bool GetIsDisposed()
        {
            return this.isDisposed;
        }

        /// <summary>
        /// Gets a value indicating whether microphone was valid.
        /// </summary>
        public bool IsDeviceFaultExpired()
        {
            // A fault expires after more than 10 seconds. A failure at 0 s still reads false at 10
            // s and true at 11 s, when the flag is reset so callers may try again.
            if (!this.isMicrophoneWorking && (DateTime.Now - this.dtMicrophoneWorkingUpdate).TotalSeconds > 10)
            {
                this.isMicrophoneWorking = true;
            }

            return this.isMicrophoneWorking;
        }

        private void SetMicrophoneWorking(bool bIsMicrophoneWorking)
        {
            this.isMicrophoneWorking = bIsMicrophoneWorking;
            this.dtMicrophoneWorkingUpdate = DateTime.Now;
        }

        /// <summary>
        /// Gets a value indicating whether speaker was valid.
        /// </summary>
        public bool GetSpeakerValid()
        {
            return this.isSpeakerValid;
        }

        /// <summary>
        /// Opens audio device and starts capturing.
        /// </summary>
        public void StartAudioCapture()
        {
            lock (this.lockObj)
            {
                // Disposal is checked first so that a disposed object is never reopened.
                if (this.isDisposed)
                {
                    return;
                }

                if (AdvancedOptions.GetInstance().DontUseAudioDevice)
                {
                    return;
                }

                if (this.isAudioStarted)
                {
                    return;
                }

                // Stamps the update time at the start of the attempt. The failure paths below
                // overwrite it.
                this.SetMicrophoneWorking(true);

                var opened = PlatformLocator.Platform().ApplyFlags(
                    AdvancedOptions.GetInstance().UseAEC4Audio,
                    AdvancedOptions.GetInstance().UseNS4Audio,
                    AdvancedOptions.GetInstance().UseAGC4Audio,
                    AdvancedOptions.GetInstance().UseAEQ4Audio);
                // Each failure marks the microphone not working and throws. isAudioStarted stays
                // false.
                if (!opened)
                {
                    this.SetMicrophoneWorking(false);
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(16064));
                }

                opened = PlatformLocator.Platform().SetAudioFormat(this.speakerIndex, this.microphoneDeviceIndex,
                    (uint) this.audioSampleRate);
                if (!opened)
                {
                    this.SetMicrophoneWorking(false);
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(16122));
                }

                // The device calls back into this engine once started, so the callbacks are bound first.
                AudioBridge.AudioStreamBridge.StartAudio();
                AudioDeviceState deviceState = PlatformLocator.Platform().GetAudioState();
                // Start fails only when both devices are invalid. One valid device is enough.
                if (!deviceState.IsSpeakerValid() && !deviceState.IsMicrophoneValid())
                {
                    this.SetMicrophoneWorking(false);
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(16178));
                }

                this.SetMicrophoneWorking(deviceState.IsMicrophoneValid());
                this.isSpeakerValid = deviceState.IsSpeakerValid();

                // In OnlyMicrophone mode with a device index of 0 or more, no capturer is created
                // and frames arrive through PushRawAudio.
                if (this.audioInputMode == AudioInputMode.OnlyExtendAudioCapturer)
                {
                    this.audioCapturer = this.audioCapturerAbstractFactory.CreateAudioCapturer(this.microphoneDeviceIndex);
                }

                if (this.audioInputMode == AudioInputMode.OnlyMicrophone && this.microphoneDeviceIndex == -1)
                {
                    this.audioCapturer = new NullAudioCapturer();
                }

                if (this.audioInputMode == AudioInputMode.BothSoundcardAndMicrophone)
                {
                    // This object is passed to the capturer together with the current gain.
                    this.audioCapturer = new BufferedAudioCapturer(this, new NullAudioCapturer(), this.micGain);
                }

                if (this.audioInputMode == AudioInputMode.BothExtendAndMicrophone)
                {
                    IAudioCapturer extendCapturer = this.audioCapturerAbstractFactory.CreateAudioCapturer(this.microphoneDeviceIndex);
                    // If the factory returns null, no capturer runs in this mode.
                    if (extendCapturer != null)
                    {
                        // Only extend capturers that deliver raw audio are accepted in this mode.
                        if (extendCapturer.IsEncodedAudioData)
                        {
                            throw new Exception(ResourceStringDecoder.DecodeResourceString(16238));
                        }

                        this.audioCapturer = new BufferedAudioCapturer(this, extendCapturer, this.micGain);
                    }
                }

                if (this.audioCapturer != null)
                {
                    // Subscribe before StartAudio so that the first frames are not lost.
                    this.audioCapturer.AudioCaptured += this.OnAudioCaptured;
                    this.audioCapturer.StartAudio();
                }

                // Read at each start, so a change to the option applies after a restart.
                this.encodedFrameCountInPackage = AdvancedOptions.GetInstance().EncodedAudioFrameCountInPackage;
                this.isAudioStarted = true;
            }
        }

        /// <summary>
        /// Called when audio frame captured from <see cref="IAudioCapturer"/>.
        /// </summary>
        private void OnAudioCaptured(byte[] rawAudioFrame)
        {
            // Uses the same handler check as PushRawAudio.
            if (this.encodedAudioReady == null && this.rawAudioCaptured == null)
            {
                return;
            }

            this.audioFrameQueueForEncode.Enqueue(rawAudioFrame);
        }

        /// <summary>
        /// Closes capturer and audio device.
        /// </summary>
        public void StopAudioCapture()
        {
            lock (this.lockObj)
            {
                if (AdvancedOptions.GetInstance().DontUseAudioDevice)
                {
                    return;
                }

                if (this.isDisposed || !this.isAudioStarted)
                {
                    return;
                }

                // The device is closed before the capturer is stopped and disposed.
                PlatformLocator.Platform().IsHardwareAccelerated();
                AudioBridge.AudioStreamBridge.StopAudio();
                this.isSpeakerValid = false;

                if (this.audioCapturer != null)
                {
                    this.audioCapturer.StopAudio();
                    this.audioCapturer.Dispose();
                    // Cleared so that the next start picks a new capturer and PushRawAudio queues
                    // frames again.
                    this.audioCapturer = null;
                }

                this.isAudioStarted = false;
            }
        }

        /// <summary>
        /// Closes capturer and audio device on a separate thread.
        /// </summary>
        public void StartCaptureThread()
        {
            // StopAudioCapture repeats these checks under the lock. This early exit only avoids
            // starting a thread.
            if (this.isDisposed || !this.isAudioStarted)
            {
                return;
            }

            var t = new Thread(this.StopAudioCapture);
            t.Start();
        }

        /// <summary>
        /// Disposes.
        /// </summary>
        public void Dispose()
        {
            lock (this.lockObj)
            {
                // StopAudioCapture must run before isDisposed is set, because it returns at once
                // when the object is already disposed. The nested lock is allowed because Monitor
                // locks are re-entrant. EncodeLoop stops once it sees isDisposed.
                this.StopAudioCapture();
                this.audioCacheEngine.Dispose();
                this.audioEncoder.Dispose();
                this.isDisposed = true;
            }
        }
    }
}
