using System;

class ChunkFactory : ChunkFactoryBase
{
    private Int32 chunkSize;


    
    public Int32 GetChunkSize() { return this.chunkSize; }

    public void SetChunkSize(Int32 value) { this.chunkSize = value; }

    /// <summary>
    /// The argument is ignored; every chunk takes the current chunkSize as its first value and 0 as
    /// its second.
    /// </summary>
    public Bounds.BoundsPair CreateChunk(string value)
    {
        return new Bounds.BoundsPair(this.chunkSize, 0);
    }
}
