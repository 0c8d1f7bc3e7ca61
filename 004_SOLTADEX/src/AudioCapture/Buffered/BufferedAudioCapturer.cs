using AutoGain;
using ESBasic;
using ESBasic.ObjectManagement;
using System;
using System.Collections.Generic;

namespace AudioCapture.Buffered
{
    /// <summary>
    /// Forwards each captured block after blending it with at most one block queued from a second
    /// stream.
    /// </summary>
    class BufferedAudioCapturer : SOLTADEX.Passive.Audio.IAudioCapturer, IDisposable
    {
        private SOLTADEX.Passive.Audio.IAudioCapturer baseCapturer;
        private AudioCapture.AudioConstants attntCapturer;
        private CircleQueue<byte[]> retrieverData;
        private AutoGainProcessor encoder;

        /// <summary>
        /// This is the weight of the captured block in the blend; the queued block always gets 1.2.
        /// </summary>
        private float height = 0.3f;

        private volatile bool isCapturing = false;

        /// <summary>
        /// Blends baseCapturer's blocks, at weight volume, with the engine's own microphone frames.
        /// </summary>
        public BufferedAudioCapturer(AudioCapture.AudioConstants engine, SOLTADEX.Passive.Audio.IAudioCapturer baseCapturer, float volume)
        {
            this.attntCapturer = engine;
            this.baseCapturer = baseCapturer;
            this.height = volume;
            this.retrieverData = new CircleQueue<byte[]>(10);
            this.encoder = new AutoGainProcessor();
            this.baseCapturer.AudioCaptured += this.DealCapturedData;
            this.attntCapturer.AddAudioDataReceivedHandler(this.CacheRetrievedData);
        }

        public float Volume
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
            }
        }

        #region IAudioCapturer Members

        public bool IsEncodedAudioData
        {
            get { return false; }
        }

        public bool IsAudioCapturing
        {
            get
            {
                return this.baseCapturer.IsAudioCapturing;
            }
        }

        private CbGeneric<byte[]> audioCaptured;
        public event CbGeneric<byte[]> AudioCaptured
        {
            add
            {
                this.audioCaptured += value;
            }
            remove
            {
                this.audioCaptured -= value;
            }
        }

        private CbGeneric<Exception> audioError;
        public event CbGeneric<Exception> AudioError
        {
            add
            {
                this.audioError += value;
            }
            remove
            {
                this.audioError -= value;
            }
        }

        public void StartAudio()
        {
            this.baseCapturer.StartAudio();
        }

        public void StopAudio()
        {
            this.baseCapturer.StopAudio();
            this.retrieverData.Clear();
        }

        /// <summary>
        /// Blocks are queued only while AudioCaptured has a subscriber, so nothing piles up when no
        /// one listens.
        /// </summary>
        private void CacheRetrievedData(byte[] audioData)
        {
            if (this.audioCaptured != null)
            {
                this.retrieverData.Enqueue(audioData);
            }
        }

        //录制器发送的数据
        private void DealCapturedData(byte[] audioData)
        {
            //对截获的数据进行变幻
            if (this.audioCaptured != null)
            {

                List<byte[]> retrieved = null;
                // On the first captured block, anything queued before then is dropped, so stale
                // data is not mixed in.
                if (!this.isCapturing)
                {
                    this.isCapturing = true;
                    this.retrieverData.Clear();
                }

                retrieved = new List<byte[]>();
                retrieved.Add(audioData);
                // One queued block is taken per captured block, so the queue drains at the capture
                // rate.
                byte[] cached = this.retrieverData.Dequeue();
                if (cached != null)//不需要加入null
                {
                    retrieved.Add(cached);
                }

                byte[] water = this.encoder.MixWeighted(retrieved, new List<float>() { this.height, 1.2f });   //放大1.2倍是台词的增益
                this.audioCaptured(water);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Unregister first so the second stream stops filling the queue before the base
            // capturer is disposed and the queue is cleared.
            this.attntCapturer.RemoveAudioDataReceivedHandler(this.CacheRetrievedData);

            this.baseCapturer.Dispose();

            this.retrieverData.Clear();
        }

        #endregion
    }
}
