/*
 * Sends application byte arrays to one remote endpoint over UDP as sequenced packets that can be
 * retransmitted. Send splits data into fragments under sendLock, waits while the window or pending
 * store is full, gives each fragment the next sequence number and keeps its bytes in pendingStore.
 * UpdatePeerRtt takes incoming ack batches and resends the sequences they list as missing. A
 * periodic Tick resends a record from the store, closes the channel when that record is over 30
 * seconds old, and every 10 seconds retunes pendingLimit from how fresh sends compare with
 * resends. Close runs once and notifies handlers registered through AddClosed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Net;
using System.Threading;
using ESBasic;
using ESBasic.Collections;
using T834bTREPYIvernURDs;
using UuShuTCzd5Y0dFv5N4o;
using eYivfXRrU3l0aDdkhWe;
using f3S6gtRuQWE9ZpbaOrP;
using C2ukJrR1yHUm1wtOimZ;
using dUrvIIRjva67oJymW9a;
using Records;
using Tables;
using Sessions;

namespace ReliableUdp
{
    internal class ReliableChannel : ConnectionBase //发送类
    {
        /// <summary>
        /// Upper bound on how far sequence may run ahead of the value ok9xUqZ7LTq returns on
        /// lastAck; see IsWindowFull.
        /// </summary>
        private int windowSize;
        private int fragmentSize;
        /// <summary>
        /// Last sequence number handed out; SendPacket increments it before each send, under
        /// sendLock.
        /// </summary>
        private ulong sequence;
        private object sendLock;
        private Transport5.UdpSocket udpSocket;
        private Protocol.AckBatch lastAck;
        private PacketStore<MessageRecord> pendingStore;
        private CbGeneric<ConnectionBase, CloseReason> CloseEvent;
        /// <summary>
        /// Volatile because Send, SendPacket and Tick read it without taking closeLock.
        /// </summary>
        private volatile bool isClosed;
        private DateTime createdAt;
        private IPEndPoint remoteEndPoint;
        private string sessionKey;
        /// <summary>
        /// Cap on pendingStore's count, retuned by AdjustPendingLimit to between 20 and 200.
        /// </summary>
        private int pendingLimit;
        /// <summary>
        /// The shown code raises this only when a stored packet is sent again, in Tick or
        /// ResendMissing.
        /// </summary>
        private uint sentCount;
        private bool ready;
        private DateTime lastActivity;
        private ushort mtu;
        /// <summary>
        /// Milliseconds accumulated from Tick since the last AdjustPendingLimit.
        /// </summary>
        private int elapsedMs;
        private ulong sentCountAtLastAdjust;
        /// <summary>
        /// Fresh packets sent since the last adjustment; SendSegment raises it and Tick resets it.
        /// </summary>
        private int packetsSinceAdjust;
        /// <summary>
        /// Sequences resent by the previous ResendMissing call; swapped with currentResent at the
        /// end of each call.
        /// </summary>
        private SortedArray<ulong> previousResent;
        private SortedArray<ulong> currentResent;
        private object ackLock;
        private readonly object closeLock = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddClosed(CbGeneric<ConnectionBase, CloseReason> handler)
        {
            // Lock-free add: if another thread replaced CloseEvent between the read and the
            // exchange, the loop retries with the newer delegate so no handler is lost.
            CbGeneric<ConnectionBase, CloseReason> current = this.CloseEvent;
            CbGeneric<ConnectionBase, CloseReason> expected;
            do
            {
                expected = current;
                CbGeneric<ConnectionBase, CloseReason> combined = (CbGeneric<ConnectionBase, CloseReason>)Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange(ref this.CloseEvent, combined, expected);
            }
            while ((object)current != expected);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveClosed(CbGeneric<ConnectionBase, CloseReason> handler)
        {
            // Same compare-and-swap retry as AddClosed, but removing the handler.
            CbGeneric<ConnectionBase, CloseReason> current = this.CloseEvent;
            CbGeneric<ConnectionBase, CloseReason> expected;
            do
            {
                expected = current;
                CbGeneric<ConnectionBase, CloseReason> remaining = (CbGeneric<ConnectionBase, CloseReason>)Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange(ref this.CloseEvent, remaining, expected);
            }
            while ((object)current != expected);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAlive()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsClosed()
        {
            return this.isClosed;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime CreatedAt()
        {
            return this.createdAt;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPEndPoint RemoteEndPoint()
        {
            return this.remoteEndPoint;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SessionKey()
        {
            return this.sessionKey;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendingLimit()
        {
            return this.pendingLimit;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint SentCount()
        {
            return this.sentCount;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsReady()
        {
            return this.ready;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime LastActivity()
        {
            return this.lastActivity;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort Mtu()
        {
            return this.mtu;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close(CloseReason reason, bool notify)
        {
            // The lock makes only the first caller flip isClosed; later calls return before
            // notifying, so handlers run at most once.
            lock (this.closeLock)
            {
                if (this.isClosed)
                {
                    return;
                }
                this.isClosed = true;
            }
            // Handlers are read into a local and called outside the lock; with notify false the
            // channel closes without calling them.
            CbGeneric<ConnectionBase, CloseReason> handler = this.CloseEvent;
            if (notify && handler != null)
            {
                handler(this, reason);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Send(byte[] data)
        {
            if (this.isClosed)
            {
                return;
            }
            // Holding sendLock for the whole message keeps its fragments on consecutive sequence
            // numbers, unmixed with other messages, and stops SetMtu changing fragmentSize
            // mid-message.
            lock (this.sendLock)
            {
                this.SendFragments(data);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendFragments(byte[] data)
        {
            // Data no longer than fragmentSize, including an empty array, goes as one Whole
            // packet.
            if (data.Length <= this.fragmentSize)
            {
                this.SendPacket(data, 0, data.Length, FragmentKind.Whole);
                return;
            }
            // Ceiling division: 2500 bytes with fragmentSize 1000 gives 2 + 1 = 3 fragments, sent
            // as First (0–999), Middle (1000–1999) and Last (the remaining 500 bytes).
            int fragmentCount = ((data.Length / this.fragmentSize) + (((data.Length % this.fragmentSize) == 0) ? 0 : 1));
            for (int index = 0; (index < fragmentCount); index++)
            {
                if (index < (fragmentCount - 1))
                {
                    FragmentKind kind = (index == 0) ? FragmentKind.First : FragmentKind.Middle;
                    this.SendPacket(data, (index * this.fragmentSize), this.fragmentSize, kind);
                }
                else
                {
                    this.SendPacket(data, (index * this.fragmentSize), (data.Length - (index * this.fragmentSize)), FragmentKind.Last);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendPacket(byte[] data, int offset, int count, FragmentKind kind)
        {
            if (this.isClosed)
            {
                return;
            }
            // Blocks the sending thread, still holding sendLock, polling every 2 ms until there is
            // room for one packet or the channel closes.
            while (this.IsWindowFull(1))
            {
                Thread.Sleep(2);
                if (this.isClosed)
                {
                    return;
                }
            }
            // While no sequence number has been handed out yet, a Middle or Last fragment is
            // dropped without consuming a number.
            if ((this.sequence == 0)
                        && ((kind == FragmentKind.Middle)
                        || (kind == FragmentKind.Last)))
            {
                return;
            }
            this.sequence++;
            try
            {
                this.SendSegment(this.sequence, data, offset, count, kind);
            }
            catch (Exception)
            {
                // A failed send closes the channel instead of throwing to the caller; the sequence
                // number stays consumed.
                this.Close(CloseReason.SendError, true);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsWindowFull(int count)
        {
            if (this.IsPendingFull(count))
            {
                return true;
            }
            // Full when sequence + count - ok9xUqZ7LTq() reaches windowSize; with sequence 50,
            // count 1, acked value 20 and windowSize 32, 31 < 32 so one more packet may go.
            return (ulong)((long)this.sequence + count - (long)this.lastAck.ok9xUqZ7LTq()) >= (ulong)(long)this.windowSize;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPendingFull(int count)
        {
            // Also full when the store's own SUdxpJpFtTF check says count more records do not fit.
            return ((this.pendingStore.d8HxpuXQ695() >= this.pendingLimit)
                        || this.pendingStore.SUdxpJpFtTF(count));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendSegment(ulong seq, byte[] data, int offset, int count, FragmentKind kind)
        {
            DataBuffer buffer = new DataBuffer(data, offset, count);
            AckPacket packet = AckPacket.RpExXxoucOT(seq, buffer, kind);
            byte[] bytes = packet.zI8xXsnGYup();
            MessageRecord record = new MessageRecord(bytes, seq);
            // The record is stored before the socket send, so it can still be resent by Tick or
            // ResendMissing if the datagram is lost.
            this.pendingStore.Uqcxpy5R7c1(seq, record);
            this.udpSocket.Send(bytes, this.remoteEndPoint);
            this.packetsSinceAdjust++;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProbeMtu()
        {
            // Sends every preset size twice, 400 ms then 100 ms after the previous send, blocking
            // the caller for about half a second per size.
            for (int index = 0; (index < PresetTable.GetTable().Length); index++)
            {
                ushort size = PresetTable.GetTable()[index];
                Thread.Sleep(400);
                this.SendDatagram(size);
                Thread.Sleep(100);
                this.SendDatagram(size);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendDatagram(ushort size)
        {
            // Subtracts 44 from the requested size: 1500 yields a 1456-byte payload argument.
            ushort payloadSize = (ushort) ((size - 40) - 4);
            AckPacket packet = AckPacket.U2ixXqwQl4I(payloadSize);
            byte[] bytes = packet.zI8xXsnGYup();
            this.udpSocket.Send(bytes, this.remoteEndPoint);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMtu(ushort value)
        {
            lock (this.sendLock)
            {
                // The MTU only ever grows; a smaller or equal value is ignored.
                if (value <= this.mtu)
                {
                    return;
                }
                this.mtu = value;
                // Fragment size is the MTU minus 44 and minus DataMessage.vqPxUURSh9B, so a larger
                // MTU directly enlarges each fragment.
                this.fragmentSize = (((this.mtu - 40) - 4) - DataMessage.vqPxUURSh9B);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Tick(int elapsed)
        {
            if (this.isClosed)
            {
                return;
            }
            // Each Tick resends the record cFExpYvvNdJ returns, counting it in sentCount.
            MessageRecord oldest = this.pendingStore.cFExpYvvNdJ();
            if (oldest != null)
            {
                TimeSpan age = (DateTime.Now - oldest.GetTimestamp());
                // That record being older than 30 seconds closes the channel with ResendTimeout.
                if ((age.TotalSeconds > 30))
                {
                    this.Close(CloseReason.ResendTimeout, true);
                    return;
                }
                this.udpSocket.Send(oldest.GetPayload(), this.remoteEndPoint);
                this.sentCount++;
            }
            this.elapsedMs += elapsed;
            // Adjustment runs only once at least 10000 ms of elapsed time have accumulated; the
            // counters reset afterwards.
            if ((this.elapsedMs < 10000))
            {
                return;
            }
            this.AdjustPendingLimit();
            this.elapsedMs = 0;
            this.sentCountAtLastAdjust = this.sentCount;
            this.packetsSinceAdjust = 0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdjustPendingLimit()
        {
            // Resends since the last adjustment, measured as the growth of sentCount.
            int resent = (int) (this.sentCount - this.sentCountAtLastAdjust);
            // No traffic at all leaves the limit unchanged apart from the clamps below.
            if ((this.packetsSinceAdjust == 0)
                        && (resent == 0))
            {
            }
            else if (this.packetsSinceAdjust == 0)
            {
                // Only resends and no fresh packets: limit shrinks by 20%, e.g. 100 to 80.
                this.pendingLimit = (int) (this.pendingLimit * 0.8);
            }
            else if (resent == 0)
            {
                // Fresh packets with no resends: limit grows by 20%, e.g. 100 to 120.
                this.pendingLimit = (int) (this.pendingLimit * 1.2);
            }
            else
            {
                // Ratio of fresh packets to twice the resends, clamped to 0.9–1.2; 300 fresh and
                // 100 resent gives 1.5, clamped to 1.2, so 100 becomes 120.
                float ratio = ((float) this.packetsSinceAdjust / (float) (resent * 2));
                if (ratio < 0.9)
                {
                    ratio = 0.9f;
                }
                if (ratio > 1.2)
                {
                    ratio = 1.2f;
                }
                this.pendingLimit = (int) (this.pendingLimit * ratio);
            }
            if (this.pendingLimit > 200)
            {
                this.pendingLimit = 200;
            }
            if (this.pendingLimit < 20)
            {
                this.pendingLimit = 20;
            }
            int minimumLimit = 100;
            // After the 20–200 clamp, an MTU of 4352 or more keeps the limit at least 100.
            if ((this.mtu >= 4352)
                        && (this.pendingLimit < minimumLimit))
            {
                this.pendingLimit = minimumLimit;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePeerRtt(Protocol.AckBatch ack, bool markReady)
        {
            // Activity is stamped before the staleness check, so even an out-of-date batch keeps
            // CheckIdle from closing the channel.
            this.lastActivity = DateTime.Now;
            if (markReady)
            {
                this.ready = true;
            }
            // Batches whose ok9xUqZ7LTq value is below the stored one are ignored; an equal value
            // is accepted and processed.
            if (ack.ok9xUqZ7LTq() < this.lastAck.ok9xUqZ7LTq())
            {
                return;
            }
            this.lastAck = ack;
            this.ResendMissing(ack.ok9xUqZ7LTq(), ack.EHSxU9P2AHY(), ack.Ot5xUSrijdP());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResendMissing(ulong ackedSeq, ulong peerValue, ulong[] missing)
        {
            // Returns before the set swap, so an empty list leaves previousResent as it was.
            if (missing.Length == 0)
            {
                return;
            }
            lock (this.ackLock)
            {
                for (int index = 0; (index < missing.Length); index++)
                {
                    ulong seq = missing[index];
                    if (index == 0)
                    {
                        // Before the first missing sequence, the store is given seq - 1 through
                        // G7OxpeoW0WS.
                        this.pendingStore.G7OxpeoW0WS((seq - 1));
                    }
                    MessageRecord record = this.pendingStore.yTqxpOLvkv4(seq);
                    // A sequence resent by the previous call is skipped this time, so a packet
                    // that stays missing is resent at most every other batch.
                    if ((record != null)
                                && !((SortedArray2<ulong>)this.previousResent).Contains(seq))
                    {
                        this.udpSocket.Send(record.GetPayload(), this.remoteEndPoint);
                        ((SortedArray2<ulong>)this.currentResent).Add(seq);
                        this.sentCount++;
                    }
                    if (index < (missing.Length - 1))
                    {
                        // Covers the gap between consecutive missing entries: for [5, 9] the store
                        // gets dHoxpnPRfKf(6, 8).
                        this.pendingStore.dHoxpnPRfKf((seq + 1), (missing[(index + 1)] - 1));
                    }
                }
                // Swapping makes this call's resends the skip set for the next call and empties
                // the other set for reuse.
                SortedArray<ulong> swap = this.previousResent;
                this.previousResent = this.currentResent;
                this.currentResent = swap;
                ((SortedArray2<ulong>)this.currentResent).Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PeerSession GetConnectionInfo()
        {
            // Stays 0 when the store returns no record.
            ulong oldestId = 0;
            MessageRecord oldest = this.pendingStore.cFExpYvvNdJ();
            if (oldest != null)
            {
                oldestId = oldest.GetMessageId();
            }
            PeerSession info = new PeerSession(this.remoteEndPoint, this.sessionKey, this.createdAt, this.pendingLimit, this.pendingStore.d8HxpuXQ695(), oldestId, (ulong)this.sentCount, this.sequence, this.lastAck.EHSxU9P2AHY(), 0u, this.mtu, 0ul, 0ul, 0ul);
            return info;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckIdle()
        {
            // Compares against lastActivity, which UpdatePeerRtt sets when an ack batch arrives.
            TimeSpan idle = (DateTime.Now - this.lastActivity);
            if ((idle.TotalSeconds > 30))
            {
                this.Close(CloseReason.Timeout, true);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveLoop()
        {
            // Builds one packet with AckPacket.qSOxX5fk0wV and sends it once; nothing is received
            // or looped here.
            AckPacket packet = AckPacket.qSOxX5fk0wV();
            byte[] bytes = packet.zI8xXsnGYup();
            this.udpSocket.Send(bytes, this.remoteEndPoint);
        }
    }
}
