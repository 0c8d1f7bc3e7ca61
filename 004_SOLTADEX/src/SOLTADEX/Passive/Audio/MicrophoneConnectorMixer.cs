using ESBasic;
using ESBasic.ObjectManagement.Managers;
using System;
using System.Collections.Generic;
using AudioCapture;
using AudioProcessing;
using Localization;
using Ranking;
using App.Spectrum;
using QtkcSqpShQayWjIMPDl;

namespace SOLTADEX.Passive.Audio
{
    public class MicrophoneConnectorMixer : IDisposable, IMicrophoneConnectorMixer
    {
        object synObj = new object();
        volatile bool isStarted = false;

        AudioFilter intelligentMixer = new AudioFilter();
        ObjectManager<string, MicrophoneConnector> mcManager = new ObjectManager<string, MicrophoneConnector>();
        AudioWorker tt;
        [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public event CbGeneric<string, byte[]> AudioMixed;
        public MicrophoneConnectorMixer()
        {
        }

        public void AddMicrophoneConnector(MicrophoneConnector mc)
        {
            // Muted connectors are refused here; ones muted later are skipped during mixing.
            if (mc.Mute)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(16740));
            }
            this.mcManager.Add(mc.OwnerID, mc);
        }

        public void RemoveMicrophoneConnector(string ownerID)
        {
            this.mcManager.Remove(ownerID);
        }

        private void tt_TriggeredHandler(object sender, EventArgs args)//当没有AudioPackage时，发送静音包。
        {
            byte[] mixedRet = this.GetMixedAudio(out string ownerID, out int _);
            // Copy the handler first so an unsubscribe between the null check and the call cannot
            // leave a null delegate to invoke.
            CbGeneric<string, byte[]> tempHandler = this.AudioMixed;
            //Don not need lock(this)
            if (tempHandler != null)
            {
                if (mixedRet != null)
                {
                    tempHandler(ownerID, mixedRet);
                }
                else
                {
                    // A null owner with the shared silent buffer means nobody spoke this tick;
                    // every handler gets the same array instance.
                    tempHandler(null, AudioCapture.AudioConstants.pcmSamples);
                }
            }
        }

        /// <summary>
        /// Returns null when no connector gave a usable frame this tick.
        /// </summary>
        private byte[] GetMixedAudio(out string ownerID, out int maxDB)
        {
            ownerID = null;
            maxDB = 0;
            Dictionary<string, byte[]> dic = null;

            List<string> keyList = this.mcManager.GetKeyList();
            foreach (string key in keyList)
            {
                MicrophoneConnector mc = this.mcManager[key];
                if (mc == null)
                {
                    continue;
                }
                if (mc.Mute)
                {
                    continue;
                }
                byte[] entityAudio;

                if (!mc.TryGetFirstAudio(out entityAudio))
                {
                    continue;
                }
                // Frames that are the shared silent buffer itself are skipped, so silence never
                // counts as a speaker or dilutes the mix.
                if (entityAudio.Length == 0 || entityAudio == AudioCapture.AudioConstants.pcmSamples)
                {
                    continue;
                }

                if (entityAudio != null)
                {
                    if (dic == null)
                    {
                        dic = new Dictionary<string, byte[]>();
                    }
                    dic.Add(mc.OwnerID, entityAudio);
                }
            }

            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            //每个Connector各取一包，然后进行混音.
            if (mcManager.Count == 0)
            {
                return null;
            }

            //If there is not voice entity, ignore this.
            if (dic.Count == 0)
            {
                return null;
            }

            List<byte[]> pcmList = new List<byte[]>();
            // In All mode no ranking happens, so ownerID stays null and maxDB stays 0 even when
            // audio is mixed.
            if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.All)
            {
                pcmList = new List<byte[]>(dic.Values);
            }
            else
            {
                List<RankedEntry> entityList = new List<RankedEntry>();
                foreach (KeyValuePair<string, byte[]> kv in dic)
                {
                    entityList.Add(new RankedEntry(kv.Key, kv.Value, SpectrumAnalyzer.ComputeSpectrumPeak(kv.Value)));
                }
                //Sort
                entityList.Sort();

                //The max decibel of all kinds of voice.
                {
                    ownerID = entityList[0].OwnerID;
                    maxDB = entityList[0].Decibel;
                }
                pcmList.Add(entityList[0].Data);

                // Any strategy other than All and DecibelTop2 mixes up to three. With five
                // speakers, Top2 mixes the two loudest and drops three.
                if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.DecibelTop2)
                {
                    if (entityList.Count >= 2)
                    {
                        pcmList.Add(entityList[1].Data);
                    }
                }
                else
                {
                    if (entityList.Count >= 2)
                    {
                        pcmList.Add(entityList[1].Data);
                    }

                    if (entityList.Count >= 3)
                    {
                        pcmList.Add(entityList[2].Data);
                    }
                }
            }

            byte[] ret = intelligentMixer.MixSamples(pcmList);

            return ret;
        }

        public void Dispose()
        {
            lock (synObj)
            {
                // Once stopped, further Dispose calls return here without touching the worker.
                if (!isStarted)
                {
                    return;
                }
                tt.Stop();
                tt.Dispose();
                tt = null;
                isStarted = false;
            }
        }
    }
}
