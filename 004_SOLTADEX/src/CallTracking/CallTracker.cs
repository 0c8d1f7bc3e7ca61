/*
 * Tracks calls in flight and folds finished ones into per-method statistics. BeginCall takes a new
 * id from a shared counter and stores a fresh record in activeCalls. EndCall must receive an id
 * returned by BeginCall: it stops the record's timer, removes the record, and hands it to the
 * MethodStatistics2 entry for its method id, creating that entry on first use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using ESBasic.ObjectManagement.Managers;
using MethodStatistics;
using CallRecords;
using Counting;

namespace CallTracking
{
    internal class CallTracker : TrackerBase
    {
        private SafeDictionary<int, MethodStatistics2> methodStatistics;
        private int lastCallId;
        private SafeDictionary<int, CallRecord> activeCalls;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int BeginCall(int methodId, CallKind kind)
        {
            // Interlocked.Increment gives each concurrent caller a distinct id. The first call
            // gets 1.
            int callId = Interlocked.Increment(ref this.lastCallId);
            CallRecord record = new CallRecord(callId, methodId, kind);
            this.activeCalls.Add(callId, record);
            return callId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndCall(int callId, bool failed)
        {
            CallRecord record = this.activeCalls.Get(callId);
            record.StopTiming();
            this.activeCalls.Remove(callId);
            // The lock makes check-then-add atomic, so two calls ending at once for a new method
            // id create only one statistics entry.
            lock (this.methodStatistics)
            {
                if (!this.methodStatistics.Contains(record.MethodId))
                {
                    this.methodStatistics.Add(record.MethodId, new MethodStatistics2(record.MethodId, record.Kind));
                }
            }
            // Record runs outside the lock and relies on Interlocked for its own counters.
            this.methodStatistics.Get(record.MethodId).Record(record, failed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<CallRecord> GetActiveCalls()
        {
            return this.activeCalls.GetAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<MethodStatistics2> GetMethodStatistics()
        {
            return this.methodStatistics.GetAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallCounters CreateCounters()
        {
            return new CallCounters();
        }
    }
}
