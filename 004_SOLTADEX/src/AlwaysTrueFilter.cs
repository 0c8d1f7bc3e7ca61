/*
 * Filter node that accepts every message, both directly and recursively.
 */
using SOLTADEX.Communication.Basic;

sealed class AlwaysTrueFilter:FilterNode
{
    public bool Matches(Message message)
    {
        return true;
    }
    public bool MatchesRecursive(Message message)
    {
        return true;
    }
}
