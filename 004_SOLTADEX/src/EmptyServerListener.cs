/*
 * Provides members that do nothing. The setters and the event handler ignore their arguments,
 * CreateConnection returns a new EventFilter as a ChannelSelector, and FilterMessage returns null.
 */
using System.Runtime.CompilerServices;
using ESBasic.Loggers;
using Routing;
using EventFiltering;
using SOLTADEX.Communication.Basic;

class EmptyServerListener : DispatcherBase
{
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void SetLogger(IAgileLogger loggerWriter) { }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public ChannelSelector CreateConnection() { return new EventFilter(); }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void SetConnection(ChannelSelector selector) { }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public void OnServerEvent(IMessageProcessor processor) { }
    [MethodImplAttribute(MethodImplOptions.NoInlining)]
    public Message FilterMessage(Message message) { return null; }
}
