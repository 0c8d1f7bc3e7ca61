/*
 * Holds one mutable chunk size and turns it into a BoundsPair on request.
 */
using System;
using Bounds;
using Routing;

class ChunkFactory : ChunkFactoryBase
{
    private Int32 chunkSize;

    public ChunkFactory(Int32 chunkSize)
    {
        this.chunkSize = chunkSize;
    }


    
    public Int32 GetChunkSize() { return this.chunkSize; }

    public void SetChunkSize(Int32 value) { this.chunkSize = value; }

    public BoundsPair GetBounds(string value)
    {
        // Each call builds a new pair from the current chunk size and zero, whatever string is
        // passed.
        return new Bounds.BoundsPair(this.chunkSize, 0);
    }
}
