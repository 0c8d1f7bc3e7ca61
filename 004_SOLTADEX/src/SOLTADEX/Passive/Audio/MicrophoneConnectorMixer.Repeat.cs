using System;
using System.Collections.Generic;
using AudioCapture;
using AudioPipeline;
using Capture.Session;
using MixingCore;
using Samples;
using SpectrumAnalysis;
using Timing;
namespace SOLTADEX.Passive.Audio
{
    public class MicrophoneConnectorMixer: IDisposable, IMicrophoneConnectorMixer
    {
        private object syncObj = new object();
        private IAudioMixer audioMixer;
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, MicrophoneConnector> micConnManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, MicrophoneConnector>();
        private volatile bool isWorking = false;
        private TickScheduler timerMix;
        public event ESBasic.CbGeneric<string,byte[]> AudioMixed;

        public void AddMicrophoneConnector(MicrophoneConnector mc)
        {
            if (mc.Mute)
            {
                throw new Exception("you have allocated the speex decodeer, you can only use one speexDecoder to decode all the dataFragments!");
            }
            this.micConnManager.Add(mc.OwnerID,mc);
        }

        public void RemoveMicrophoneConnector(string ownerID)
        {
            this.micConnManager.Remove(ownerID);
        }

        private void OnTimerMixTick(object sender, EventArgs e)
        {
            string ownerID = null;
            int decibel = 0;
            byte[] mixedData = this.Mix(out ownerID, out decibel);
            if (mixedData != null)
            {
                // Copying the event to a local keeps an unsubscribe between the check and the call
                // from causing a null invocation.
                ESBasic.CbGeneric<string, byte[]> handler = this.AudioMixed;
                if (handler != null)
                {
                    handler(ownerID, mixedData);
                }
            }
            else
            {
                ESBasic.CbGeneric<string, byte[]> handler = this.AudioMixed;
                if (handler != null)
                {
                    // When nothing was mixed, handlers still get a tick, with a null owner and the
                    // shared silence array.
                    handler(null, AudioConstants.pcmSamples);
                }
            }
        }
        private byte[] Mix(out string ownerID,out int decibel)
        {
            ownerID = null;
            decibel = 0;
            if (this.micConnManager.Count == 0)
            {
                return null;
            }

            Dictionary<string,byte[]> owner_PCM_Dic = new Dictionary<string,byte[]>();
            foreach (string ownerId in this.micConnManager.GetKeyList())
            {
                AudioFrameBuffer buffer = CaptureSessionManager.CurrentInstance().GetProcessor().GetAudioMixer().GetFrameBuffer(ownerId);
                if (buffer == null)
                {
                    continue;
                }
                byte[] pcm = null;
                // Each tick takes at most one frame per owner; an owner with no frame waiting is
                // skipped this round.
                if (!buffer.TryDequeueFrame(out pcm))
                {
                    continue;
                }
                // Array equality here is by reference: a frame that is the shared silence buffer
                // itself, or is empty, is left out of the mix.
                if (pcm.Length == 0 || pcm == AudioConstants.pcmSamples)
                {
                    continue;
                }
                // Keyed by the buffer's StreamId, so two buffers sharing an id make Add throw.
                owner_PCM_Dic.Add(buffer.StreamId, pcm);
            }
            if (owner_PCM_Dic.Count == 0)
            {
                return null;
            }

            List<byte[]> datas = new List<byte[]>();
            if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.All)
            {
                datas = new List<byte[]>(owner_PCM_Dic.Values);
            }
            else
            {
                List<DecibelEntry> tempEntries = new List<DecibelEntry>();
                foreach (KeyValuePair<string, byte[]> pair in owner_PCM_Dic)
                {
                    tempEntries.Add(new DecibelEntry(pair.Key, pair.Value, DecibelMeter.ComputeAverageLevel(pair.Value)));
                }
                tempEntries.Sort();
                // Only this branch sets ownerID and decibel; under the All strategy they stay null
                // and 0. Entry 0 is whatever sorts first under DecibelEntry's own ordering.
                ownerID = tempEntries[0].UserId;
                decibel = tempEntries[0].Decibel;
                datas.Add(tempEntries[0].Payload);
                // Any strategy other than All and DecibelTop2 takes up to three entries.
                if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.DecibelTop2)
                {
                    if (tempEntries.Count >= 2)
                    {
                        datas.Add(tempEntries[1].Payload);
                    }
                }
                else if (tempEntries.Count == 2)
                {
                    datas.Add(tempEntries[1].Payload);
                }
                else if (tempEntries.Count > 2)
                {
                    datas.Add(tempEntries[1].Payload);
                    datas.Add(tempEntries[2].Payload);
                }
            }
            return this.audioMixer.Mix(datas);
        }
        public void Dispose()
        {
            lock (syncObj)
            {
                // Repeated calls, or calls before work starts, do nothing.
                if (!this.isWorking)
                {
                    return;
                }
                this.timerMix.Stop();
                this.timerMix.Dispose();
                this.timerMix = null;
                this.isWorking = false;
            }
        }
    }
}
