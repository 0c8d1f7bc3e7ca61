/*
 * Receives sequenced data messages from one UDP peer, holds them in a sequence buffer, reassembles
 * fragmented payloads and pushes finished payloads into a bounded delivery queue. ProcessPacket
 * stores each message and calls DeliverReady, which lets one thread at a time drain
 * NextDeliverable into the queue while other callers only raise a request flag. AdjustWindow and
 * TakeAckBatch read the missing sequences ahead of the buffer to build acknowledgement batches.
 * AdjustWindow also sends those batches over the UDP socket and retunes the ack interval. Close
 * marks the session closing once under a lock, and CheckTimeout calls it after 30 seconds without
 * activity.
 */
using ESBasic;
using ESBasic.Collections;
using Localization;
using QueueDispatch;
using Sequencing;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace App.Transport
{
    internal class ReliableSession : ConnectionBase
    {
        /// <summary>
        /// Holds incoming messages by sequence number; NextDeliverable takes from its head only
        /// when the head message, or a full First..Last fragment run, is present.
        /// </summary>
        private SequenceBuffer<DataMessage> receiveBuffer;
        /// <summary>
        /// Bounded output; DeliverReady stops filling it as soon as IsFull reports true.
        /// </summary>
        private CallbackQueue<byte[]> deliveryQueue;
        /// <summary>
        /// Updated only after a fragmented payload has been assembled.
        /// </summary>
        private UInt64 lastDeliveredSequence;
        private UdpSocket udpSocket;
        private event CbGeneric<ConnectionBase, byte[]> dataReceived;
        private event CbGeneric<ConnectionBase, CloseReason> stateChanged;

        public byte Status()
        {

            return this.status;
        }

        public bool IsSecure()
        {
            return false;
        }

        public bool IsClosing()
        {
            return closing;
        }

        public DateTime ConnectedAt()
        {

            return this.connectedAt;
        }

        public IPEndPoint RemoteEndPoint()
        {
            return this.remoteEndPoint;
        }

        public string UserName()
        {

            return userName;
        }

        public int AckInterval()
        {

            return ackInterval;
        }

        public DateTime LastActivity()
        {

            return this.lastActivity;
        }

        #region 类内部成员

        private byte status;
        private volatile bool closing = false;
        private readonly object closeLock = new object();

        private DateTime connectedAt;
        private IPEndPoint remoteEndPoint;
        private string userName;
        private int ackInterval;
        private DateTime lastActivity;
        private bool isBusy = false;
        private bool isDelivering = false;
        /// <summary>
        /// Set by every DeliverReady caller so that a thread already delivering makes one more
        /// pass.
        /// </summary>
        private volatile bool deliverRequested = false;

        /// <summary>
        /// Guards the switch of isDelivering between false and true so only one thread runs the
        /// delivery loop.
        /// </summary>
        private object deliverLock;
        int ackElapsed = 0;
        int adjustElapsed;
        /// <summary>
        /// Missing sequences sent in ack batches during the current 2000-unit adjustment window;
        /// cleared when the window closes.
        /// </summary>
        SortedArray<UInt64> recentMissing;
        int missingCount;
        int sameMissingElapsed;
        UInt64 lastFirstMissing;
        /// <summary>
        /// Counts TakeAckBatch calls suppressed while exactly one sequence is missing.
        /// </summary>
        volatile int repeatCount;

        internal bool GetIsBusy()
        {
            return this.isBusy;
        }

        internal void SetIsBusy(bool busy)
        {
            this.isBusy = busy;
        }

        public void ProcessPacket(DataMessage msg)
        {
            // CheckTimeout measures idle time from this timestamp.
            this.lastActivity = DateTime.Now;
            this.receiveBuffer.Put(msg.GetSequence(), msg);

            // A non-null head is the cue to try delivery; otherwise the message waits for the gap
            // before it to fill.
            if (this.receiveBuffer.Peek() != null)
            {
                this.DeliverReady();
            }
        }

        public void TouchActivity()
        {

            this.lastActivity = DateTime.Now;
        }

        private void DeliverReady()
        {
            // The flag is raised before any early return, and the barrier publishes it, so a
            // running deliverer sees the request when it re-checks under the lock.
            deliverRequested = true;
            Thread.MemoryBarrier();

            if (deliveryQueue.IsFull())
            {
                return;
            }

            if (isDelivering)
            {
                return;
            }

            // Second check inside the lock; two threads may both pass the unlocked check, but only
            // one can set isDelivering.
            lock (deliverLock)
            {
                if (isDelivering)
                {
                    return;
                }
                isDelivering = true;
            }

            while (true)
            {
                // Cleared before each pass so that requests arriving during the pass trigger
                // another one.
                deliverRequested = false;
                while (!deliveryQueue.IsFull())
                {
                    byte[] bytes = this.NextDeliverable();
                    if (bytes == null)
                    {
                        break;
                    }
                    deliveryQueue.Enqueue(bytes);
                }

                lock (deliverLock)
                {
                    // The decision to stop is made under the same lock that starts delivery, so a
                    // caller blocked there either finds isDelivering true or takes over.
                    if (!deliverRequested || deliveryQueue.IsFull())
                    {
                        isDelivering = false;
                        return;
                    }
                }
            }
        }

        private byte[] NextDeliverable()
        {
            DataMessage oldest = this.receiveBuffer.Peek();
            if (oldest == null)
            {
                return null;
            }

            // A whole message needs no reassembly and is removed and returned at once.
            if (oldest.GetKind() == FragmentKind.Whole)
            {
                this.receiveBuffer.Dequeue();
                return oldest.GetBuffer().GetPureData();
            }

            // A Middle or Last fragment at the head cannot start a payload and is reported as an
            // error with its sequence, kind and the buffer's occupied count.
            if (oldest.GetKind() != FragmentKind.First)
            {
                string errMsg = string.Format(ResourceCipher.ReadEmbeddedString(41594), oldest.GetSequence(), (int)oldest.GetKind(), this.receiveBuffer.CountOccupied());
                throw new SessionException(errMsg);
            }

            bool complete = false;
            int totalLength = oldest.GetBuffer().Length;
            // sn counts fragments including the first; the fragment at position sn sits at
            // FirstSequence()+sn-1. With the first at 100, a Middle at 101 and a Last at 102, the
            // loop ends with sn = 3.
            UInt32 sn = 2;
            DataMessage msg = receiveBuffer.Get(receiveBuffer.FirstSequence() + sn - 1);
            while (msg != null)
            {
                totalLength += msg.GetBuffer().Length;
                if (msg.GetKind() == FragmentKind.Last)
                {
                    complete = true;
                    break;
                }
                sn += 1;
                msg = receiveBuffer.Get(receiveBuffer.FirstSequence() + sn - 1);
            }

            // A gap before the Last fragment leaves the buffer untouched, so a later call retries
            // once the gap is filled.
            if (!complete)
            {
                return null;
            }

            byte[] data = new byte[totalLength];
            int pos = 0;
            // Exactly sn fragments are dequeued, and each buffer slice is copied from its own
            // offset.
            for (UInt32 i = 0; i < sn; i++)
            {
                DataMessage part = this.receiveBuffer.Dequeue();
                Buffer.BlockCopy(part.GetBuffer().Data, part.GetBuffer().Offset, data, pos, part.GetBuffer().Length);
                pos += part.GetBuffer().Length;
            }

            this.lastDeliveredSequence = this.receiveBuffer.FirstSequence() - 1;
            return data;
        }


        /// <summary>
        /// ackSentInterval is time elapsed since the previous call. A single missing sequence is
        /// sent at once when it is new, and then only every 2000 units while it stays the same;
        /// this path does not advance the other timers.
        /// </summary>
        public void AdjustWindow(int ackSentInterval)
        {
            UInt64 id;
            UInt64 id2;
            List<UInt64> asks = this.receiveBuffer.GetMissingForward(50, out id, out id2);

            if (asks.Count == 1)
            {
                if (asks[0] == this.lastFirstMissing)
                {
                    this.sameMissingElapsed += ackSentInterval;
                    if (this.sameMissingElapsed >= 2000)
                    {
                        this.SendAckBatch(id, id2, asks.ToArray());
                        this.sameMissingElapsed = 0;
                    }
                    return;
                }

                this.lastFirstMissing = asks[0];
                this.sameMissingElapsed = 0;
                this.SendAckBatch(id, id2, asks.ToArray());
                return;
            }

            this.adjustElapsed += ackSentInterval;
            this.ackElapsed += ackSentInterval;
            // Several missing sequences are sent once per ackInterval and recorded for the next
            // adjustment.
            if (this.ackElapsed >= this.ackInterval)
            {
                this.SendAckBatch(id, id2, asks.ToArray());
                this.recentMissing.Add(asks);
                this.missingCount += asks.Count;
                this.ackElapsed = 0;
            }

            if (this.adjustElapsed >= 2000)
            {
                this.AdjustAckInterval();
                this.adjustElapsed = 0;
                this.missingCount = 0;
                this.recentMissing.Clear();
            }
        }

        private void SendAckBatch(UInt64 begin, UInt64 end, UInt64[] asks)
        {
            AckPacket packet = AckPacket.Create(begin, end, asks);
            byte[] bytes = packet.ToBytes();
            this.udpSocket.Send(bytes, this.remoteEndPoint);
        }

        private void AdjustAckInterval()
        {
            // At least two recorded entries are needed to compute a ratio.
            if (this.recentMissing.Count <= 1) return;

            // The multiplier is missingCount / (entries × 2.5), clamped to 0.9–1.2. With 4 entries
            // and 20 missing, 20/10 = 2 becomes 1.2, so an interval of 100 becomes 120. With 4
            // missing, 0.4 becomes 0.9 and 100 becomes 90.
            float num2 = this.missingCount / ((float)(this.recentMissing.Count * 2.5));
            if (num2 < 0.9)
            {
                num2 = 0.9f;
            }
            if (num2 > 1.2)
            {
                num2 = 1.2f;
            }

            this.ackInterval = (int)(num2 * this.ackInterval);

            // The result is kept within 10 to 1000.
            if (this.ackInterval > 1000)
            {
                this.ackInterval = 1000;
            }
            if (this.ackInterval < 10)
            {
                this.ackInterval = 10;
            }
        }

        public AckBatch TakeAckBatch()
        {
            // Returns null while busy, or when both range bounds are 0.
            if (this.isBusy)
            {
                return null;
            }

            UInt64 id;
            UInt64 id2;
            List<UInt64> asks = this.receiveBuffer.GetMissingForward(50, out id, out id2);
            if (id == 0 && id2 == 0)
            {
                return null;
            }

            // A lone missing sequence is suppressed for 50 calls and returned on the 51st; any
            // other count resets the counter and returns at once.
            if (asks.Count == 1)
            {
                if (this.repeatCount < 50)
                {
                    this.repeatCount++;
                    return null;
                }
                this.repeatCount = 0;
                return new AckBatch(id, id2, asks.ToArray());
            }

            this.repeatCount = 0;
            return new AckBatch(id, id2, asks.ToArray());
        }

        public PeerSnapshot GetStatusSnapshot()
        {
            UInt64 asksbegin, asksEnd;

            // Only the range bounds go into the snapshot, so one missing sequence is enough.
            List<UInt64> unacked = receiveBuffer.GetMissingForward(1, out asksbegin, out asksEnd);

            return new PeerSnapshot(this.status, this.remoteEndPoint, this.userName, this.connectedAt, this.ackInterval, asksbegin, asksEnd, this.receiveBuffer.CountOccupied());
        }

        public void CheckTimeout()
        {
            TimeSpan elapse = DateTime.Now - this.lastActivity;

            // Idle time covers both incoming packets and TouchActivity calls.
            if (elapse.TotalSeconds > 30.0) // 三十秒没数据
            {
                this.Close(CloseReason.kcp_timeout_notify, true);
            }
        }

        public void Close(CloseReason reason, bool notify)
        {
            lock (this.closeLock)
            {
                // Only the first Close gets past this check; the handler runs outside the lock.
                if (this.closing)
                {
                    return;
                }

                this.closing = true;
            }

            // A local copy keeps the delegate fixed if a handler is removed between the null check
            // and the call.
            CbGeneric<ConnectionBase, CloseReason> handler = this.stateChanged;
            if (notify && (handler != null))
            {
                handler(this, reason);
            }
        }

        public void AddDataReceived(CbGeneric<ConnectionBase, byte[]> handler)
        {
            this.dataReceived += handler;
        }

        public void RemoveDataReceived(CbGeneric<ConnectionBase, byte[]> handler)
        {
            this.dataReceived -= handler;
        }

        public void AddStateChanged(CbGeneric<ConnectionBase, CloseReason> handler)
        {
            this.stateChanged += handler;
        }

        public void RemoveStateChanged(CbGeneric<ConnectionBase, CloseReason> handler)
        {
            this.stateChanged -= handler;
        }

        private void OnDataReceived(byte[] data)
        {
            // Same local-copy pattern as in Close.
            CbGeneric<ConnectionBase, byte[]> handler = this.dataReceived;
            if (handler != null)
            {
                handler(this, data);
            }
        }
        #endregion
    }
}
