namespace Messaging
{
    /// <summary>
    /// Serializable holder with sender, target, count and payload, but no receiver tag.
    /// </summary>
    [System.Serializable]
    internal class Envelope
    {
        private string srcID;

        private string destID;

        private int port;

        private byte[] data;

        public Envelope()
        {
        }

        public Envelope(string srcID, string destID, int port, byte[] data)
        {
            this.srcID = srcID;
            this.destID = destID;
            this.port = port;
            this.data = data;
        }

        public string GetLabel()
        {
            return srcID;
        }

        public void SetLabel(string value)
        {
            srcID = value;
        }

        public string DestID
        {
            get { return destID; }
            set { destID = value; }
        }

        /// <summary>
        /// The retry count is held in the field named port.
        /// </summary>
        public int GetRetryCount()
        {
            return port;
        }

        public void SetRetryCount(int value)
        {
            port = value;
        }

        public byte[] GetPayload()
        {
            return data;
        }

        /// <summary>
        /// Keeps the caller's array reference without copying it.
        /// </summary>
        public void SetPayload(byte[] value)
        {
            data = value;
        }
    }
}
