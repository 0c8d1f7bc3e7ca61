/*
 * Builds a fixed ascending table of eight ushort values on first use, caches it, and exposes it
 * alongside a short label.
 */
namespace Tables
{
    static class PresetTable
    {
        static ushort[] table;

        public static ushort[] GetTable()
        {
            // The first call fills the array. Later calls return the same instance, so any edits a
            // caller makes to it persist for every other caller.
            if (table == null)
            {
                table = new ushort[8];
                table[0] = 296;
                table[1] = 576;
                table[2] = 1492;
                table[3] = 1500;
                table[4] = 4352;
                table[5] = 4464;
                table[6] = 17914;
                table[7] = ushort.MaxValue;
            }

            return table;
        }

        public static string GetLabel()
        {
            return "fwm";
        }
    }
}
