/*
 * Supplies a fixed table of eight ascending ushort values, and a label string fetched from
 * resources by a numeric id.
 */
using Resources;

namespace Network.Defaults
{
    static class MtuDefaults
    {
        private static ushort[] mtuTable;

        public static ushort[] GetMtuTable()
        {
            // Built lazily on the first call; later calls return the same array, so a caller that
            // changes an entry changes it for every other caller.
            if (mtuTable == null)
            {
                mtuTable = new ushort[8];
                mtuTable[0] = 296;
                mtuTable[1] = 576;
                mtuTable[2] = 1492;
                mtuTable[3] = 1500;
                mtuTable[4] = 4352;
                mtuTable[5] = 4464;
                mtuTable[6] = 17914;
                mtuTable[7] = ushort.MaxValue;
            }
            return mtuTable;
        }

        public static string GetLabel()
        {
            return ResourceStringDecoder.DecodeResourceString(41522);
        }
    }
}
