/*
 * Records one call's message type, kind and start time, and starts a stopwatch at construction.
 * StopTimer later stops it to fix the elapsed milliseconds, and GetStatus and SetStatus hold a
 * free-standing integer status.
 */
using System;
using System.Diagnostics;
using Localization;

namespace CallRecords
{
	internal class CallRecord
	{
		public CallRecord(int callId, int messageType, CallKind kind)
		{
			this.messageType = messageType;
			this.kind = kind;
			// The start time comes from the local clock, while the duration comes from the
			// stopwatch, so changes to the system clock do not alter the measured time.
			this.startTime = DateTime.Now;
			this.stopwatch = Stopwatch.StartNew();
		}

		internal void StopTimer()
		{
			stopwatch.Stop();
			elapsedMs = (int)stopwatch.ElapsedMilliseconds;
		}

		public int GetStatus()
		{
			return status;
		}

		public void SetStatus(int value)
		{
			status = value;
		}

		public CallKind GetKind()
		{
			return kind;
		}

		public DateTime GetStartTime()
		{
			return startTime;
		}

		public int GetMessageType()
		{
			return messageType;
		}

		public int GetElapsedMs()
		{
			return elapsedMs;
		}

		public override string ToString()
		{
			// Passes messageType, startTime, elapsedMs and kind as format arguments 0 to 3.
			return string.Format(ResourceCipher.ReadEmbeddedString(27308), new object[]
			{
				messageType,
				startTime,
				elapsedMs,
				kind
			});
		}

		private Stopwatch stopwatch;

		private int status;

		private CallKind kind;

		private DateTime startTime;

		private int messageType;

		private int elapsedMs;
	}
}
