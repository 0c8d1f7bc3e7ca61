namespace Transport
{
    /// <summary>
    /// Serializable so the runtime formatter can copy all five fields, including the receiver tag,
    /// between peers.
    /// </summary>
    [System.Serializable]
    internal class Datagram
    {
        private string srcID;

        private string destID;

        private int port;

        private byte[] data;

        private string clientIDRecv;

        public string GetSourceName()
        {
            return srcID;
        }

        public void SetSourceName(string value)
        {
            srcID = value;
        }

        public string GetTargetId()
        {
            return destID;
        }

        public void SetTargetId(string value)
        {
            destID = value;
        }

        /// <summary>
        /// The attempts accessors read and write the field named port; callers see only the
        /// attempts name.
        /// </summary>
        public int GetAttempts()
        {
            return port;
        }

        public void SetAttempts(int value)
        {
            port = value;
        }

        public byte[] GetBody()
        {
            return data;
        }

        /// <summary>
        /// The array is stored by reference, so later changes by the caller show through GetBody.
        /// </summary>
        public void SetBody(byte[] value)
        {
            data = value;
        }

        public string GetTag()
        {
            return clientIDRecv;
        }

        public void SetTag(string value)
        {
            clientIDRecv = value;
        }
    }
}
