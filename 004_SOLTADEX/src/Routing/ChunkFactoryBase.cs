/*
 * Maps a name to a BoundsPair through GetBounds.
 */
using Bounds;

namespace Routing
{
    interface ChunkFactoryBase
    {
        BoundsPair GetBounds(string name);
    }
}
