/*
 * Makes names unique within the process by appending a separator read from resources and a counter
 * that Interlocked.Increment raises atomically. The first call appends 1, and concurrent callers
 * never get the same suffix.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Resources;

namespace Identifiers
{
    internal static class IdGenerator
    {
        private static int counter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AppendUniqueSuffix(string name)
        {
            int suffix = Interlocked.Increment(ref IdGenerator.counter);
            return name + ResourceStringDecoder.DecodeResourceString(10022) + suffix.ToString();
        }
    }
}
