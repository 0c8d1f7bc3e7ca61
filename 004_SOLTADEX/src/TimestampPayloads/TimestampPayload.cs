using System;
using System.Runtime.CompilerServices;
using Messages;

namespace TimestampPayloads
{
internal partial class TimestampPayload : IPayload
{
    public TimestampPayload(DateTime timestamp)
    {
        this.timestamp = timestamp;
    }

    private DateTime timestamp;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetSize()
    {
        return 8;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteTo(byte[] buff, int offset)
    {
        // Writer and reader must parse the same reference string, or every timestamp shifts by the
        // difference.
        TimeSpan timeSpan = timestamp - DateTime.Parse(Resources.ResourceStringDecoder.DecodeResourceString(41572));
        double num = timeSpan.TotalMilliseconds;
        // A double in host byte order; one second after the reference is written as 1000.0.
        byte[] bytes = BitConverter.GetBytes(num);
        Buffer.BlockCopy(bytes, 0, buff, offset, 8);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static TimestampPayload ReadFrom(byte[] buff, int offset, int buffLen)
    {
        // Needs eight bytes from offset; buffLen is not checked here.
        double num = BitConverter.ToDouble(buff, offset);
        DateTime b = DateTime.Parse(Resources.ResourceStringDecoder.DecodeResourceString(41572));
        DateTime dateTime = b.AddMilliseconds(num);
        return new TimestampPayload(dateTime);
    }
}
}
