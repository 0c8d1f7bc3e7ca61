/*
 * Bridges typed contracts and header-plus-body packets. Route2 serializes a contract and builds a
 * header whose body length matches the byte count. CreateInstance reverses that and picks the
 * deserializer by contract type. The flag byte, header length and header parser come from
 * AcmsDefaults, and Encode uses them to split a received buffer into header and body.
 */
using System;
using System.Net;

using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream;
using Messaging.Routing;
using Messaging;
using Binary;
using CloneableData;
using ObjectSerialization;
using App.Messaging.Model;


/// <summary>
/// 数据包合约
/// </summary>
internal class MessageTransport : MessageRouter, ByteReader, ClientOptions
{

	private System.Type serializeConvertType;
	private SOLTADEX.Communication.Basic.AgileIPE agileIPEP;

	override public ConnectionMode GetCodec()
	{
        return ConnectionMode.ForbidChange;
	}

	override public Message Route2<TContract>(String userID,int messageType,TContract contract,String destUserID,int messageID)
	{
        byte[] bytes = null;
        if(contract!=null)
        {
            BaseSerializeContract bs = contract as BaseSerializeContract;
            if (bs != null)
            {
                bytes = bs.ToStream();
            }
            else
            {
                bytes = ReflectionObjectSerializer.GetInstance().Serialize<TContract>(contract);
            }
        }
        
        // A null contract gives body length 0, which CreateInstance turns back into
        // default(TContract).
        AcmsDefaults sMsg = new AcmsDefaults(userID,messageType, bytes ==null ? 0:  bytes.Length, destUserID, messageID);
                  
        return new DataPacket(sMsg,bytes,0,null);
	}

	override public TContract CreateInstance<TContract> (Message iArg)
	{  
		DataPacket packet = (DataPacket)iArg ;

        // Zero also covers a contract that serialized to no bytes.
        if (packet.GetHeader().Capacity == 0)
        {
            return default(TContract);
        }

        System.Type contractType = typeof(TContract);
        // Types derived from serializeConvertType read themselves through BaseSerializeContract,
        // and all other types go through the reflection serializer, matching how Route2 wrote
        // them.
        if(contractType.IsSubclassOf(serializeConvertType))
        {
            TContract obj = BaseSerializeContract.DeserializeOrDefault<TContract>(packet);
            return obj;
        }
        else
            return ReflectionObjectSerializer.GetInstance().Deserialize<TContract>(packet.Body.Data,packet.Body.Offset);        
	}

    public byte GetFlags()
    {
        return AcmsDefaults.HeadIdentifier;
    }

    public int GetLength()
    {
        return AcmsDefaults.HeaderSize;
    }

    public ByteSegment Decode(byte[] array, int offset)
    {
        return AcmsDefaults.Parse(array, offset);
    }

    public DataPacket Encode(byte[] array, int offset)
    {
        ByteSegment message = Decode(array, offset);
        if (message.Capacity == 0)
        {
            return new DataPacket(message, null, 0, this.agileIPEP.IPEndPoint);
        }
        // The body begins right after the header: with offset 0 and the default 36-byte header, it
        // starts at index 36.
        return new DataPacket(message, array, offset + message.Length, this.agileIPEP.IPEndPoint);
    }
}
