/*
 * Payload writer that discards every write and always reports zero bytes written.
 */
namespace Buffering
{
    class NullPayloadWriter : PayloadWriterBase
    {
        public int GetWrittenCount()
        {
            return 0;
        }

        public void Write(byte[] bytes, int length)
        {
        }
    }
}
