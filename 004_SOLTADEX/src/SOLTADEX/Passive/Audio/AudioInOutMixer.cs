using System;
using System.Collections.Generic;
using ESBasic.Collections;
using ESBasic;
using ESBasic.Helpers;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive;
using System.Runtime.CompilerServices;
using ESBasic.ObjectManagement;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// Mixes each captured frame with at most one played-back frame, in FIFO order, and raises
    /// AudioMixed.
    /// </summary>
    public class AudioInOutMixer : IDisposable
    {
        private IMultimediaManager multimediaManager;
        private AutoGain.AutoGainProcessor mixer = new AutoGain.AutoGainProcessor();
        private AutoGain.AutoGainProcessor captureAmplifier = new AutoGain.AutoGainProcessor();

        public event CbGeneric<byte[]> AudioMixed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(IMultimediaManager mgr)
        {
            this.multimediaManager = mgr;
            while (true)
            {
                // Call Initialize once. A second call subscribes both handlers twice.
                this.multimediaManager.AudioPlayed += new CbGeneric<byte[]>(this.OnAudioPlayed);
                this.multimediaManager.AudioCaptured += new CbGeneric<byte[]>(this.OnAudioCaptured);
                // The gain is read once here. Later changes to VolumeAmplifyFactor are not picked
                // up.
                this.captureAmplifier.Gain = this.multimediaManager.VolumeAmplifyFactor;
                break;
            }
        }

        private CircleQueue<byte[]> playedQueue = new CircleQueue<byte[]>(100);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAudioCaptured(byte[] byteOfCapture)
        {
            // With no subscribers, captured audio is neither amplified nor mixed.
            bool bCondition36 = this.AudioMixed == null;
            if (bCondition36 == true)
            {
                return;
            }

            byteOfCapture = this.captureAmplifier.ApplyGain(byteOfCapture);
            byte[] playedAudio = this.playedQueue.Dequeue();
            // When no played frame is available, the amplified capture goes out unmixed.
            bool bCondition62 = playedAudio == null;
            if (bCondition62 == true)
            {
                this.AudioMixed.Invoke(byteOfCapture);
                return;
            }

            List<byte[]> list4or2 = new List<byte[]>();
            list4or2.Add(byteOfCapture);
            list4or2.Add(playedAudio);
            byte[] bytes = this.mixer.Mix(list4or2);
            this.AudioMixed.Invoke(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAudioPlayed(byte[] playedAudio)
        {
            // Played frames are queued only while AudioMixed has subscribers, so frames played
            // before that are never mixed.
            bool bCondition = this.AudioMixed == null;
            if (bCondition == true)
            {
                return;
            }
            this.playedQueue.Enqueue(playedAudio);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            while (true)
            {
                // Does nothing if Initialize never ran.
                bool bCondition710 = this.multimediaManager == null;
                if (bCondition710 == true)
                {
                    return;
                }
                // The new delegates compare equal to the subscribed ones by target and method, so
                // the handlers are removed.
                this.multimediaManager.AudioCaptured -= new CbGeneric<byte[]>(this.OnAudioCaptured);
                this.multimediaManager.AudioPlayed -= new CbGeneric<byte[]>(this.OnAudioPlayed);
                break;
            }
        }
    }


}
