/*
 * Keeps partially transferred files on disk, grouped by key, so a later transfer task can resume
 * from one, and deletes those files when items expire, are removed or the cache is disposed. Store
 * adds an item and then runs Purge, Find narrows one key's list to the newest matching item whose
 * file still exists, and Remove takes out one item. Store, Remove and Find work on the shared map
 * while holding syncLocker. A TTL of zero or less turns caching off, and the TTL stays at zero
 * until it is set.
 */
using CacheItemList = System.Collections.Generic.List<FileCaching.Items.CacheFileItem>;
using CacheItemMap = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FileCaching.Items.CacheFileItem>>;


namespace FileCaching
{
    internal class FileCache : FileCaching.IFileCache, System.IDisposable
    {
      /// <summary>
      /// Lists of items by key: Store files an item under GetKey() while Find looks up
      /// GetFallbackUserId(), so the two must agree for a hit. Purge may put a rebuilt map in place
      /// of this one.
      /// </summary>
      CacheItemMap itemsByKey;
        /// <summary>
        /// A lock object kept apart from the map, so it stays the same object when Purge replaces
        /// itemsByKey.
        /// </summary>
        object syncLocker;
        ESBasic.Threading.Engines.AgileCycleEngine cycleEngine;
        int ttl4ResumedFileItem;

        public FileCache()
        {
            itemsByKey = new CacheItemMap();
            syncLocker = new object();
        }
        /// <summary>
        /// Purge reads this as seconds, and a new value takes effect on the next Purge: lowering it
        /// from 3600 to 60 drops every item stored more than a minute ago.
        /// </summary>
        public int TTL4ResumedFileItem
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ttl4ResumedFileItem;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                ttl4ResumedFileItem = value;
            }
        }

        /// <summary>
        /// With caching off, the incoming file is deleted rather than kept, any error from that is
        /// ignored, and the loop returns on its first pass.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Store(FileCaching.Items.CacheFileItem item)
        {
            while (ttl4ResumedFileItem <= 0)
            {
                try
                {
                    if (System.IO.File
                        .Exists(item
                               .GetFilePath()))
                    {
                        System.IO.File
                            .Delete(
                                    item
                                   .GetFilePath());
                    }
                }
                catch
                {
                }

                return;
            }

            lock (syncLocker)
            {
                while (!itemsByKey
                      .ContainsKey(item
                                  .GetKey()))
                { itemsByKey
                    .Add(
                         item
                        .GetKey(),
                         new CacheItemList());
                }

                // There is no duplicate check, so the same item stored twice sits in the list
                // twice, and each Remove call takes out one reference.
                itemsByKey[item.GetKey()]
                   .Add(item);
                // Each store sweeps expired items under every key. The item just added is about 0
                // seconds old, so it survives any positive TTL.
                Purge();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Remove(FileCaching.Items.CacheFileItem item , bool deleteFile)
        {
            while (ttl4ResumedFileItem <= 0  || 
                   item == null)
            {
                return;
            }

            object locker = syncLocker;
            lock(locker)
            {
                // An unknown key returns without deleting anything. For a known key the file is
                // deleted even if this exact item, matched by reference, is not in that key's
                // list.
                while (!itemsByKey.ContainsKey(item.GetKey()))
                { return; }

                if (deleteFile && System.IO.File.Exists(item.GetFilePath()))
                { System.IO.File.Delete(item.GetFilePath()); }

                itemsByKey[item.GetKey()].Remove(item);
            }
        }

        /// <summary>
        /// Seeks the newest cached file item from which the given transfer can resume.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FileCaching.Items.CacheFileItem Find(FileCaching.Queries.FileTransferTask task)
        {
            while (ttl4ResumedFileItem <= 0)
            {
                return null;
            }

            FileCaching.Items.CacheFileItem temp = null;

             var locker = syncLocker;
            lock(locker)
            {
                if (!itemsByKey
                      .ContainsKey(task
                                  .GetFallbackUserId()))
                {
                    return null;
                }

                // Iterates over a copy so that items whose files have vanished can be removed from
                // the real list during the loop.
                foreach (var candidate in new CacheItemList(itemsByKey[task
                                                    .GetFallbackUserId()]))
                {
                    // Each field must match exactly: url against GetLocalFilePath, size against
                    // GetTotalBytes, and modifiedAt against GetStartTime down to the tick.
                    if (candidate.GetUrl() !=
                           task.GetLocalFilePath())
                    {
                        continue;
                    }

                    if (candidate.GetSize() !=
                           task.GetTotalBytes())
                    {
                        continue;
                    }

                    if (candidate.GetModifiedAt() !=
                           task.GetStartTime())
                    {
                        continue;
                    }

                    // A null GetFileFullPath accepts any eTag; otherwise the two strings must be
                    // ordinally equal.
                    if (task.GetFileFullPath() != null &&
                        task.GetFileFullPath() != candidate.GetETag())
                    {
                        continue;
                    }

                    // A match whose file is gone is dropped from the cache, not returned. Age is
                    // not checked here, so an expired item that Purge has not swept yet can still
                    // be found.
                    if (!System.IO.File
                              .Exists(candidate
                                     .GetFilePath()))
                    {
                        itemsByKey[task.GetFallbackUserId()]
                           .Remove(candidate);
                        continue;
                    }

                    // The newest item by creation time wins, and on a tie the one earlier in list
                    // order wins. Matches created at 10:00 and 10:05 return the 10:05 one.
                    if (temp == null ||
                        candidate.GetCreatedAt() >
                           temp.GetCreatedAt())
                    {
                        temp = candidate;
                    }
                }

                return temp;
            }
        }

        /// <summary>
        /// Removes items whose age in seconds has reached the TTL and deletes their files. With a
        /// TTL of 600, an item 600 s old is removed and one 599 s old stays. Purge takes no lock of
        /// its own; Store calls it while holding syncLocker.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Purge()
        {
            try
            {
                var removeCount = 0;

                foreach (var fList in itemsByKey.Values)
                {
                    foreach (var fileInfo in new CacheItemList(fList))
                    {
                        if (!((System.DateTime.Now -
                                 fileInfo.GetCreatedAt())
                                .TotalSeconds >=
                               ttl4ResumedFileItem))
                        {
                            continue;
                        }
                        removeCount++;
                        // The item leaves the list before its file is deleted. A delete that
                        // throws ends the whole sweep in the catch below, leaving later items for
                        // the next Purge.
                        fList.Remove(fileInfo);
                        if (System.IO.File.Exists(fileInfo.GetFilePath()))
                        {
                            System.IO.File
                                .Delete(
                                        fileInfo
                                       .GetFilePath());
                        }
                    }
                }
                // Rebuilds the map without empty lists, but only when something expired, so empty
                // lists from Remove can linger.
                if (removeCount > 0)
                {
                    var temp = itemsByKey;
                    itemsByKey =new CacheItemMap();

                    foreach (var item in temp.Keys)
                    {
                        if (temp[item].Count <= 0)
                        { continue; }
                        itemsByKey.Add(item, temp[item]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the file of every cached item and skips any failed delete so the rest still go,
        /// then empties the map. The TTL is kept, so Store still works afterwards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            foreach (var item in itemsByKey.Values)
            {
                foreach (var afi in new CacheItemList(item))
                {
                    if (System.IO.File
                       .Exists(
                               afi
                              .GetFilePath()))
                    {
                        try
                        {
                            System.IO.File
                               .Delete(afi.GetFilePath());
                        }
                        catch { }
                    }
                }
            }

            itemsByKey.Clear();
        }
    }
}
