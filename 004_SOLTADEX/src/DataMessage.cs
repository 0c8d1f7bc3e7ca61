using System;

internal partial class DataMessage : PayloadWriterBase
{
    public static int HeaderSize;

    private ulong sequence;

    private FragmentKind kind;

    private ESBasic.DataBuffer data;

    public int Length
    {
        get { return data.Length + HeaderSize; }
    }

    public ulong Sequence
    {
        get { return sequence; }
    }

    public FragmentKind Kind
    {
        get { return kind; }
    }

    public ESBasic.DataBuffer Data
    {
        get { return data; }
    }

    public void WriteTo(byte[] buffer, int offset)
    {
        byte[] sequenceBytes = BitConverter.GetBytes(sequence);
        Buffer.BlockCopy(sequenceBytes, 0, buffer, offset, 8);
        buffer[offset + 8] = (byte)kind;
        Buffer.BlockCopy(data.Data, data.Offset, buffer, offset + 12, data.Length);
    }

    public static DataMessage Parse(byte[] buffer, int offset, int length)
    {
        ulong parsedSequence = BitConverter.ToUInt64(buffer, offset);
        FragmentKind parsedKind = (FragmentKind)buffer[offset + 8];
        ESBasic.DataBuffer parsedData = new ESBasic.DataBuffer(buffer, offset + 12, length - 12);
        return new DataMessage(parsedSequence, parsedData, parsedKind);
    }

    static DataMessage()
    {
        HeaderSize = 12;
    }
}
