/*
 * Turns an integer key into its decimal text, with no lookup or range check.
 */
using QpeMpRVDeiIFPLL9lWE;
using MessageRelay;
using JLRYVgVyYFYxU9fse4Z;

namespace KeyFormatting
{
    class KeyFormatter : ConverterBase
    {
        public string FormatKey(int key)
        {
            return key.ToString();
        }
    }
}
