/*
 * A Dispatcher in which logger, session and message handling are empty, session creation returns a
 * new EventFilter, and target resolution gives no target.
 */
using System.Runtime.CompilerServices;
using ESBasic.Loggers;

namespace App.Stubs
{
    internal class StubHost : Dispatcher
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetLogger(IAgileLogger logger)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ChannelRegistry CreateSession()
        {
            // Each call returns a new EventFilter; nothing is kept, as SetSession discards what it
            // is given.
            return new EventFilters.EventFilter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetSession(ChannelRegistry session)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void HandleMessage(ChannelEvent channelEvent)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Message ResolveTarget(Message message)
        {
            // Returns null for every message.
            return null;
        }
    }
}
