/*
 * Tracks calls in flight and aggregates their outcomes per message type. BeginCall assigns an
 * atomically incremented id and stores a CallRecord under it; EndCall, which must receive an id
 * from BeginCall exactly once, stops that record's timer, removes it from the active set and folds
 * it into the CallStatistics for its message type, creating that entry on first use.
 */
using System.Collections.Generic;
using System.Threading;
using ESBasic.ObjectManagement.Managers;
using CallRecords;
using Statistics;
using Counters;

namespace SessionTracking
{
    internal class SessionRegistry
    {
        public int BeginCall(int messageType, CallKind kind)
        {
            int callId = Interlocked.Increment(ref callIdSeed);
            CallRecord record = new CallRecord(callId, messageType, kind);
            activeCalls.Add(callId, record);
            return callId;
        }

        public void EndCall(int callId, bool failed)
        {
            CallRecord record = activeCalls.Get(callId);
            record.StopTimer();
            activeCalls.Remove(callId);
            // The lock makes the check and the add one step, so two concurrent first calls for the
            // same type cannot both add an entry; the lookup below then finds the entry added by
            // this or an earlier call.
            lock (statistics)
            {
                bool missing = !statistics.Contains(record.GetMessageType());
                if (missing)
                {
                    statistics.Add(record.GetMessageType(), new CallStatistics(record.GetMessageType(), record.GetKind()));
                }
            }
            CallStatistics callStatistics = statistics.Get(record.GetMessageType());
            callStatistics.Record(record, failed);
        }

        public List<CallRecord> GetActiveCalls()
        {
            return activeCalls.GetAll();
        }

        public List<CallStatistics> GetStatistics()
        {
            return statistics.GetAll();
        }

        public CounterSnapshot CreateSnapshot()
        {
            return new CounterSnapshot();
        }

        private SafeDictionary<int, CallStatistics> statistics = new SafeDictionary<int, CallStatistics>();

        private int callIdSeed;

        private SafeDictionary<int, CallRecord> activeCalls = new SafeDictionary<int, CallRecord>();
    }
}
