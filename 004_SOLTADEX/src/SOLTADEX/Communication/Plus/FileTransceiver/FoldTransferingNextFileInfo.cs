/*
 * Describes the next file in a folder transfer by its path relative to the folder and its length.
 * Both are plain settable properties, with the path null and the length 0 until set.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    public class FoldTransferingNextFileInfo
    {
        private string relativeFilePath;
        /// <summary>
        /// An unsigned 64-bit length can't be negative and holds sizes far beyond the int range.
        /// </summary>
        private ulong fileLength;

        public string RelativeFilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.relativeFilePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.relativeFilePath = value;
            }
        }

        public ulong FileLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.fileLength;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.fileLength = value;
            }
        }
    }
}
