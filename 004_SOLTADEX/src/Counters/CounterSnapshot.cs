/*
 * Exposes four counts, active, total, failed and peak, through getters and through ToString, which
 * formats them using a format string read from embedded resources by ResourceCipher.
 */
using Localization;

namespace Counters
{
    internal class CounterSnapshot
    {
        public int GetActiveCount()
        {
            return activeCount;
        }

        public int GetTotalCount()
        {
            return totalCount;
        }

        public int GetFailedCount()
        {
            return failedCount;
        }

        public int GetPeakCount()
        {
            return peakCount;
        }

        public override string ToString()
        {
            // The arguments fill positions 0 to 3 in the order active, total, failed, peak, so the
            // embedded format string must refer to them by those indices.
            return string.Format(ResourceCipher.ReadEmbeddedString(27544), new object[]
            {
                activeCount,
                totalCount,
                failedCount,
                peakCount
            });
        }

        private int activeCount;

        private int totalCount;

        private int failedCount;

        private int peakCount;
    }
}
