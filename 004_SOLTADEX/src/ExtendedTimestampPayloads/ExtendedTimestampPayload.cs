using System;
using System.Runtime.CompilerServices;
using Messages;

namespace ExtendedTimestampPayloads
{
internal partial class ExtendedTimestampPayload : IPayload
{
    public ExtendedTimestampPayload(DateTime timestamp, ulong sessionId, ulong streamId, uint flags, int retryCount)
    {
        this.timestamp = timestamp;
        this.sessionId = sessionId;
        this.streamId = streamId;
        this.flags = flags;
        this.retryCount = retryCount;
    }

    private DateTime timestamp;
    private ulong sessionId;
    private ulong streamId;
    private uint flags;
    private int retryCount;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetSize()
    {
        return 32;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ulong GetSessionId()
    {
        return sessionId;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ulong GetStreamId()
    {
        return streamId;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint GetFlags()
    {
        return flags;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetRetryCount()
    {
        return retryCount;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteTo(byte[] buff, int offset)
    {
        // Uses the same reference date and encoding as TimestampPayload, so the first eight bytes
        // read the same way.
        TimeSpan timeSpan = timestamp - DateTime.Parse(Resources.ResourceStringDecoder.DecodeResourceString(41572));
        double num = timeSpan.TotalMilliseconds;
        byte[] bytes = BitConverter.GetBytes(num);
        Buffer.BlockCopy(bytes, 0, buff, offset, 8);
        byte[] bytes2 = BitConverter.GetBytes(sessionId);
        Buffer.BlockCopy(bytes2, 0, buff, offset + 8, 8);
        byte[] bytes3 = BitConverter.GetBytes(streamId);
        Buffer.BlockCopy(bytes3, 0, buff, offset + 16, 8);
        // Flags and retry count take four bytes each, filling bytes 24 to 31.
        byte[] bytes4 = BitConverter.GetBytes(flags);
        Buffer.BlockCopy(bytes4, 0, buff, offset + 24, 4);
        byte[] bytes5 = BitConverter.GetBytes(retryCount);
        Buffer.BlockCopy(bytes5, 0, buff, offset + 28, 4);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ExtendedTimestampPayload ReadFrom(byte[] buff, int offset, int buffLen)
    {
        // Offsets must mirror WriteTo exactly; needs offset + 32 bytes in buff.
        double num = BitConverter.ToDouble(buff, offset);
        ulong num2 = BitConverter.ToUInt64(buff, offset + 8);
        ulong num3 = BitConverter.ToUInt64(buff, offset + 16);
        uint num4 = BitConverter.ToUInt32(buff, offset + 24);
        int num5 = BitConverter.ToInt32(buff, offset + 28);
        DateTime b = DateTime.Parse(Resources.ResourceStringDecoder.DecodeResourceString(41572));
        DateTime time = b.AddMilliseconds(num);
        return new ExtendedTimestampPayload(time, num2, num3, num4, num5);
    }
}
}
