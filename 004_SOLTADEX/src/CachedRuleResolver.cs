/*
 * Finds the first handler whose CanProcess accepts a message type and remembers it in a sorted
 * cache keyed by type. Later lookups for that type skip the scan. Cache reads are done without the
 * lock; only inserts take it.
 */
using System.Collections;
using System.Collections.Generic;
using ESBasic.Collections;
using SOLTADEX.Communication.Basic;

sealed class CachedRuleResolver:IHandlerRegistry
{
    SortedArray<int, IMessageHandler> ruleCache;
    object locker;
    IList<IMessageHandler> rules;
    public CachedRuleResolver(IEnumerable<IMessageHandler> handlers)
    {
        ruleCache = new SortedArray<int, IMessageHandler>();
        locker = new object();
        rules = new List<IMessageHandler>();
        rules = new List<IMessageHandler>(handlers);
    }
    public void SetRules(IList<IMessageHandler> handlers)
    {
        // Replacing the list leaves the cache as it is, so types already resolved keep returning
        // their earlier handler.
        rules = handlers;
    }
    public IMessageHandler ResolveRule(int messageType)
    {
        if(ruleCache.ContainsKey(messageType))
        {
            return ruleCache[messageType];
        }
        IMessageHandler handler = null;
        // Rules are tried in list order and the first match wins. A type that no rule accepts is
        // not cached, so it is rescanned on every call and yields null.
        foreach(IMessageHandler rule in rules)
        {
            if(rule.CanProcess(messageType))
            {
                handler = rule;
                break;
            }
        }
        if(handler != null)
        {
            lock(locker)
            {
                // Checked again under the lock so two callers resolving the same new type add only
                // one entry.
                if(!ruleCache.ContainsKey(messageType))
                {
                    ruleCache.Add(messageType, handler);
                }
            }
        }
        return handler;
    }
}
