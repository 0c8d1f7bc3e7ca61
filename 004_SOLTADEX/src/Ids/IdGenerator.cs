/*
 * Builds ids unique within the process by joining a caller-given prefix, an embedded resource
 * string and an atomically incremented counter.
 */
using System.Threading;
using Localization;

namespace Ids
{
    internal static class IdGenerator
    {
        public static string CreateUniqueId(string prefix)
        {
            // Interlocked.Increment returns the new value, so the first id ends in 1 and
            // concurrent callers each get a distinct number.
            int id = Interlocked.Increment(ref counter);
            return prefix + ResourceCipher.ReadEmbeddedString(10022) + id.ToString();
        }

        static IdGenerator()
        {
            counter = 0;
        }

        private static int counter;
    }
}
