/*
 * Delivers byte messages to one remote endpoint over a UDP channel, with resending until they are
 * acknowledged. Send takes sendLocker and cuts a message into chunks marked Single, FirstChunk,
 * ManyChunk or LastChunk. SendChunk waits while the window or buffer is full, then SendFrame
 * numbers each frame, keeps it in pendingBuffer and sends it. OnAck and ProcessAck use
 * acknowledgement id lists to trim pendingBuffer and resend listed frames. OnTick, called with
 * elapsed time, resends one pending record, closes a blocked channel and resizes the window every
 * ten seconds; every path checks the closing flag that Close sets once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using ESBasic;
using ESBasic.Collections;
using Buffering;
using Messages;
using Session.Records;
using LOFbR0Uz6lhO2JCcNaC;
using Network.Defaults;
using FramedMessages;
using rcEgQin8C1UEV3kYROa;
using RdEIjMUFVOaTRKkLhIH;
using Records.Peers;
using SNissDnXYQYTXfSj54O;
using IdListMessages;

namespace ReliableTransport
{
	internal class ReliableChannel : ChannelBase
	{
		/// <summary>
		/// MustWait blocks a send when the distance from the last acknowledgement's source id to
		/// the next sequence id reaches this value.
		/// </summary>
		private int maxPendingCount;

		/// <summary>
		/// Largest payload per frame; SetPacketSize recomputes it under sendLocker so it cannot
		/// change partway through a message.
		/// </summary>
		private int chunkSize;

		/// <summary>
		/// Id of the last frame sent; SendChunk increments it before each send, so the first frame
		/// gets 1.
		/// </summary>
		private ulong sequenceId;

		private object sendLocker;

		private UdpChannelBase udpChannel;

		/// <summary>
		/// Only replaced by an acknowledgement whose source id is not lower than the stored one.
		/// </summary>
		private IdListPacket lastAck;

		/// <summary>
		/// Sent frames keyed by sequence id, kept for resending from OnTick and ProcessAck.
		/// </summary>
		private RingBuffer<SessionRecord> pendingBuffer;

		private CbGeneric<ChannelBase, CloseReason> closedHandlers;

		private volatile bool closing;

		private readonly object closeLock = new object();

		private DateTime createdAt;

		private IPEndPoint remoteEndPoint;

		private string label;

		private int windowSize;

		private uint resendCount;

		private bool hasRecentAck;

		private DateTime lastAckTime;

		private ushort packetSize;

		private int elapsedSinceAdjust;

		/// <summary>
		/// Value of resendCount at the last window adjustment, so AdjustWindowSize counts only the
		/// resends since then.
		/// </summary>
		private ulong resendCountAtAdjust;

		private int sentCount;

		/// <summary>
		/// Ids resent for the previous acknowledgement; ProcessAck skips them so one id is not
		/// resent for two acknowledgements in a row.
		/// </summary>
		private SortedArray<ulong> resentIds;

		private SortedArray<ulong> nextResentIds;

		private object ackLocker;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddClosedHandler(CbGeneric<ChannelBase, CloseReason> handler)
		{
			// Lock-free add: if another thread changes the delegate between the read and the
			// exchange, CompareExchange returns the newer value and the loop combines again.
			CbGeneric<ChannelBase, CloseReason> current = this.closedHandlers;
			CbGeneric<ChannelBase, CloseReason> previous;
			do
			{
				previous = current;
				current = Interlocked.CompareExchange(ref this.closedHandlers, (CbGeneric<ChannelBase, CloseReason>)Delegate.Combine(previous, handler), previous);
			}
			while (current != previous);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveClosedHandler(CbGeneric<ChannelBase, CloseReason> handler)
		{
			CbGeneric<ChannelBase, CloseReason> current = this.closedHandlers;
			CbGeneric<ChannelBase, CloseReason> previous;
			do
			{
				previous = current;
				// Removing a handler that is not in the list leaves the delegate unchanged and
				// ends the loop after one pass.
				current = Interlocked.CompareExchange(ref this.closedHandlers, (CbGeneric<ChannelBase, CloseReason>)Delegate.Remove(previous, handler), previous);
			}
			while (current != previous);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsOpen()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsClosing()
		{
			return closing;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public DateTime CreatedAt()
		{
			return createdAt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public IPEndPoint RemoteEndPoint()
		{
			return remoteEndPoint;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string Label()
		{
			return label;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int WindowSize()
		{
			return windowSize;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public uint ResendCount()
		{
			return resendCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool HasRecentAck()
		{
			return hasRecentAck;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public DateTime LastAckTime()
		{
			return lastAckTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public ushort PacketSize()
		{
			return packetSize;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close(CloseReason reason, bool notify)
		{
			// The flag is set under a lock before the handlers run, so Send and SendChunk stop
			// accepting data and a second call, on any thread, returns at once.
			lock (this.closeLock)
			{
				if (closing)
				{
					return;
				}
				closing = true;
			}
			// Handlers are read after the flag is set, and notify false closes without calling
			// them.
			CbGeneric<ChannelBase, CloseReason> handler = this.closedHandlers;
			if (notify && handler != null)
			{
				handler(this, reason);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Send(byte[] data)
		{
			// Checked without the lock so a closed channel does not queue behind a sender that is
			// still waiting in SendChunk.
			if (closing)
			{
				return;
			}
			lock (sendLocker)
			{
				// Holding sendLocker for the whole message keeps its chunks on consecutive
				// sequence ids, unmixed with other messages.
				this.SendInChunks(data);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendInChunks(byte[] data)
		{
			if (data.Length <= chunkSize)
			{
				this.SendChunk(data, 0, data.Length, IPacketOptions.Single);
				return;
			}
			// Ceiling division: with 2500 bytes and chunkSize 1000, count is 3, sent as FirstChunk
			// 0..999, ManyChunk 1000..1999 and LastChunk 2000..2499 of 500 bytes.
			int count = data.Length / chunkSize + ((data.Length % chunkSize == 0) ? 0 : 1);
			for (int i = 0; i < count; i++)
			{
				if (i < count - 1)
				{
					IPacketOptions kind;
					if (i == 0)
					{
						kind = IPacketOptions.FirstChunk;
					}
					else
					{
						kind = IPacketOptions.ManyChunk;
					}
					this.SendChunk(data, i * chunkSize, chunkSize, kind);
				}
				else
				{
					this.SendChunk(data, i * chunkSize, data.Length - i * chunkSize, IPacketOptions.LastChunk);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendChunk(byte[] data, int offset, int count, IPacketOptions kind)
		{
			if (closing)
			{
				return;
			}
			// Polls every 2 ms until the window frees up, giving up if the channel closes while
			// waiting.
			while (this.MustWait(1))
			{
				Thread.Sleep(2);
				if (closing)
				{
					return;
				}
			}
			// A ManyChunk or LastChunk cannot be the first frame on the channel, so it is dropped
			// while no frame has been sent.
			if (this.sequenceId == 0uL && (kind == IPacketOptions.ManyChunk || kind == IPacketOptions.LastChunk))
			{
				return;
			}
			this.sequenceId += 1uL;
			try
			{
				this.SendFrame(this.sequenceId, data, offset, count, kind);
			}
			catch (Exception)
			{
				// Any send failure closes the channel with MemberError, after the sequence id was
				// already used.
				this.Close(CloseReason.MemberError, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MustWait(int count)
		{
			if (this.IsPendingFull(count))
			{
				return true;
			}
			// Example: sequenceId 150, acknowledged source id 60, count 1 and maxPendingCount 100
			// give 91, so no wait.
			return this.sequenceId + (ulong)count - this.lastAck.GetSourceId() >= (ulong)this.maxPendingCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsPendingFull(int count)
		{
			return this.pendingBuffer.CountItems() >= this.windowSize || this.pendingBuffer.LacksRoomFor(count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendFrame(ulong id, byte[] data, int offset, int count, IPacketOptions kind)
		{
			DataBuffer dataBuffer = new DataBuffer(data, offset, count);
			Packet packet = Packet.FromBuffer(id, dataBuffer, kind);
			byte[] bytes = packet.ToBytes();
			// Stored before the send, so the frame can be resent from the buffer even if this
			// datagram is lost.
			this.pendingBuffer.Store(id, new SessionRecord(bytes, id));
			this.udpChannel.Send(bytes, this.remoteEndPoint);
			this.sentCount++;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProbeMtu()
		{
			// Probes each size in the MTU table twice, 400 ms and then 100 ms apart, without
			// sequence ids or the pending buffer.
			for (int i = 0; i < MtuDefaults.GetMtuTable().Length; i++)
			{
				ushort size = MtuDefaults.GetMtuTable()[i];
				Thread.Sleep(400);
				this.SendPacket(size);
				Thread.Sleep(100);
				this.SendPacket(size);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendPacket(ushort size)
		{
			// Example: size 1500 gives a payload of 1456 bytes.
			ushort payloadSize = (ushort)(size - 40 - 4);
			byte[] bytes = Packet.FromRawBytes(payloadSize).ToBytes();
			this.udpChannel.Send(bytes, this.remoteEndPoint);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetPacketSize(ushort size)
		{
			lock (sendLocker)
			{
				// Only grows: a size not above the current one is ignored.
				if (size <= packetSize)
				{
					return;
				}
				packetSize = size;
				this.chunkSize = packetSize - 40 - 4 - FramedMessage.HeaderSize;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnTick(int elapsedMilliseconds)
		{
			if (closing)
			{
				return;
			}
			// The record returned here is checked for staleness and, if fresh enough, resent once
			// per tick.
			SessionRecord record = this.pendingBuffer.CHh4IK3Uiog();
			if (record != null)
			{
				TimeSpan timeSpan = DateTime.Now - record.GetLastSeen();
				// Over 30 seconds since the record's last-seen time closes the channel as Blocked.
				if (timeSpan.TotalSeconds > 30.0)
				{
					this.Close(CloseReason.Blocked, true);
					return;
				}
				this.udpChannel.Send(record.GetPayload(), this.remoteEndPoint);
				this.resendCount += 1u;
			}
			this.elapsedSinceAdjust += elapsedMilliseconds;
			// Elapsed time adds up across ticks; with 100 ms ticks the window is resized every
			// 100th tick, then its counters restart.
			if (this.elapsedSinceAdjust >= 10000)
			{
				this.AdjustWindowSize();
				this.elapsedSinceAdjust = 0;
				this.resendCountAtAdjust = this.resendCount;
				this.sentCount = 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdjustWindowSize()
		{
			// Resends since the last adjustment, counted from OnTick and ProcessAck alike.
			int resent = (int)(this.resendCount - this.resendCountAtAdjust);
			if (this.sentCount == 0 && resent == 0)
			{
			}
			else if (this.sentCount == 0)
			{
				this.windowSize = (int)((double)this.windowSize * 0.8);
			}
			else if (resent == 0)
			{
				// With sends and no resends the window grows by 20%, e.g. 50 to 60; with resends
				// and no sends it shrinks by 20%.
				this.windowSize = (int)((double)this.windowSize * 1.2);
			}
			else
			{
				// Example: 100 sent and 40 resent give 1.25, capped at 1.2; 30 sent and 20 resent
				// give 0.75, raised to 0.9.
				float ratio = (float)this.sentCount / (float)(resent * 2);
				if (ratio < 0.9)
				{
					ratio = 0.9f;
				}
				if (ratio > 1.2)
				{
					ratio = 1.2f;
				}
				this.windowSize = (int)((float)this.windowSize * ratio);
			}
			// Whatever branch ran, the window ends between 20 and 200, and at least 100 once
			// packetSize reaches 4352.
			if (this.windowSize > 200)
			{
				this.windowSize = 200;
			}
			if (this.windowSize < 20)
			{
				this.windowSize = 20;
			}
			int minWindowSize = 100;
			if (this.packetSize >= 4352 && this.windowSize < minWindowSize)
			{
				this.windowSize = minWindowSize;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnAck(IdListPacket ack, bool recent)
		{
			// Any acknowledgement refreshes lastAckTime for CheckTimeout, even one ignored below
			// as stale.
			this.lastAckTime = DateTime.Now;
			if (recent)
			{
				this.hasRecentAck = true;
			}
			if (ack.GetSourceId() < this.lastAck.GetSourceId())
			{
				return;
			}
			this.lastAck = ack;
			this.ProcessAck(ack.GetSourceId(), ack.GetTargetId(), ack.GetIds());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessAck(ulong sourceId, ulong targetId, ulong[] ids)
		{
			if (ids.Length == 0)
			{
				return;
			}
			lock (this.ackLocker)
			{
				for (int i = 0; i < ids.Length; i++)
				{
					ulong id = ids[i];
					if (i == 0)
					{
						// Ranges pass the ids strictly between neighbours: ids [5, 8, 9] call
						// MYf4IRD0xev(4), then MX64I2H53nI(6, 7) and MX64I2H53nI(9, 8).
						this.pendingBuffer.MYf4IRD0xev(id - 1uL);
					}
					SessionRecord record = this.pendingBuffer.GetItem(id);
					if (record != null && !this.resentIds.Contains(id))
					{
						this.udpChannel.Send(record.GetPayload(), this.remoteEndPoint);
						this.nextResentIds.Add(id);
						this.resendCount += 1u;
					}
					if (i < ids.Length - 1)
					{
						this.pendingBuffer.MX64I2H53nI(id + 1uL, ids[i + 1] - 1uL);
					}
				}
				// Swapping makes this pass's resends the skip set for the next acknowledgement and
				// empties the other set for reuse.
				SortedArray<ulong> sortedArray = this.resentIds;
				this.resentIds = this.nextResentIds;
				this.nextResentIds = sortedArray;
				this.nextResentIds.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PeerRecord CreateSnapshot()
		{
			ulong oldestId = 0uL;
			SessionRecord record = this.pendingBuffer.CHh4IK3Uiog();
			if (record != null)
			{
				// Stays 0 when no pending record is returned.
				oldestId = record.GetSessionId();
			}
			return new PeerRecord(this.remoteEndPoint, this.label, this.createdAt, this.windowSize, this.pendingBuffer.CountItems(), oldestId, (ulong)this.resendCount, this.sequenceId, this.lastAck.GetTargetId(), 0u, this.packetSize, 0uL, 0uL, 0uL);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CheckTimeout()
		{
			TimeSpan timeSpan = DateTime.Now - this.lastAckTime;
			// No acknowledgement for over 30 seconds closes the channel with reason Closed.
			if (timeSpan.TotalSeconds > 30.0)
			{
				this.Close(CloseReason.Closed, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendControlPacket()
		{
			// Sent outside the pending buffer, so it uses no sequence id and is never resent.
			Packet packet = Packet.FromTimestamp();
			byte[] array = packet.ToBytes();
			this.udpChannel.Send(array, this.remoteEndPoint);
		}
	}
}
