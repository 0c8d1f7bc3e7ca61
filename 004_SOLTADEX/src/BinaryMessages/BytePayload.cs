/*
 * Wraps a raw byte array as a payload whose wire form is just those bytes, with no length prefix,
 * so Deserialize takes everything from offset to the buffer's end.
 */
namespace BinaryMessages
{
    using System;

    using ESBasic;

    internal partial class BytePayload : Messages.IPayload
    {
        public BytePayload(byte[] data)
        {
            this.data = data;
        }

        private byte[] data;
        
        public byte[] GetData() => data;

        public int GetSize() => data.Length;
        public void WriteTo(byte[] buffer, int offset)
        {
            System.Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
        }

        public static BytePayload Deserialize(byte[] buffer, int offset)
        {
            // The length is buffer.Length minus offset, so a 100-byte buffer read at offset 40
            // yields 60 bytes.
            byte[] data = new byte[buffer.Length-offset];
            System.Buffer.BlockCopy(buffer, offset, data, 0, data.Length);
            BytePayload payload = new BytePayload(data);
            return payload;
        }
    }
}
