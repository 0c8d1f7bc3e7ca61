namespace PaintSync
{
    /// <summary>
    /// One received broadcast or information: who sent it, to whom, its type and its bytes.
    /// </summary>
    internal class BlobFragmentResult
    {
        private string sourceID;
        private string destID;
        private int broadcastType;
        private byte[] broadcastBuffer;

        public BlobFragmentResult(string sourceID, string destID, int broadcastType, byte[] broadcastBuffer)
        {
            this.sourceID = sourceID;
            this.destID = destID;
            this.broadcastType = broadcastType;
            this.broadcastBuffer = broadcastBuffer;
        }

        public string GetSourceID() { return this.sourceID; }

        public string GetDestID() { return this.destID; }

        public int GetBroadcastType() { return this.broadcastType; }

        public byte[] GetBroadcastBuffer() { return this.broadcastBuffer; }
    }
}
