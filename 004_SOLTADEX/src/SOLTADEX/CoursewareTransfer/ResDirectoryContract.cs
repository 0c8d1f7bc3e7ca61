/*
 * Answers a directory query with the file list and total size that HandleQuery gathers for one
 * folder.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SOLTADEX.CoursewareTransfer
{
    public class ResDirectoryContract
    {
        /// <summary>
        /// The constructor replaces this empty list with the caller's list reference rather than a
        /// copy, so later changes to that list show through Files.
        /// </summary>
        private List<string> files = new List<string>();
        private int totalSize = 0;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResDirectoryContract(List<string> _files, int size)
        {
            this.files = _files;
            this.totalSize = size;
        }

        public List<string> Files
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.files; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.files = value; }
        }

        public int TotalSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.totalSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.totalSize = value; }
        }
    }
}
