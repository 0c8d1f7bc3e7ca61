/*
 * Buffers decoded audio per channel ID and, on demand, mixes one frame from each channel into a
 * single output frame. Serialized pages enter through QueuePage and wait on a bounded work queue.
 * ProcessPage then deserializes them on the queue's thread and appends each frame to its channel's
 * buffer, creating the channel on first use; WriteFrames and WriteSilence append frames directly
 * on the caller's thread. A one-second cycle engine refreshes every channel's level, and MixFrames
 * dequeues frames, picks which to mix according to the configured strategy, and hands them to the
 * mixer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Loggers;
using SOLTADEX.Passive.TypeLibrary;
using ESBasic.Threading.Engines;

namespace Audio.Caching
{
    /// <summary>
    /// 管理多个音频通道的缓冲与混音。
    /// </summary>
    internal class AudioCacheEngine : IEngineActor, IDisposable
    {
        /// <summary>
        /// Pages wait here as audio ID and byte-array pairs until ProcessPage runs on the queue's
        /// thread, so callers of QueuePage do no deserialization themselves.
        /// </summary>
        WorkQueues.BoundedWorkQueue<ESBasic.Parameter<string, byte[]>> workQueue;
        private AgileCycleEngine cycleEngine;

        /// <summary>
        /// Only passed as the rate to each new channel buffer in GetOrCreateChannel; nothing in
        /// this class changes it after initialization.
        /// </summary>
        private WaveSampleRate sampleRate = WaveSampleRate.SR8K;
        public event ESBasic.CbGeneric<string> EntryAdded;
        public event ESBasic.CbGeneric<string, byte[]> PageReceived;
        /// <summary>
        /// Combines the selected frames in MixFrames; the Gain property reads and writes the
        /// mixer's gain directly, so a change applies to the next mix.
        /// </summary>
        private IAudioMixer mixer;
        public float Gain
        {
            get { return this.mixer.Gain; }
            set { this.mixer.Gain = value; }
        }

        /// <summary>
        /// Received pages are decoded on the work queue's thread; each channel's level is refreshed
        /// once a second.
        /// </summary>
        public AudioCacheEngine()
        {
            this.mixer = new AutoGain.AutoGainProcessor();
            // The queue's last argument true would hold it paused; false works pages at once.
            this.workQueue = new WorkQueues.BoundedWorkQueue<ESBasic.Parameter<string, byte[]>>(this.ProcessPage, 1000, 10, false);
            // The cycle engine calls EngineAction every DetectSpanInSecs seconds; it runs from
            // construction until Dispose stops it.
            this.cycleEngine = new AgileCycleEngine(this);
            this.cycleEngine.DetectSpanInSecs = 1;
            this.cycleEngine.Start();
        }

        /// <summary>
        /// 每个通道的音频输入队列。Key是audioID。
        /// </summary>
        private ESBasic.Collections.SortedArray<string, AudioPipeline.AudioFrameBuffer> channels = new ESBasic.Collections.SortedArray<string, AudioPipeline.AudioFrameBuffer>();

        #region IEngineActor 成员

        /// <summary>
        /// Recomputes each channel's level so that GetLevel can later return a stored value without
        /// computing it.
        /// </summary>
        public bool EngineAction()
        {
            foreach (AudioPipeline.AudioFrameBuffer audioCtrl in this.channels.GetAllValueList())
            {
                audioCtrl.UpdateLevel();
            }

            return true;
        }

        #endregion IEngineActor 成员

        /// <summary>
        /// 增加。
        /// </summary>
        public void QueuePage(string audioID, byte[] input)
        {
            // Only enqueues the page. Channel creation and frame appends happen later on the
            // queue's thread, so the channel may not exist yet when this returns.
            this.workQueue.Enqueue(new ESBasic.Parameter<string, byte[]>() { Arg1 = audioID, Arg2 = input });
        }

        private void ProcessPage(ESBasic.Parameter<string, byte[]> obj)
        {
            string audioID = obj.Arg1;
            // Deserializes from offset 0 of the page, then appends every frame in FrameList to the
            // same channel in list order.
            AudioFrameBufferContract contract = PropertySerialization.Serializer.GetInstance().Deserialize<AudioFrameBufferContract>(obj.Arg2, 0);
            for (int i = 0; i < contract.FrameList.Count; i++)
            {
                this.AppendFrame(audioID, contract.FrameList[i]);
            }
        }

        /// <summary>
        /// Unlike QueuePage, this appends synchronously on the caller's thread, preserving the list
        /// order.
        /// </summary>
        public void WriteFrames(string audioID, List<byte[]> inputList)
        {
            foreach (byte[] frame in inputList)
            {
                this.AppendFrame(audioID, frame);
            }
        }

        /// <summary>
        /// 设置通道的状态。
        /// </summary>
        public void Subscribe(string audioID, MediaCommand.ChannelState filterItem)
        {

            // Creates the channel if it is missing, so setting a state for an unknown ID also
            // registers a new channel.
            AudioPipeline.AudioFrameBuffer theAudioCtrl = this.GetOrCreateChannel(audioID);

            if (theAudioCtrl != null)
            {
                theAudioCtrl.State = filterItem;
            }
        }

        /// <summary>
        /// 设置通道是否暂停。
        /// </summary>
        public void SetChannelActive(string audioID, bool isPaused)
        {
            // The argument goes straight to IsPaused, so passing true pauses the channel. An
            // unknown ID creates the channel, as in Subscribe.
            AudioPipeline.AudioFrameBuffer theAudioCtrl = this.GetOrCreateChannel(audioID);

            if (theAudioCtrl != null)
            {
                theAudioCtrl.IsPaused = isPaused;
            }
        }


        /// <summary>
        /// Shared path for queued pages and WriteFrames. Each frame goes into the channel buffer's
        /// EnqueueDecoded.
        /// </summary>
        private void AppendFrame(string audioID, byte[] input)
        {
            AudioPipeline.AudioFrameBuffer theAudioCtrl = this.GetOrCreateChannel(audioID);

            if (theAudioCtrl != null)
            {
                theAudioCtrl.EnqueueDecoded(input);
            }
        }

        /// <summary>
        /// Built once per engine for 8 kHz with the same figure 20 that GetDelay and SetDuration
        /// use per frame. The same array instance is enqueued for every channel.
        /// </summary>
        byte[] silenceFrame = AudioInfoCenter.Instance.GenerateSilenceAudio(WaveSampleRate.SR8K, 20);
        /// <summary>
        /// 进入非语音状态时输出的帧。
        /// </summary>
        public void WriteSilence(string audioID)
        {
            AudioPipeline.AudioFrameBuffer audioCtrl = this.GetOrCreateChannel(audioID);
            if (audioCtrl != null)
            {
                audioCtrl.EnqueueDecoded(this.silenceFrame);
            }
        }

        /// <summary>
        /// exist,表示通道是否存在。
        /// </summary>
        /// <param name="audioID"></param>
        /// <param name="frameCapacity"></param>
        /// <param name="frameCount"></param>
        /// <returns></returns>
        public bool TryGetStats(string audioID, out int frameCapacity, out int frameCount)
        {
            bool exist = false;
            frameCapacity = 0;
            frameCount = 0;
            // An unknown ID returns false with both outputs at zero. For a known ID, the buffer is
            // read twice through the indexer.
            if (this.channels.ContainsKey(audioID))
            {
                exist = true;

                frameCapacity = this.channels[audioID].FrameCapacity;
                frameCount = this.channels[audioID].FrameCount;
            }
            else
            {
                exist = false;
                frameCapacity = 0;
                frameCount = 0;
            }

            return exist;
        }


        /// <summary>
        /// Returns 0 for an unknown channel; otherwise it returns the level last stored by
        /// EngineAction. The loop always exits on its first pass.
        /// </summary>
        public int GetLevel(string audioID)
        {

            AudioPipeline.AudioFrameBuffer ctrl;

            while (true)
            {
                ctrl = this.channels.Get(audioID);

                if (ctrl != null)
                {
                    return ctrl.Level;
                }
                else
                {
                    return 0;
                }
            }
        }

        public void SetDuration(string audioID, int latencyMillSecond)
        {
            AudioPipeline.AudioFrameBuffer ctrl = this.GetOrCreateChannel(audioID);
            
            // Converts latency to a frame count at 20 per frame. For example, 200 gives 10 frames,
            // while 30 gives 1 because integer division drops the remainder. A missing channel is
            // created first.
            ctrl.InitializeQueue(latencyMillSecond / 20);
        }

        /// <summary>
        /// An unknown channel counts as idle. An existing channel is idle only when its buffer
        /// holds no frames.
        /// </summary>
        public bool IsIdle(string audioID)
        {
            bool silence = true;
            while (true)
            {
                bool exist = this.channels.ContainsKey(audioID);
                if (exist)
                {
                    silence = this.channels[audioID].FrameCount == 0;
                }
                break;
            }

            return silence;
        }

        /// <summary>
        /// Empties the buffered frames but keeps the channel and its decoder; an unknown ID does
        /// nothing.
        /// </summary>
        public void Flush(string audioID)
        {
            bool exist;
            while (true)
            {
                exist = this.channels.ContainsKey(audioID);

                if (exist)
                {
                    this.channels[audioID].ClearFrames();
                    break;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 移除指定通道并释放其解码器。
        /// </summary>
        /// <param name="audioID"></param>
        public void RemoveChannel(string audioID)
        {
            while (true)
            {
                // A null ID returns before any lookup.
                if (audioID == null)
                    return;

                AudioPipeline.AudioFrameBuffer theAudioCtrl = this.channels.Get(audioID);
                if (theAudioCtrl != null)
                {
                    // The decoder is released and then the entry is removed. A later call with the
                    // same ID through GetOrCreateChannel builds a fresh buffer.
                    theAudioCtrl.ReleaseDecoder();
                    this.channels.Remove(audioID);
                    break;
                }
                else
                {
                    return;
                }
            }

        }

        internal AudioPipeline.AudioFrameBuffer GetOrCreateChannel(string audioID)
        {
            AudioPipeline.AudioFrameBuffer theAudioCtrl;

            while (true)
            {
                // Both handlers are attached before the buffer is added. The returned buffer is
                // read back by ID afterwards, so it is whatever the collection holds for that ID
                // rather than necessarily the instance just constructed.
                bool unexist = !this.channels.ContainsKey(audioID);
                if (unexist)
                {
                    //创建通道缓冲。
                    theAudioCtrl = new AudioPipeline.AudioFrameBuffer(audioID, (int)this.sampleRate);

                    //用于语音混音
                    theAudioCtrl.DataReceived += this.OnDataReceived;
                    //解码终止
                    theAudioCtrl.SessionClosed += this.OnSessionClosed;
                    //靠此方法区分是否有一样的。
                    this.channels.AddSafely(audioID, theAudioCtrl);
                }

                theAudioCtrl = this.channels[audioID];

                break;
            }

            return theAudioCtrl;
        }


        /// <summary>
        /// 解码终止时调用该方法。
        /// </summary>
        private void OnSessionClosed(string audioID)
        {
            while (true)
            {
                // A channel's session-closed notification is raised to listeners as EntryAdded,
                // carrying the same ID.
                bool fire = this.EntryAdded != null;
                if (fire)
                {
                    this.EntryAdded(audioID);
                }
                break;
            }
        }

        /// <summary>
        /// Forwards each frame a channel reports through DataReceived unchanged as PageReceived.
        /// </summary>
        private void OnDataReceived(string theAudioID, byte[] theFrame)
        {
            bool fire = this.PageReceived != null;
            if (fire)
            {
                this.PageReceived(theAudioID, theFrame);
            }
        }

        /// <summary>
        /// 当前缓冲音频时间，单位为毫秒。
        /// </summary>
        public int GetDelay(string audioID)
        {
            AudioPipeline.AudioFrameBuffer ctrl;
            bool succ = this.channels.TryGet(audioID, out ctrl);

            int bufMilliSecond;
            if (succ)
            {
                // Assumes 20 per buffered frame; for example, 15 frames give 300.
                bufMilliSecond = ctrl.FrameCount * 20;
            }
            else
            {
                bufMilliSecond = 0;
            }

            return bufMilliSecond;
        }

        /// <summary>
        /// 当前音频
        /// </summary>
        public byte[] MixFrames(out UserDecibel topAudio, out List<UserDecibel> allAudio)
        {
            // topAudio stays null unless a decibel strategy runs, while allAudio is never null on
            // return.
            topAudio = null;

            allAudio = new List<UserDecibel>();

            // With no channels, or with no usable frame below, the result is null rather than a
            // silent frame.
            if (this.channels.Count == 0)
            {
                return null;
            }

            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>(); //Key是audioID，Value是从当前队列中取出的一帧。
            foreach (AudioPipeline.AudioFrameBuffer simpleMixer in this.channels.GetAllValueList())
            {
                byte[] audio;
                // Dequeues at most one frame per channel on each call, even when that frame is
                // then discarded. Empty frames and the shared EmptyFrame instance (compared by
                // reference) are left out of the mix.
                bool succ = simpleMixer.TryDequeueFrame(out audio);
                if (succ && audio.Length > 0 && audio != AudioCapture.AudioConstants.EmptyFrame)
                {
                    dict.Add(simpleMixer.StreamId, audio);
                }
            }

            if (dict.Count == 0)
            {
                return null;
            }

            List<byte[]> audioList = new List<byte[]>();
            // The All strategy mixes every frame collected, with no ranking, so topAudio stays
            // null.
            if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.All)
            {
                audioList = new List<byte[]>(dict.Values);
            }
            else
            {
                List<Samples.DecibelEntry> allDe = new List<Samples.DecibelEntry>();
                foreach (var pair in dict)
                {
                    // Every frame takes part in the ranking, but only frames whose average level
                    // is above zero are reported in allAudio.
                    var de = new Samples.DecibelEntry(pair.Key, pair.Value, SpectrumAnalysis.DecibelMeter.ComputeAverageLevel(pair.Value));
                    allDe.Add(de);
                    if (de.Decibel > 0)
                    {
                        allAudio.Add(de.ToUserDecibel());
                    }
                }

                allDe.Sort(); //分贝最高的是第一项

                // The top entry is reported even when its decibel is not above zero.
                topAudio = allDe[0].ToUserDecibel();
                audioList.Add(allDe[0].Payload);

                // DecibelTop2 mixes at most two frames, while any other non-All strategy mixes up
                // to three. For example, with five active channels the first mixes the two loudest
                // and the second mixes the three loudest.
                if (AdvancedOptions.GetInstance().AudioMixedStrategy == AudioMixedStrategy.DecibelTop2)
                {
                    if (allDe.Count >= 2)
                    {
                        audioList.Add(allDe[1].Payload);
                    }
                }
                else
                {
                    if (allDe.Count == 2)
                    {
                        audioList.Add(allDe[1].Payload);
                    }
                    else if (allDe.Count >= 3)
                    {
                        audioList.Add(allDe[1].Payload);
                        audioList.Add(allDe[2].Payload);
                    }
                }
            }

            //开始混音
            byte[] mixedAudio = this.mixer.Mix(audioList);

            return mixedAudio;
        }

        /// <summary>
        /// 释放。
        /// </summary>
        public void Dispose()
        {
            // Stops the level cycle and the work queue first, then releases every channel's
            // decoder and empties the collection.
            this.cycleEngine.Stop();

            this.workQueue.Stop();

            foreach (AudioPipeline.AudioFrameBuffer audioCtrl in this.channels.GetAllValueList())
            {
                audioCtrl.ReleaseDecoder();
            }
            this.channels.Clear();
        }
    }
}
