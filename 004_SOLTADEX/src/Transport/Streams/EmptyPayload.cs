/*
 * Payload of size zero whose WriteTo leaves the buffer untouched.
 */
using Messages;

namespace Transport.Streams
{
    class EmptyPayload : IPayload
    {
        public int GetSize()
        {
            return 0;
        }

        public void WriteTo(byte[] buffer, int offset)
        {
        }

        public EmptyPayload()
        {
        }
    }
}
