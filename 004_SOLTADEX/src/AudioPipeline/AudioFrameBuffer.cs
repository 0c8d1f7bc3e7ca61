/*
 * Buffers one stream's audio. Incoming packets are decoded, queued for playback only while the
 * channel state is Play, and forwarded to DataReceived in any state except Stop. A consumer pulls
 * frames with TryDequeueFrame, which raises SessionClosed once each time the queue empties after
 * new input. A periodic UpdateLevel call turns the number of packets received since the previous
 * call into a 0 to 100 level. InitializeQueue is meant to run before use, since the default queue
 * holds only two frames.
 */
using ESBasic;
using ESBasic.ObjectManagement;
using ESBasic.ObjectManagement.Managers;
using System.Text;

namespace AudioPipeline
{
    class AudioFrameBuffer
    {
        private MediaCommand.ChannelState state;

        public event CbGeneric<string, byte[]> DataReceived;

        public event CbGeneric<string> SessionClosed;

        public AudioFrameBuffer(string codecName, int sampleRate)
        {
            this.streamId = codecName;

            this.decoder = Audio.Codecs.AudioCodecFactory.CreateDecoder(sampleRate);
        }

        /// <summary>
        /// Empty or null input is treated as a loss marker: the shared empty frame is queued and
        /// reported in its place. A packet that the decoder turns into null is dropped without
        /// clearing drained.
        /// </summary>
        public void EnqueueDecoded(byte[] inputData)
        {
            // Counted before any early return, so frames that arrive in the Stop state still
            // raise Level.
            this.receivedCount++;

            if (this.state == MediaCommand.ChannelState.Stop)
            {
                return;
            }

            if (inputData == null || inputData.Length == 0)
            {
                if (this.state == MediaCommand.ChannelState.Play)
                {
                    this.frameQueue.Enqueue(AudioCapture.AudioConstants.EmptyFrame); //inputData length == 0 for receiver to notify a lost
                }

                if (this.DataReceived != null)
                {
                    this.DataReceived(this.streamId, AudioCapture.AudioConstants.EmptyFrame);
                }
            }
            else
            {
                byte[] decoded = this.decoder.Decode(inputData);
                if (decoded == null)
                {
                    return;
                }

                if (this.state == MediaCommand.ChannelState.Play)
                {
                    this.frameQueue.Enqueue(decoded);
                }

                if (this.DataReceived != null)
                {
                    this.DataReceived(this.streamId, decoded);
                }
            }

            // Re-arms SessionClosed so that it fires again the next time TryDequeueFrame empties
            // the queue; this also happens when the state is not Play and nothing was queued.
            this.drained = false;
        }
        private bool drained = false;

        public bool TryDequeueFrame(out byte[] outputData)
        {
            bool dequeued = this.frameQueue.Dequeue(out outputData);

            // drained starts false, so the first dequeue from an empty queue also raises
            // SessionClosed.
            if (!this.drained && this.frameQueue.Count == 0)
            {
                this.drained = true;
                if (this.SessionClosed != null)
                {
                    this.SessionClosed(this.streamId);
                }
            }

            return dequeued;
        }

        public void UpdateLevel()
        {
            // Gives two points per packet using integer arithmetic: 40 packets give 80, and 48
            // give 96, which is then raised to 100 below.
            this.level = this.receivedCount * 100 / 50;
            bool isBetter = this.level > 95;
            if (isBetter)
            {
                this.level = 100;
            }

            this.receivedCount = 0;
        }

        public void ClearFrames()
        {
            this.frameQueue.Clear();
        }
        public int Level
        {
            get { return this.level; }
        }

        private string streamId;
        public string StreamId
        {
            get { return this.streamId; }
        }
        internal MediaCommand.ChannelState State
        {
            get { return this.state; }
            set { this.state = value; }
        }
        private bool isPaused = false;
        public bool IsPaused
        {
            get { return this.isPaused; }
            set { this.isPaused = value; }
        }

        private int receivedCount = 0;
        private int level = 0;

        private Decoding.AudioCodec decoder;
        public void InitializeQueue(int queueSize)
        {
            // Replaces the queue, so any frames it already held are discarded.
            this.frameQueue = new ESBasic.ObjectManagement.CircleQueue<byte[]>(queueSize);
        }
        public void ReleaseDecoder()
        {
            this.decoder.Dispose();
        }
        public int FrameCount
        {
            get { return this.frameQueue.Count; }
        }
        public int FrameCapacity
        {
            get { return this.frameQueue.Size; }
        }

        private CircleQueue<byte[]> frameQueue = new ESBasic.ObjectManagement.CircleQueue<byte[]>(2);
    }
}
