using System;
using System.Runtime.CompilerServices;

namespace Messages
{
internal partial class Packet
{
    /// <summary>
    /// One token for every packet in this process, placed in each header.
    /// </summary>
    private static byte headerToken;
    private Protocol.Headers.PacketHeader header;
    private Messages.IPayload body;

    /// <summary>
    /// A header and the payload it announces.
    /// </summary>
    public Packet(Protocol.Headers.PacketHeader header, Messages.IPayload body)
    {
        this.header = header;
        this.body = body;
    }
    public Protocol.Headers.PacketHeader Header
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return header;
        }
    }
    public Messages.IPayload Body
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return body;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte[] ToBytes()
    {
        // The first four bytes are left for the header, so the header must fit in four bytes.
        byte[] array = new byte[4 + body.GetSize()];
        header.WriteTo(array);
        // Writing at offset 4 must match the four bytes reserved above.
        body.WriteTo(array, 4);
        return array;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet FromBuffer(ulong sessionID, ESBasic.DataBuffer dataBuff, rcEgQin8C1UEV3kYROa.IPacketOptions encType)
    {
        FramedMessages.FramedMessage framedMessage = new FramedMessages.FramedMessage(sessionID, dataBuff, encType);
        // Type 2. The length field is a ushort, so a body above 65535 bytes wraps; 65536 is stored
        // as 0.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(2, headerToken, (ushort)framedMessage.GetSize());
        return new Packet(packetHeader, framedMessage);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet Connect(string serverDescription, System.Net.IPEndPoint serverEP)
    {
        // The address goes as text with its port; an IPv6 address yields a longer string than
        // IPv4.
        KeyValueMessages.KeyValueRecord keyValueRecord = new KeyValueMessages.KeyValueRecord(serverDescription, serverEP.Address.ToString(), serverEP.Port);
        // Type 0.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(0, headerToken, (ushort)keyValueRecord.GetSize());
        return new Packet(packetHeader, keyValueRecord);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet FromText(string clientDescription)
    {
        TextMessages.TextPayload textPayload = new TextMessages.TextPayload(clientDescription);
        // Type 1.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(1, headerToken, (ushort)textPayload.GetSize());
        return new Packet(packetHeader, textPayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet FromIdList(ulong enterpriseID, ulong logonID, ulong[] vistorIDs)
    {
        IdListMessages.IdListPacket idListPacket = new IdListMessages.IdListPacket(enterpriseID, logonID, vistorIDs);
        // Type 4. Longer ID lists grow the body and must stay within the ushort length.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(4, headerToken, (ushort)idListPacket.GetSize());
        return new Packet(packetHeader, idListPacket);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet Empty()
    {
        Transport.Streams.EmptyPayload emptyPayload = new Transport.Streams.EmptyPayload();
        // Type 5.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(5, headerToken, (ushort)emptyPayload.GetSize());
        return new Packet(packetHeader, emptyPayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet FromTimestamp()
    {
        TimestampPayloads.TimestampPayload timestampPayload = new TimestampPayloads.TimestampPayload();
        // Type 6; the body is always eight bytes.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(6, headerToken, (ushort)timestampPayload.GetSize());
        return new Packet(packetHeader, timestampPayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Packet FromRawBytes(ushort detailLen)
    {
        RawBytePayloads.RawBytePayload rawBytePayload = new RawBytePayloads.RawBytePayload(detailLen);
        // Type 7; the length in the header equals detailLen.
        Protocol.Headers.PacketHeader packetHeader = new Protocol.Headers.PacketHeader(7, headerToken, (ushort)rawBytePayload.GetSize());
        return new Packet(packetHeader, rawBytePayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Packet()
    {
        // Runs once per process; Next(1, 255) gives 1 to 254, never 0 or 255.
        headerToken = (byte)new Random().Next(1, 255);
    }
}
}
