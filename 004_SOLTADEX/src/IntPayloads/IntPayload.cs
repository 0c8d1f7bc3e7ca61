using System;
using System.Runtime.CompilerServices;
using Messages;

namespace IntPayloads
{
internal partial class IntPayload : IPayload
{
    public IntPayload(int value)
    {
        this.value = value;
    }

    private int value;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetValue()
    {
        return value;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetSize()
    {
        return 4;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteTo(byte[] buff, int offset)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        Buffer.BlockCopy(bytes, 0, buff, offset, 4);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IntPayload ReadFrom(byte[] buff, int offset, int buffLen)
    {
        // Needs four bytes from offset; buffLen is not checked here.
        int num = BitConverter.ToInt32(buff, offset);
        return new IntPayload(num);
    }
}
}
