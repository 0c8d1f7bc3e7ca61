/*
 * Supplies an image converter factory that handles no file extensions at all: each member returns
 * null or false.
 */
using System.Collections.Generic;

namespace SOLTADEX.Passive.WhiteBoard
{
    public class EmptyImageConverterFactory : IImageConverterFactory
    {
        #region IConverterFactory 成员

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IImageConverter CreateImageConverter(string extendName)
        {
            // Gives no converter for any extension, so callers must be ready for null.
            return null; 
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Support(string extendName)
        {
            // Reports every extension as unsupported, including null or empty ones.
            return false;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> GetSupportedFileTypes()
        {
            // Callers get null here, not an empty list, so they must check before iterating.
            return null;
        }

        #endregion
    }
}
