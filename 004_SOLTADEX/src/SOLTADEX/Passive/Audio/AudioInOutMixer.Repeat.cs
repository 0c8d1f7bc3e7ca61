using System;
using System.Collections.Generic;
using ESBasic;
using ESBasic.ObjectManagement;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 语音的输入，输出混音。
    /// </summary>
    public class AudioInOutMixer:IDisposable
    {
        private IMultimediaManager manager = null;
        private AudioProcessing.VolumeNormalizer mixer = new AudioProcessing.VolumeNormalizer();
        private AudioProcessing.VolumeNormalizer holderMixer = new AudioProcessing.VolumeNormalizer();
        /// <summary>
        /// 混音后的音频数据。
        /// </summary>
        public event CbGeneric<byte[]> AudioMixed;
        private CircleQueue<byte[]> audioPlayed = new CircleQueue<byte[]>();

        /// <summary>
        /// 初始化。
        /// </summary>
        public void Initialize(IMultimediaManager mgr)
        {
            this.manager = mgr;
            manager.AudioPlayed += this.OnAudioPlayed;
            manager.AudioCaptured += this.OnAudioCaptured;
            // Gain is read once here, so later changes to VolumeAmplifyFactor do not reach
            // holderMixer.
            this.holderMixer.SetGain(this.manager.VolumeAmplifyFactor);
        }

        /// <summary>
        /// 采集到的麦克风数据。
        /// </summary>
        private void OnAudioCaptured(byte[] audio)
        {
            // With no subscriber, the microphone frame is dropped before any gain is applied.
            if (this.AudioMixed == null)
            {
                return;
            }

            // Only the microphone frame is amplified; played audio is mixed at its own level.
            audio = this.holderMixer.ApplyGain(audio);
            byte[] playedAudio = this.audioPlayed.Dequeue();
            // Each captured frame takes at most one played frame; if none is available, it is sent
            // unmixed.
            if (playedAudio == null)
            {
                this.AudioMixed(audio);
                return;
            }

            List<byte[]> toMix = new List<byte[]>();
            toMix.Add(audio);
            toMix.Add(playedAudio);

            byte[] mixedAudio = this.mixer.MixFrames(toMix);
            this.AudioMixed(mixedAudio);
        }

        /// <summary>
        /// 收到内核解码后的音频数据。
        /// </summary>
        private void OnAudioPlayed(byte[] audio)
        {
            // Played frames are queued only while someone listens, so nothing builds up without a
            // subscriber.
            if (this.AudioMixed != null)
            {
                this.audioPlayed.Enqueue(audio);
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            if (this.manager == null)
            {
                return;
            }

            this.manager.AudioPlayed -= this.OnAudioPlayed;
            this.manager.AudioCaptured -= this.OnAudioCaptured;
        }
    }
}
