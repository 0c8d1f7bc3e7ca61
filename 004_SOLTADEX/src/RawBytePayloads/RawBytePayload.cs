using System;
using System.Runtime.CompilerServices;
using Messages;

namespace RawBytePayloads
{
internal partial class RawBytePayload : IPayload
{
    public RawBytePayload(ushort size)
    {
        this.data = new byte[size];
    }

    private byte[] data;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte[] GetData()
    {
        return data;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetSize()
    {
        return data.Length;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteTo(byte[] buff, int offset)
    {
        // buff must have data.Length bytes free from offset.
        Buffer.BlockCopy(data, 0, buff, offset, data.Length);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static RawBytePayload Create(byte[] buff, int offset, int buffLen)
    {
        // Size is taken from the rest of buff after offset; a remainder above 65535 wraps in the
        // ushort cast.
        return new RawBytePayload((ushort)(buff.Length - offset));
    }
}
}
