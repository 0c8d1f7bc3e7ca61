/*
 * Implements the cache calls with no storage at all: every call returns at once, Find never finds
 * anything, and the TTL reads as 0, the value at which FileCache also turns caching off.
 */
using System;

namespace FileCaching.Null
{
    internal class NullFileCache: FileCaching.IFileCache, System.IDisposable
    { 
        public int TTL4ResumedFileItem
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Always 0, and the setter discards its value, so caching can never be switched on
                // here.
                return 0;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetLogger(ESBasic.Loggers.IAgileLogger logger)
        {
        }

        /// <summary>
        /// Unlike FileCache with a TTL of 0, this leaves the item's file on disk; nothing here
        /// deletes it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Store(FileCaching.Items.CacheFileItem item)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FileCaching.Items.CacheFileItem Find(FileCaching.Queries.FileTransferTask task)
        {
            // Always null, so a transfer never resumes from a cached file.
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Remove(FileCaching.Items.CacheFileItem item , bool deleteFile)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Purge()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
