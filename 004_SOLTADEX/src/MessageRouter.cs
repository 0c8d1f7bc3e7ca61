/*
 * Base for message sinks that transform traffic in both directions only for selected message
 * types. Each Process method returns the message untouched when the router is inactive or the type
 * is filtered out. Otherwise it hands the message to the subclass's transform hook. The route mode
 * decides how the included and excluded type lists are read.
 */
using System.Collections;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;

abstract partial class MessageRouter:IMessageSink
{
    bool active;
    IList<int> excludedTypes;
    IList<int> includedTypes;
    MessageRouter.RoutingMode routeMode;
    protected abstract Message TransformOutgoing(Message message);
    protected abstract Message TransformIncoming(Message message);
    public Message ProcessOutgoing(Message message)
    {
        if(!active)
        {
            return message;
        }
        if(!ShouldRoute(message.Header.MessageType))
        {
            return message;
        }
        return TransformOutgoing(message);
    }
    public Message ProcessIncoming(Message message)
    {
        if(!active)
        {
            return message;
        }
        if(!ShouldRoute(message.Header.MessageType))
        {
            return message;
        }
        return TransformIncoming(message);
    }
    /// <summary>
    /// Mode equal to the enum's default value routes every type. HASH_LIST treats includedTypes as
    /// an allow list. Any other mode treats excludedTypes as a deny list. Example: HASH_LIST with
    /// included {3, 5} gives false for type 4, so that message passes through unchanged.
    /// </summary>
    bool ShouldRoute(int messageType)
    {
        if(routeMode == default(RoutingMode))
        {
            return true;
        }
        if(routeMode == RoutingMode.HASH_LIST)
        {
            foreach(int type in includedTypes)
            {
                if(type == messageType)
                {
                    return true;
                }
            }
            return false;
        }
        // The list used by the active mode must be set beforehand; the setters turn null into an
        // empty list. An empty deny list routes everything, and an empty allow list routes
        // nothing.
        foreach(int type in excludedTypes)
        {
            if(type == messageType)
            {
                return false;
            }
        }
        return true;
    }
    public bool GetActive()
    {
        return active;
    }
    public void SetActive(bool value)
    {
        active = value;
    }
    public void SetExcludedTypes(IList<int> types)
    {
        excludedTypes = types ?? new List<int> ();
    }
    public MessageRouter.RoutingMode GetRouteMode()
    {
        return routeMode;
    }
    public void SetRouteMode(MessageRouter.RoutingMode mode)
    {
        routeMode = mode;
    }
    public void SetIncludedTypes(IList<int> types)
    {
        includedTypes = types ?? new List<int> ();
    }
}
