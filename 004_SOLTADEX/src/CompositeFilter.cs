/*
 * Combines child filters with logical AND behind an on/off switch. When it is disabled, every
 * message passes. When it is enabled, a message passes only if every child accepts it. The
 * recursive variant applies the same rule through each child's own recursive check.
 */
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;

sealed class CompositeFilter : FilterNode
{
    IList<FilterNode> children;
    bool enabled;
    public void SetChildren(IList<FilterNode> filters)
    {
        // A null argument becomes an empty list, so an enabled composite with no children accepts
        // everything. Children must be set before matching while enabled.
        children = filters ?? new List<FilterNode> ();
    }
    public void SetEnabled(bool value)
    {
        enabled = value;
    }
    public bool GetEnabled()
    {
        return enabled;
    }
    public bool Matches(Message message)
    {
        if(!enabled)
        {
            return true;
        }
        foreach(FilterNode child in children)
        {
            // Stops at the first child that rejects; later children are not evaluated.
            if(!child.Matches(message))
            {
                return false;
            }
        }
        return true;
    }
    public bool MatchesRecursive(Message message)
    {
        if(!enabled)
        {
            return true;
        }
        foreach(FilterNode child in children)
        {
            if(!child.MatchesRecursive(message))
            {
                return false;
            }
        }
        return true;
    }
}
