using System;

internal partial class BinaryMessage : PayloadWriterBase
{
    private byte[] content;

    public byte[] Content
    {
        get { return content; }
    }

    public int Length
    {
        get { return content.Length; }
    }

    public void WriteTo(byte[] buffer, int offset)
    {
        Buffer.BlockCopy(content, 0, buffer, offset, content.Length);
    }

    public static BinaryMessage Parse(byte[] buffer, int offset)
    {
        byte[] copy = new byte[buffer.Length - offset];
        Buffer.BlockCopy(buffer, offset, copy, 0, copy.Length);
        return new BinaryMessage(copy);
    }
}
