/*
 * Holds four integer counters for information, query, verify and list calls behind read-only
 * properties. Nothing in the class changes them, so a fresh instance, like the one
 * CallTracker.CreateCounters returns, reports 0 for each.
 */
using System.Runtime.CompilerServices;
using Resources;

namespace Counting
{
    internal class CallCounters
    {
        private int informationCount;
        private int queryCount;
        private int verifyCount;
        private int listCount;

        public int InformationCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.informationCount;
            }
        }

        public int QueryCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.queryCount;
            }
        }

        public int VerifyCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.verifyCount;
            }
        }

        public int ListCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.listCount;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Formats the four counts as arguments 0 to 3 of a format string read from resources,
            // in the order information, query, verify, list.
            return string.Format(ResourceStringDecoder.DecodeResourceString(27544), new object[]
            {
                this.informationCount,
                this.queryCount,
                this.verifyCount,
                this.listCount
            });
        }
    }
}
