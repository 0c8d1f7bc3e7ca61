/*
 * Finds the first handler whose CanProcess accepts a message type and keeps it in a sorted cache
 * keyed by that type, so later lookups for that type skip the scan. Only successful lookups are
 * cached, and types no handler accepts are scanned again on every call. Additions to the cache are
 * made under a lock.
 */
using ESBasic.Collections;
using System.Collections.Generic;

using IItemProvider = ItemProviders.IItemProvider;
using IMessageHandler = SOLTADEX.Communication.Basic.IMessageHandler;

namespace ProcessorCaching
{
    /// <summary>
    /// Finds the handler that can process a message type and caches it.
    /// </summary>
    internal sealed class CachedProcessorResolver : IItemProvider
    {
        private SortedArray<int, IMessageHandler> cache;
        private object syncRoot;
        private IList<IMessageHandler> processors;

        public CachedProcessorResolver(IEnumerable<IMessageHandler> items)
        {
            cache = new SortedArray<int, IMessageHandler>();
            syncRoot = new object();
            processors = new List<IMessageHandler>();
            // Copies the given handlers, so the empty list made just before is replaced at once.
            processors = new List<IMessageHandler>(items);
        }

        public void SetProcessors(IList<IMessageHandler> items)
        {
            // The cache is not cleared here, so types already cached keep their earlier handler.
            processors = items;
        }

        public IMessageHandler GetItemAt(int messageType)
        {
            if (cache.ContainsKey(messageType))
            {
                return cache[messageType];
            }

            IMessageHandler handler = null;
            // The first handler in list order that accepts the type wins.
            foreach (IMessageHandler processor in processors)
            {
                if (processor.CanProcess(messageType))
                {
                    handler = processor;
                    break;
                }
            }

            if (handler != null)
            {
                lock (syncRoot)
                {
                    // Checked again inside the lock because another caller may have added this
                    // type since the first check.
                    if (!cache.ContainsKey(messageType))
                    {
                        cache.Add(messageType, handler);
                    }
                }
            }

            return handler;
        }
    }
}
