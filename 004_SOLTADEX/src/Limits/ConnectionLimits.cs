/*
 * Carries two integer limits, a request count and a batch size, as plain settable properties. They
 * start at 0, and any value, including zero or a negative number, is stored without checks.
 */
using System.Runtime.CompilerServices;

namespace Limits
{
    internal class ConnectionLimits
    {
        private int maxRequests;
        private int maxBatchSize;

        public int MaxRequests
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.maxRequests;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.maxRequests = value;
            }
        }

        public int MaxBatchSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.maxBatchSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.maxBatchSize = value;
            }
        }
    }
}
