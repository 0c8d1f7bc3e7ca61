/*
 * Holds a message's routing values as plain properties with no length checks, always reports the
 * .NET client type whatever is set, and clones itself by a shallow member copy.
 */
using System;
using SOLTADEX.Communication.Basic;

/// <summary>
/// Source and destination user, message type and message ID of a message.
/// </summary>
[Serializable()]
internal class MessageRoute : DecodedMessage, MessageHeader, ICloneable
{
    #region 获取UserID,DestUserID等属性

    public string UserID { get; set; }

    public string DestUserID { get; set; }

    public int MessageType { get; set; }

    public int MessageID { get; set; }

    #endregion //获取UserID,DestUserID等属性

    #region IMessage 成员

    public SOLTADEX.Communication.Basic.ClientType GetClientType()
    {
        // Fixed result; SetClientType below stores nothing, so this value never changes.
        return SOLTADEX.Communication.Basic.ClientType.DotNET;
    }


    public void SetClientType(SOLTADEX.Communication.Basic.ClientType clientType)
    {
        
    }


    public TextDecoder GetEncoding()
    {
        return EncodingRegistry.ovv4mS0otby();
    }


    #endregion

    #region ICloneable 成员

    public object Clone()
    {
        // Shallow copy: the clone starts with the same property values.
        return this.MemberwiseClone();
    }

    #endregion
}
