/*
 * Holds the timing and identity of one tracked call: method id, call kind, start time and elapsed
 * milliseconds, plus the stopwatch that measures the call. Id is the only settable property and
 * the other values are read-only. CallTracker reads MethodId and Kind to pick the statistics entry
 * that receives the record.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Resources;

namespace CallRecords
{
    internal class CallRecord
    {
        private Stopwatch stopwatch;
        private int id;
        private CallKind kind;
        private DateTime startTime;
        private int methodId;
        private int elapsedMilliseconds;

        /// <summary>
        /// Stops the stopwatch and copies its reading into elapsedMilliseconds, so later reads of
        /// ElapsedMilliseconds stay fixed. CallTracker.EndCall calls this before passing the record
        /// on to the statistics.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void StopTiming()
        {
            this.stopwatch.Stop();
            // In the default unchecked context the long-to-int cast keeps only the low 32 bits, so
            // readings above int.MaxValue (about 24.8 days) do not come through intact.
            this.elapsedMilliseconds = (int)this.stopwatch.ElapsedMilliseconds;
        }

        public int Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.id = value;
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

        public DateTime StartTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.startTime;
            }
        }

        public int MethodId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.methodId;
            }
        }

        public int ElapsedMilliseconds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.elapsedMilliseconds;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Fills a format string read from resources with methodId, startTime,
            // elapsedMilliseconds and kind as arguments 0 to 3. Reordering this array changes
            // which value lands in each placeholder.
            return string.Format(ResourceStringDecoder.DecodeResourceString(27308), new object[]
            {
                this.methodId,
                this.startTime,
                this.elapsedMilliseconds,
                this.kind
            });
        }
    }
}
