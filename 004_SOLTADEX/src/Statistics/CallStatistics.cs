/*
 * Accumulates outcome counts for one message type: Record atomically increments the total, then
 * either increments the failure count or appends the successful call to a CircleQueue of recent
 * calls, so only successes appear there.
 */
using System.Collections.Generic;
using System.Threading;
using ESBasic.ObjectManagement;
using CallRecords;
using Localization;

namespace Statistics
{
	internal class CallStatistics
	{
		public CallStatistics(int messageType, CallKind kind)
		{
			// The message type passed in is kept in count, which GetCount, SetCount and ToString
			// report.
			this.count = messageType;
			this.callKind = kind;
			this.recentCalls = new CircleQueue<CallRecord>();
		}

		public int GetCount()
		{
			return count;
		}

		public void SetCount(int value)
		{
			count = value;
		}

		public CallKind GetCallKind()
		{
			return callKind;
		}

		public long GetTotalCalls()
		{
			return totalCalls;
		}

		public long GetFailedCalls()
		{
			return failedCalls;
		}

		public List<CallRecord> GetRecentCalls()
		{
			return recentCalls.GetAll();
		}

		internal void Record(CallRecord call, bool failed)
		{
			Interlocked.Increment(ref totalCalls);
			if (failed)
			{
				Interlocked.Increment(ref failedCalls);
				return;
			}
			recentCalls.Enqueue(call);
		}

		public override string ToString()
		{
			return string.Format(ResourceCipher.ReadEmbeddedString(27434), new object[]
			{
				count,
				totalCalls,
				failedCalls
			});
		}

		private CircleQueue<CallRecord> recentCalls;

		private int count;

		private CallKind callKind;

		private long totalCalls;

		private long failedCalls;
	}
}
