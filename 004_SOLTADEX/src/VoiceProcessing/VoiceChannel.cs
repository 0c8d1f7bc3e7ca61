/*
 * Turns compressed voice frames into PCM buffers for playback. ReceiveData decodes each frame and
 * hands the buffer to the data callbacks. It queues the buffer only while the state is Playing. A
 * player pulls buffers with TryReadFrame, which raises the play-finished callback once each time
 * the queue runs empty, and the next decoded frame re-arms that callback. Reception is also
 * counted so UpdateLoadLevel can turn the count into a load level. CreateQueue must run before
 * frames are queued, read or counted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ESBasic;
using ESBasic.ObjectManagement;
using AudioCapture;

namespace VoiceProcessing
{
    /// <summary>
    /// 语音通道：解码收到的语音数据并放入缓冲队列，供播放读取。
    /// </summary>
    class VoiceChannel
    {
        #region Private Fields

        private AudioCodec _codec;              //解码器
        /// <summary>
        /// Set when play-finished has fired for an empty queue; cleared by every frame that reaches
        /// the callbacks, so each drain reports once.
        /// </summary>
        private bool _hasGetNullBufferOnceWhenGetBuffer = false;   //队列被读空后，是否已经通知过播放结束。
        private CircleQueue<byte[]> _queSpeexBuffers;
        private CbGeneric<string, byte[]> _cbOnGetSpeexBuffer;       //获得解码后数据的回调
        private CbGeneric<string> _cbOnPlayFinished;     //播放结束的回调
        private string _flag;                   //标识
        private ChannelState _status;
        private bool _isPlaying;
        /// <summary>
        /// Incremented on every ReceiveData call, even paused or undecodable ones; reset by
        /// UpdateLoadLevel.
        /// </summary>
        private int _consumeNum;            //自上次统计以来收到的数据次数
        private int _circleBufferCount;     //缓冲算法：用于表示当前缓冲的值

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// 添加获得语音帧数据的回调
        /// </summary>
        public void AddDataReceived(CbGeneric<string, byte[]> handler)
        {
            // Lock-free add: if another thread replaced the delegate between the read and
            // CompareExchange, the loop retries with the newer value so no handler is lost.
            CbGeneric<string, byte[]> snapshot;
            CbGeneric<string, byte[]> current = this._cbOnGetSpeexBuffer;
            do
            {
                snapshot = current;
                CbGeneric<string, byte[]> combined = (CbGeneric<string, byte[]>)Delegate.Combine(snapshot, handler);
                current = Interlocked.CompareExchange(ref this._cbOnGetSpeexBuffer, combined, snapshot);
            }
            while ((object)current != (object)snapshot);
        }

        /// <summary>
        /// 移除获得语音帧数据的回调
        /// </summary>
        public void RemoveDataReceived(CbGeneric<string, byte[]> handler)
        {
            // Same retry loop as the add method, with Delegate.Remove; removing an absent handler
            // leaves the list unchanged.
            CbGeneric<string, byte[]> snapshot;
            CbGeneric<string, byte[]> current = this._cbOnGetSpeexBuffer;
            do
            {
                snapshot = current;
                CbGeneric<string, byte[]> remaining = (CbGeneric<string, byte[]>)Delegate.Remove(snapshot, handler);
                current = Interlocked.CompareExchange(ref this._cbOnGetSpeexBuffer, remaining, snapshot);
            }
            while ((object)current != (object)snapshot);
        }

        /// <summary>
        /// 添加播放结束的回调
        /// </summary>
        public void AddCompletedHandler(CbGeneric<string> handler)
        {
            CbGeneric<string> snapshot;
            CbGeneric<string> current = this._cbOnPlayFinished;
            do
            {
                snapshot = current;
                CbGeneric<string> combined = (CbGeneric<string>)Delegate.Combine(snapshot, handler);
                current = Interlocked.CompareExchange(ref this._cbOnPlayFinished, combined, snapshot);
            }
            while ((object)current != (object)snapshot);
        }

        /// <summary>
        /// 移除播放结束的回调
        /// </summary>
        public void RemoveCompletedHandler(CbGeneric<string> handler)
        {
            CbGeneric<string> snapshot;
            CbGeneric<string> current = this._cbOnPlayFinished;
            do
            {
                snapshot = current;
                CbGeneric<string> remaining = (CbGeneric<string>)Delegate.Remove(snapshot, handler);
                current = Interlocked.CompareExchange(ref this._cbOnPlayFinished, remaining, snapshot);
            }
            while ((object)current != (object)snapshot);
        }

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// 标识。
        /// </summary>
        public string GetChannelId()
        {
            return this._flag;
        }

        /// <summary>
        /// 当前缓冲池中的数据量
        /// </summary>
        public int GetQueuedCount()
        {
            return this._queSpeexBuffers.Count;
        }

        /// <summary>
        /// 缓冲队列的容量
        /// </summary>
        public int GetQueueCapacity()
        {
            return _queSpeexBuffers.Size;
        }

        /// <summary>
        /// 通道当前所处的状态。
        /// </summary>
        internal ChannelState GetState()
        {
            return this._status;
        }

        internal void SetState(ChannelState value)
        {
            this._status = value;
        }

        /// <summary>
        /// 标识当前是否正在播放的状态
        /// </summary>
        public bool GetActive()
        {
            return this._isPlaying;
        }

        public void SetActive(bool value)
        {
            this._isPlaying = value;
        }

        #endregion Public Properties
        #region Public Methods

        /// <summary>
        /// 创建指定容量的缓冲队列。
        /// </summary>
        public void CreateQueue(int capacity)
        {
            this._queSpeexBuffers = new CircleQueue<byte[]>(capacity);
        }

        /// <summary>
        /// 释放解码器。
        /// </summary>
        public void ReleaseCodec()
        {
            this._codec.Dispose();
        }

        /// <summary>
        /// 接收一帧压缩过的语音数据，解码后加入缓冲队列。
        /// </summary>
        public void ReceiveData(byte[] bytes)
        {
            this._consumeNum++;
            // Paused frames are counted but neither decoded nor delivered.
            if (this._status == ChannelState.Paused)
            {
                return;
            }

            byte[] generalBuffer;
            if (null == bytes || bytes.Length == 0)     //没有数据时，使用采集端的PCM缓冲
            {
                // An empty or null frame is replaced by the shared capture buffer instead of being
                // decoded.
                generalBuffer = AudioCaptureService.pcmBuffer;
            }
            else
            {
                generalBuffer = this._codec.Decode(bytes);    //解码
                if (null == generalBuffer)
                {
                    // A frame the codec cannot decode is dropped without callbacks and without
                    // re-arming play-finished.
                    return;
                }
            }

            // Callbacks fire in any state except Paused, but only Playing adds to the queue.
            if (this._status == ChannelState.Playing)
            {
                this._queSpeexBuffers.Enqueue(generalBuffer);   //加到队尾
            }

            if (null != this._cbOnGetSpeexBuffer)
            {
                this._cbOnGetSpeexBuffer(this._flag, generalBuffer);
            }
            this._hasGetNullBufferOnceWhenGetBuffer = false;
        }

        /// <summary>
        /// 获取一个通用格式的buffer
        /// </summary>
        public bool TryReadFrame(out byte[] bytes)
        {
            // The check below follows the dequeue, so play-finished fires both when the last frame
            // is taken and when a read finds the queue already empty.
            bool result = this._queSpeexBuffers.Dequeue(out bytes);

            if (!this._hasGetNullBufferOnceWhenGetBuffer && this._queSpeexBuffers.Count == 0)   //队列已读空，只通知一次
            {
                this._hasGetNullBufferOnceWhenGetBuffer = true;
                if (null != this._cbOnPlayFinished)
                {
                    this._cbOnPlayFinished(this._flag);
                }
            }

            return result;
        }

        /// <summary>
        /// 缓冲算法：根据收到的数据次数计算当前的缓冲
        /// </summary>
        public void UpdateLoadLevel()
        {
            // Two points per reception, so 50 receptions map to 100; results above 95 snap to 100,
            // e.g. 40 receptions give 80, 48 give 96 and then 100.
            this._circleBufferCount = this._consumeNum * 100 / 50;
            if (this._circleBufferCount > 95)
            {
                this._circleBufferCount = 100;
            }
            // Resetting makes each call measure only receptions since the previous one.
            this._consumeNum = 0;
        }

        /// <summary>
        /// 缓冲算法：获得当前的缓冲
        /// </summary>
        public int GetLoadLevel()
        {
            return this._circleBufferCount;
        }

        /// <summary>
        /// 清空缓冲队列
        /// </summary>
        public void ClearQueue()
        {
            this._queSpeexBuffers.Clear();
        }
        #endregion Public Methods
    }
}
