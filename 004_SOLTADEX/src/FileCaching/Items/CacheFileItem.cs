/*
 * Holds one cached partial transfer: the fields FileCache.Find compares against a task, the path
 * of the file on disk, and transfer counters. createdAt is stamped from the local clock at
 * construction and drives both Purge expiry and Find's choice of the newest match. Every field has
 * a plain getter and setter with no checks. The class defines no equality of its own, so FileCache
 * finds and removes items by reference.
 */
using ESBasic;
using System;


namespace FileCaching.Items
{
    internal class CacheFileItem
    {
        /// <summary>
        /// The seven-argument constructor leaves id null and bytesExpected and crc at 0; only the
        /// ten-argument one sets them.
        /// </summary>
        string id;
        ulong bytesDownloaded;
        ulong bytesExpected;
        /// <summary>
        /// Bucket key in FileCache. Changing it with SetKey after Store leaves the item in its old
        /// bucket, so Remove, which looks under the new key, will not take it out of the list.
        /// </summary>
        string key;
        /// <summary>
        /// Find compares this with the task's GetLocalFilePath using ordinal string equality.
        /// </summary>
        string url;
        /// <summary>
        /// Find compares this with the task's GetTotalBytes value, so it must be set the same way for
        /// a resume to match.
        /// </summary>
        ulong size;
        /// <summary>
        /// Find compares this with the task's GetStartTime as an exact DateTime value, so even a
        /// one-tick difference fails the match.
        /// </summary>
        DateTime modifiedAt;
        /// <summary>
        /// The on-disk file; Store, Remove, Purge and Dispose may delete it, and Find drops the
        /// item once it no longer exists.
        /// </summary>
        string filePath;
        /// <summary>
        /// Must equal the task's GetFileFullPath unless that is null, in which case any value
        /// matches.
        /// </summary>
        string eTag;
        ulong crc;
        /// <summary>
        /// Age base for Purge and tie-breaker for Find. It is stamped with DateTime.Now in local
        /// time, the same clock Purge subtracts it from.
        /// </summary>
        DateTime createdAt;

        // key, url, size and modifiedAt are what Find matches a later task by; filePath is the
        // partial file on disk and eTag the name it is saved under.
        public CacheFileItem(string key, string url, ulong size, DateTime modifiedAt, string filePath, string eTag, ulong bytesDownloaded)
        {
            this.key = key;
            this.url = url;
            this.size = size;
            this.modifiedAt = modifiedAt;
            this.filePath = filePath;
            this.eTag = eTag;
            this.bytesDownloaded = bytesDownloaded;
            this.createdAt = DateTime.Now;
        }

        // A folder transfer also keeps the current file's relative path, length and sent bytes.
        public CacheFileItem(string key, string url, ulong size, DateTime modifiedAt, string filePath, string eTag, ulong bytesDownloaded, string id, ulong bytesExpected, ulong crc)
            : this(key, url, size, modifiedAt, filePath, eTag, bytesDownloaded)
        {
            this.id = id;
            this.bytesExpected = bytesExpected;
            this.crc = crc;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetId()
        {
            return id;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetId(string value)
        {
            id = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ulong GetBytesDownloaded()
        {
            return bytesDownloaded;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetBytesDownloaded(ulong value)
        {
            bytesDownloaded = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ulong GetBytesExpected()
        {
            return bytesExpected;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetBytesExpected(ulong value)
        {
            bytesExpected = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetKey()
        {
            return key;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetKey(string value)
        {
            key = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetUrl()
        {
            return url;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetUrl(string value)
        {
            url = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ulong GetSize()
        {
            return size;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetSize(ulong value)
        {
            size = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DateTime GetModifiedAt()
        {
            return modifiedAt;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetModifiedAt(DateTime value)
        {
            modifiedAt = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetFilePath()
        {
            return filePath;
        }
        /// <summary>
        /// Find's existence check and every delete use the current path, so a file left at an old
        /// path is no longer tracked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFilePath(string value)
        {
            filePath = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetETag()
        {
            return eTag;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetETag(string value)
        {
            eTag = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ulong GetCrc()
        {
            return crc;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetCrc(ulong value)
        {
            crc = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DateTime GetCreatedAt()
        {
            return createdAt;
        }
        /// <summary>
        /// Moving this back in time ages the item at once: with a TTL of 600, setting it 11 minutes
        /// in the past makes the next Purge remove the item and delete its file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetCreatedAt(DateTime value)
        {
            createdAt = value;
        }
    }
}
