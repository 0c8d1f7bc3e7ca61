using System.Collections;
using System.Collections.Generic;
using ESBasic.Collections;
using Processing;

/// <summary>
/// Resolves a handler per message type and caches it, so the rule list is scanned only the first
/// time a type is resolved.
/// </summary>
sealed class CachedRuleResolver:IHandlerRegistry
{
    SortedArray<int, IServerHandler> ruleCache;
    object locker;
    IList<IServerHandler> rules;
    public CachedRuleResolver(IEnumerable<IServerHandler> handlers)
    {
        ruleCache = new SortedArray<int, IServerHandler>();
        locker = new object();
        rules = new List<IServerHandler>();
        rules = new List<IServerHandler>(handlers);
    }
    public void SetRules(IList<IServerHandler> handlers)
    {
        rules = handlers;
    }
    public IServerHandler ResolveRule(int messageType)
    {
        if(ruleCache.ContainsKey(messageType))
        {
            return ruleCache[messageType];
        }
        IServerHandler handler = null;
        // The first rule in list order that accepts the type wins.
        foreach(IServerHandler rule in rules)
        {
            if(rule.CanProcess(messageType))
            {
                handler = rule;
                break;
            }
        }
        // A type with no handler is not cached, so it is rescanned on every call.
        if(handler != null)
        {
            lock(locker)
            {
                // Checked again under the lock so that when two threads resolve the same type, the
                // first cached handler is kept.
                if(!ruleCache.ContainsKey(messageType))
                {
                    ruleCache.Add(messageType, handler);
                }
            }
        }
        return handler;
    }
}
