using System;
using System.Linq;
using SOLTADEX.Communication.Basic;
using PropertySerialization;

/// <summary>
/// Codec turning objects into messages with a fixed-size header, and bytes back into headers and objects.
/// </summary>
internal class PacketCodec : MessageCodec, ByteReader
{
    /// <summary>
    /// Base type of objects that deserialize themselves from the message.
    /// </summary>
    private Type keyType = null;

    /// <summary>
    /// IP context for socket.
    /// </summary>
    private SOLTADEX.Communication.Basic.AgileIPE remoteIPE = null;

    public PacketCodec()
    {
        this.keyType = typeof(SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream.BaseSerializeContract);
    }

    public override Message CreateMessage<T>(string clientID, int clientTypeInt, T obj, string destUserID, int messageID)
    {
        byte[] dataBytes = null;

        if (obj != null)
        {
            var objSerializable = obj as SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream.BaseSerializeContract;
            if (objSerializable != null)
            {
                dataBytes = objSerializable.ToStream();
            }
            else
            {
                dataBytes = Serializer.GetInstance().Serialize<T>(obj);
            }

        }

        var header = new BeaconMessageType(clientID, clientTypeInt, dataBytes == null ? 0 : dataBytes.Length, destUserID, messageID);
        return new MessageBuffer(header, dataBytes, 0, null);
    }

    public override T ParseBody<T>(Message msg)
    {
        MessageBuffer rfcMsg = (MessageBuffer)msg;
        if (rfcMsg.GetHeader().GetBodyLength() == 0)
            return default(T);

        var objType = typeof(T);

        if (objType.IsSubclassOf(this.keyType))
        {
            return SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream.BaseSerializeContract.Deserialize<T>(rfcMsg);
        }
        else
        {
            return Serializer.GetInstance().Deserialize<T>(rfcMsg.Body.Data, rfcMsg.Body.Offset);
        }
    }




    #region IRFCMessageCodec<RFCMessage> 成员
    /// <summary>
    /// Version of Message head.
    /// </summary>
    /// <returns></returns>
    public byte GetVersion()
    {
        return BeaconMessageType.Version;
    }

    /// <summary>
    /// Total length of Message head.
    /// </summary>
    /// <returns></returns>
    public int GetFixedSize()
    {
        return BeaconMessageType.FixedSize;
    }

    /// <summary>
    /// Message header (generated from the specified bytes and startIndex)
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="startIndex"></param>
    /// <returns></returns>
    public BeaconMessageType ParsePacket(byte[] buffer, int startIndex)
    {
        return BeaconMessageType.Parse(buffer, startIndex);
    }

    /// <summary>
    /// Decode Message (generated from the bytes).
    /// </summary>
    /// <param name="buffer">The buffer holding the bytes.</param>
    /// <param name="startIndex">The buffer's offset.</param>
    /// <returns>Decoding result; without body when the header's body length is 0.</returns>
    public MessageBuffer WrapPacket(byte[] buffer, int startIndex)
    {
        BeaconMessageType header = this.ParsePacket(buffer, startIndex);
        MessageBuffer msg = null;
        if (header.GetBodyLength() != 0)
        {
            msg = new MessageBuffer(header, buffer, startIndex + header.GetPacketSize(), this.remoteIPE.IPEndPoint);
        }
        else
        {
            msg = new MessageBuffer(header, null, 0, this.remoteIPE.IPEndPoint);
        }

        return msg;
    }
    #endregion
}
