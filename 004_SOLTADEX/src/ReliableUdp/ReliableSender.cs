/*
 * Collects incoming framed messages by id, rebuilds them into whole byte arrays in id order and
 * moves those into a bounded receive queue, while also reporting gaps back to the peer. Enqueue
 * stores each frame and drains the buffer through ProcessQueue and NextMessage. NextMessage
 * returns a Single frame at once, or a Begin..End run once every frame of it is present. A
 * periodic caller drives AdjustWindow, which sends acks listing missing ids and retunes
 * windowSize, as well as NextBatch and CheckTimeout. Close runs once and raises the closed
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Buffering;
using FramedMessages;
using IdListMessages;
using Messages;
using PacketErrors;
using Resources;
using WireMessages;

namespace ReliableUdp
{
    internal class ReliableSender : ChannelBase
    {
    	/// <summary>
    	/// Adds a handler without a lock: it combines onto the value last read and swaps that in
    	/// only if the field still holds it, otherwise retrying with the newer value, so concurrent
    	/// adds are not lost.
    	/// </summary>
    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void AddDataSentHandler(ESBasic.CbGeneric<ChannelBase, byte[]> handler)
    	{
    		ESBasic.CbGeneric<ChannelBase, byte[]> current = this.dataSent;
    		for (;;)
    		{
    			ESBasic.CbGeneric<ChannelBase, byte[]> expected = current;
    			ESBasic.CbGeneric<ChannelBase, byte[]> value = (ESBasic.CbGeneric<ChannelBase, byte[]>)Delegate.Combine(expected, handler);
    			current = Interlocked.CompareExchange<ESBasic.CbGeneric<ChannelBase, byte[]>>(ref this.dataSent, value, expected);
    			if (current == expected)
    			{
    				break;
    			}
    		}
    	}

    	/// <summary>
    	/// Same compare-and-swap retry as the add method, but removes the handler.
    	/// </summary>
    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void RemoveDataSentHandler(ESBasic.CbGeneric<ChannelBase, byte[]> handler)
    	{
    		ESBasic.CbGeneric<ChannelBase, byte[]> current = this.dataSent;
    		for (;;)
    		{
    			ESBasic.CbGeneric<ChannelBase, byte[]> expected = current;
    			ESBasic.CbGeneric<ChannelBase, byte[]> value = (ESBasic.CbGeneric<ChannelBase, byte[]>)Delegate.Remove(expected, handler);
    			current = Interlocked.CompareExchange<ESBasic.CbGeneric<ChannelBase, byte[]>>(ref this.dataSent, value, expected);
    			if (current == expected)
    			{
    				break;
    			}
    		}
    	}

    	/// <summary>
    	/// Subscribes to the closed event with the same retry loop as the data handlers.
    	/// </summary>
    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void AddClosedHandler(ESBasic.CbGeneric<ChannelBase, CloseReason> handler)
    	{
    		ESBasic.CbGeneric<ChannelBase, CloseReason> current = this.closed;
    		for (;;)
    		{
    			ESBasic.CbGeneric<ChannelBase, CloseReason> expected = current;
    			ESBasic.CbGeneric<ChannelBase, CloseReason> value = (ESBasic.CbGeneric<ChannelBase, CloseReason>)Delegate.Combine(expected, handler);
    			current = Interlocked.CompareExchange<ESBasic.CbGeneric<ChannelBase, CloseReason>>(ref this.closed, value, expected);
    			if (current == expected)
    			{
    				break;
    			}
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void RemoveClosedHandler(ESBasic.CbGeneric<ChannelBase, CloseReason> handler)
    	{
    		ESBasic.CbGeneric<ChannelBase, CloseReason> current = this.closed;
    		for (;;)
    		{
    			ESBasic.CbGeneric<ChannelBase, CloseReason> expected = current;
    			ESBasic.CbGeneric<ChannelBase, CloseReason> value = (ESBasic.CbGeneric<ChannelBase, CloseReason>)Delegate.Remove(expected, handler);
    			current = Interlocked.CompareExchange<ESBasic.CbGeneric<ChannelBase, CloseReason>>(ref this.closed, value, expected);
    			if (current == expected)
    			{
    				break;
    			}
    		}
    	}

        /// <summary>
        /// Holds received frames keyed by message id until NextMessage removes them in order.
        /// </summary>
        private FrameBuffer<FramedMessage> frameBuffer;

        /// <summary>
        /// Bounded destination for rebuilt messages; ProcessQueue stops filling it once IsFull is
        /// true.
        /// </summary>
        private BufferedReceiver<byte[]> messageQueue;

        private ulong lastDeliveredId;

        private UdpChannelBase udpChannel;

        private ESBasic.CbGeneric<ChannelBase, byte[]> dataSent;

        private ESBasic.CbGeneric<ChannelBase, CloseReason> closed;

        private byte category;

        private volatile bool isClosed;

        private DateTime startTime;

        private IPEndPoint remoteEndPoint;

        private string sessionKey;

        private int windowSize;

        private DateTime lastActivity;

        private bool isSuspended;

        private bool isProcessing;

        /// <summary>
        /// Guards only the handover of isProcessing; the drain itself runs outside the lock.
        /// </summary>
        private object processLock;

        private int requestElapsed;

        private int statsElapsed;

        private ESBasic.Collections.SortedArray<ulong> lostIds;

        private int lostCount;

        private int repeatElapsed;

        /// <summary>
        /// Remembers the id when exactly one was missing, so AdjustWindow can tell a repeated gap
        /// from a new one.
        /// </summary>
        private ulong lastSingleMissingId;

        private volatile int skipCount;

        /// <summary>
        /// Set to 1 by every ProcessQueue call and cleared at the start of each drain pass; a 1
        /// after a pass means work arrived meanwhile.
        /// </summary>
        private int processPending;

        private int closeState;

        [MethodImpl(MethodImplOptions.NoInlining)]
    	private void OnDataSent(byte[] data)
    	{
    		// Reads the field once so a concurrent remove cannot null it between the check and the
    		// call.
    		ESBasic.CbGeneric<ChannelBase, byte[]> handler = this.dataSent;
    		if (handler != null)
    		{
    			handler.Invoke(this, data);
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public byte GetCategory()
    	{
    		return this.category;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public bool GetIsLocal()
    	{
    		return false;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public bool GetIsClosed()
    	{
    		return this.isClosed;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public DateTime GetStartTime()
    	{
    		return this.startTime;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public IPEndPoint GetRemoteEndPoint()
    	{
    		return this.remoteEndPoint;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public string GetSessionKey()
    	{
    		return this.sessionKey;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public int GetWindowSize()
    	{
    		return this.windowSize;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    public DateTime GetLastActivity()
    	{
    		return this.lastActivity;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    internal bool GetIsSuspended()
    	{
    		return this.isSuspended;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
	    internal void SetIsSuspended(bool value)
    	{
    		this.isSuspended = value;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void Enqueue(FramedMessage message)
    	{
    		// Refreshing lastActivity here keeps CheckTimeout from closing a channel that still
    		// receives frames.
    		this.lastActivity = DateTime.Now;
    		this.frameBuffer.Add(message.GetMessageId(), message);
    		if (this.frameBuffer.GetFirst() != null)
    		{
    			this.ProcessQueue();
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void Touch()
    	{
    		this.lastActivity = DateTime.Now;
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	private void ProcessQueue()
    	{
    		if (this.messageQueue.IsFull)
    		{
    			return;
    		}
    		// Marked before the isProcessing check so a thread already draining sees it and runs
    		// another pass.
    		Interlocked.Exchange(ref this.processPending, 1);
    		if (this.isProcessing)
    		{
    			return;
    		}
    		// Checked again under the lock so only one thread takes the drain role; the others
    		// rely on processPending.
    		lock (this.processLock)
    		{
    			if (this.isProcessing)
    			{
    				return;
    			}
    			this.isProcessing = true;
    		}
    		for (;;)
    		{
    			Interlocked.Exchange(ref this.processPending, 0);
    			while (!this.messageQueue.IsFull)
    			{
    				byte[] message = this.NextMessage();
    				if (message == null)
    				{
    					break;
    				}
    				this.messageQueue.Enqueue(message);
    			}
    			this.isProcessing = false;
    			// The barrier keeps the isProcessing reset from moving after the processPending
    			// read; otherwise both threads could return and strand a new frame.
    			Thread.MemoryBarrier();
    			if (this.processPending == 0)
    			{
    				return;
    			}
    			lock (this.processLock)
    			{
    				if (this.isProcessing)
    				{
    					return;
    				}
    				this.isProcessing = true;
    			}
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	private byte[] NextMessage()
    	{
    		FramedMessage first = this.frameBuffer.GetFirst();
    		if (first == null)
    		{
    			return null;
    		}
    		if (first.GetKind() == IPacketOptions.Single)
    		{
    			this.frameBuffer.RemoveFirst();
    			return first.GetBody().GetPureData();
    		}
    		// Any head frame other than Single or Begin is reported as a protocol error with its
    		// id, kind and the buffer count.
    		if (first.GetKind() != IPacketOptions.Begin)
    		{
    			throw new ProtocolException(string.Format(ResourceStringDecoder.DecodeResourceString(41614), first.GetMessageId(), (int)first.GetKind(), this.frameBuffer.GetCount()));
    		}
    		bool complete = false;
    		int totalLength = first.GetBody().Length;
    		// Counts frames including the Begin; frame n sits at start id + n - 1. Example: Begin
    		// at start id 10, then 11, then End at 12 gives frameCount 3 and totalLength the sum
    		// of three bodies.
    		uint frameCount = 2u;
    		FramedMessage frame = this.frameBuffer.Get(this.frameBuffer.GetStartId() + frameCount - 1ul);
    		// A null lookup means a frame of the run has not arrived; the run stays buffered and
    		// null stops the drain until the gap fills.
    		while (frame != null)
    		{
    			totalLength += frame.GetBody().Length;
    			if (frame.GetKind() == IPacketOptions.End)
    			{
    				complete = true;
    				break;
    			}
    			frameCount++;
    			frame = this.frameBuffer.Get(this.frameBuffer.GetStartId() + frameCount - 1ul);
    		}
    		if (!complete)
    		{
    			return null;
    		}
    		// Frames are removed only now, so an incomplete run never loses frames.
    		byte[] result = new byte[totalLength];
    		int offset = 0;
    		for (uint i = 0u; i < frameCount; i++)
    		{
    			frame = this.frameBuffer.RemoveFirst();
    			Buffer.BlockCopy(frame.GetBody().Data, frame.GetBody().Offset, result, offset, frame.GetBody().Length);
    			offset += frame.GetBody().Length;
    		}
    		// After removal the start id is past the End frame, so minus one is that frame's id.
    		this.lastDeliveredId = this.frameBuffer.GetStartId() - 1ul;
    		return result;
    	}

        [MethodImpl(MethodImplOptions.NoInlining)]
    	public void AdjustWindow(int elapsed)
    	{
    		ulong startId;
    		ulong count;
    		List<ulong> missing = this.frameBuffer.GetMissingIds(50, out startId, out count);
    		// A single gap is acked at once when new, and when repeated at most once per 2000
    		// elapsed units; the return skips the stats timers below.
    		if (missing.Count == 1)
    		{
    			if (missing[0] == this.lastSingleMissingId)
    			{
    				this.repeatElapsed += elapsed;
    				if (this.repeatElapsed >= 2000)
    				{
    					this.SendAck(startId, count, missing.ToArray());
    					this.repeatElapsed = 0;
    				}
    				return;
    			}
    			this.lastSingleMissingId = missing[0];
    			this.repeatElapsed = 0;
    			this.SendAck(startId, count, missing.ToArray());
    			return;
    		}
    		this.statsElapsed += elapsed;
    		this.requestElapsed += elapsed;
    		// windowSize serves as the interval between acks for other gap patterns; each such ack
    		// adds its ids to the loss statistics.
    		if (this.requestElapsed >= this.windowSize)
    		{
    			this.SendAck(startId, count, missing.ToArray());
    			this.lostIds.Add(missing);
    			this.lostCount += missing.Count;
    			this.requestElapsed = 0;
    		}
    		// Every 2000 units the window is retuned from that period's loss and the statistics
    		// restart.
    		if (this.statsElapsed >= 2000)
    		{
    			this.UpdateWindowSize();
    			this.statsElapsed = 0;
    			this.lostCount = 0;
    			this.lostIds.Clear();
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	private void SendAck(ulong startId, ulong count, ulong[] missingIds)
    	{
    		Packet packet = Packet.CreateAck(startId, count, missingIds);
    		this.udpChannel.Send(packet.ToBytes(), this.remoteEndPoint);
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	private void UpdateWindowSize()
    	{
    		// With one entry or none the window stays as is.
    		if (this.lostIds.Count <= 1)
    		{
    			return;
    		}
    		// Scales the window by lostCount over 2.5 times the entry count, clamped to 0.9..1.2,
    		// then holds it to 10..1000. Example: 12 lost over 4 entries gives 1.2, so 200 becomes
    		// 240; 6 over 4 gives 0.6, clamped to 0.9, so 200 becomes 180.
    		float ratio = this.lostCount / (float)(this.lostIds.Count * 2.5);
    		if ((double)ratio < 0.9)
    		{
    			ratio = 0.9f;
    		}
    		else if ((double)ratio > 1.2)
    		{
    			ratio = 1.2f;
    		}
    		this.windowSize = (int)(ratio * (float)this.windowSize);
    		int minWindow = 10;
    		int maxWindow = 1000;
    		if (this.windowSize < minWindow)
    		{
    			this.windowSize = minWindow;
    		}
    		else if (this.windowSize > maxWindow)
    		{
    			this.windowSize = maxWindow;
    		}
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public IdListPacket NextBatch()
    	{
    		if (this.isSuspended)
    		{
    			return null;
    		}
    		ulong startId;
    		ulong count;
    		List<ulong> missing = this.frameBuffer.GetMissingIds(50, out startId, out count);
    		// A zero start id with zero count means there is nothing to report.
    		if (startId == 0uL && count == 0uL)
    		{
    			return null;
    		}
    		// A lone missing id is reported on the 51st consecutive such call: the first 50 count
    		// up skipCount and return null.
    		if (missing.Count == 1)
    		{
    			if (this.skipCount < 50)
    			{
    				this.skipCount++;
    				return null;
    			}
    			this.skipCount = 0;
    			return new IdListPacket(startId, count, missing.ToArray());
    		}
    		// Any other gap pattern resets the skip counter and reports at once.
    		this.skipCount = 0;
    		return new IdListPacket(startId, count, missing.ToArray());
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public PacketHeader GetSessionInfo()
    	{
    		ulong startId;
    		ulong count;
    		// The missing list is discarded; only the start id and count are used.
    		this.frameBuffer.GetMissingIds(1, out startId, out count);
    		return new PacketHeader(this.category, this.remoteEndPoint, this.sessionKey, this.startTime, this.windowSize, startId, count, this.frameBuffer.GetCount());
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void CheckTimeout()
    	{
    		// Thirty seconds without Enqueue or Touch closes the channel with Timeout and raises
    		// the event.
    		if ((DateTime.Now - this.lastActivity).TotalSeconds > 30.0)
    		{
                Close(CloseReason.Timeout, true);
            }
    	}

    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public void Close(CloseReason reason, bool raiseEvent)
    	{
    		// Only the first caller passes; later calls return even if they asked to raise the
    		// event.
    		if (Interlocked.Exchange(ref this.closeState, 1) != 0)
    		{
    			return;
    		}
    		// isClosed is volatile so GetIsClosed on other threads sees the close at once.
    		this.isClosed = true;
    		ESBasic.CbGeneric<ChannelBase, CloseReason> handler = this.closed;
    		if (raiseEvent && handler != null)
    		{
    			handler.Invoke(this, reason);
    		}
    	}
    }
}
