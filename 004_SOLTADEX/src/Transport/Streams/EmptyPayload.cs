using cCGv10nxi1n1oY75ed0;

namespace Transport.Streams
{
    /// <summary>
    /// Position is always 0 and WriteBytes leaves the buffer untouched.
    /// </summary>
    class EmptyPayload : IPayload
    {
        public int GetPosition()
        {
            return 0;
        }

        public void WriteBytes(byte[] buffer, int offset)
        {
        }

        public EmptyPayload()
        {
        }
    }
}
