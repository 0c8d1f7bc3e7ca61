using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using ESBasic.ObjectManagement;
using CallRecords;
using Resources;

namespace MethodStatistics
{
    /// <summary>
    /// Aggregates statistics for one method id: total and failed call counts, a circular queue of
    /// recent successful records, and an active count that only its setter changes.
    /// CallTracker.EndCall creates one instance per method id and calls Record for every finished
    /// call. GetRecentCalls returns the queue's contents.
    /// </summary>
    internal class MethodStatistics2
    {
        private CircleQueue<CallRecord> recentCalls;
        private int activeCount;
        private CallKind kind;
        private long totalCalls;
        private long failedCalls;

        public int ActiveCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.activeCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.activeCount = value;
            }
        }

        public CallKind Kind
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.kind;
            }
        }

        public long TotalCalls
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.totalCalls;
            }
        }

        public long FailedCalls
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.failedCalls;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<CallRecord> GetRecentCalls()
        {
            return this.recentCalls.GetAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Record(CallRecord record, bool failed)
        {
            // Every call counts toward the total, failed or not. Interlocked keeps the counts
            // exact when several calls for the same method end at once.
            Interlocked.Increment(ref this.totalCalls);
            if (failed)
            {
                Interlocked.Increment(ref this.failedCalls);
                // Failed calls return here, so the recent-call queue holds successful records
                // only.
                return;
            }
            // Successful records join the queue in the order their calls ended.
            this.recentCalls.Enqueue(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Formats activeCount, totalCalls and failedCalls as arguments 0 to 2 of a format
            // string read from resources.
            return string.Format(ResourceStringDecoder.DecodeResourceString(27434), this.activeCount, this.totalCalls, this.failedCalls);
        }
    }
}
