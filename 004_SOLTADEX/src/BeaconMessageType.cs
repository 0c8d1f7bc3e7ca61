using System;
using System.Linq;
using System.Text;
using SOLTADEX.Communication.Basic;
using Resources;

/// <summary>
/// Fixed-size message header: priority, client type, message type, message ID, body length, user ID and destination user ID.
/// </summary>
[Serializable()]
internal partial class BeaconMessageType : MessageHeader, ICloneable
{
    /// <summary>
    /// Header version.
    /// </summary>
    internal static readonly byte Version = 15;

    /// <summary>
    /// Header length: priority(1) + clientType(1) + messageType(2) + messageID(4) + bodyLength(4) + two length-prefixed ID fields.
    /// </summary>
    internal static int FixedSize = 36;

    /// <summary>
    /// Length of the UserID field and of the DestUserID field.
    /// </summary>
    private static int ADDTIONAL_FIELD_POSITION = 11;

    private byte priority;

    private byte clientType;

    private ushort messageType;

    private int bodyLength;

    public BeaconMessageType()
    {
    }

    /// <summary>
    /// The first byte carries the header version, which the transport compares with the codec's
    /// (App.Messaging.Model.AcmsDefaults, a repeat of this header, calls it the head identifier 15).
    /// </summary>
    public BeaconMessageType(string userID, int messageType, int bodyLength, string destUserID, int messageID)
    {
        this.priority = Version;
        this.UserID = userID;
        this.MessageType = messageType;
        this.bodyLength = bodyLength;
        this.DestUserID = destUserID;
        this.MessageID = messageID;
    }

    /// <summary>
    /// Sets the header layout for the given maximum ID length.
    /// </summary>
    /// <param name="maxIdLength"></param>
    public static void InitializeLayout(byte maxIdLength)
    {
        if (maxIdLength < 1)
        {
            throw new Exception(ResourceStringDecoder.DecodeResourceString(25074));
        }

        int rawLength = maxIdLength * 2 + 12 + 2;
        int length = rawLength / 4 * 4;
        if (rawLength % 4 > 0)
        {
            length += 4;
        }

        FixedSize = length;
        ADDTIONAL_FIELD_POSITION = (length - 12 - 2) / 2;
    }

    #region 获取UserID,DestUserID等属性

    public string UserID { get; set; }


    public string DestUserID { get; set; }


    public int MessageType
    {
        get { return this.messageType; }
        set { this.messageType = (ushort)value; }
    }


    public int MessageID { get; set; }

    #endregion //获取UserID,DestUserID等属性

    /// <summary>
    /// 克隆当前对象
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        var clone = new BeaconMessageType(this.UserID, this.MessageType, this.bodyLength, this.DestUserID, this.MessageID);
        clone.priority = this.priority;
        clone.clientType = this.clientType;
        return clone;
    }


    #region MessageHeader 成员

    /// <summary>
    /// Priority
    /// </summary>
    /// <returns></returns>
    public byte GetPriority()
    {
        return this.priority;
    }

    public void SetPriority(byte priority)
    {
        this.priority = priority;
    }

    /// <summary>
    /// Client type
    /// </summary>
    /// <returns></returns>
    public SOLTADEX.Communication.Basic.ClientType GetClientType()
    {
        return (SOLTADEX.Communication.Basic.ClientType)this.clientType;
    }

    public void SetClientType(SOLTADEX.Communication.Basic.ClientType clientType)
    {
        this.clientType = (byte)clientType;
    }

    /// <summary>
    /// Get body length (the number of bytes following the header)
    /// </summary>
    /// <returns></returns>
    public int GetBodyLength()
    {
        return this.bodyLength;
    }


    /// <summary>
    /// Set body length
    /// </summary>
    /// <param name="length"></param>
    public void SetBodyLength(int length)
    {
        this.bodyLength = length;
    }

    /// <summary>
    /// Get header length.
    /// </summary>
    /// <returns></returns>
    public int GetPacketSize()
    {
        return FixedSize;
    }

    #endregion

    #region other

    /// <summary>
    /// Read a header from the bytes at the given offset.
    /// </summary>
    /// <param name="buf"></param>
    /// <param name="offset"></param>
    /// <returns>null if failed.</returns>
    public static BeaconMessageType Parse(byte[] buf, int offset)
    {
        try
        {
            var t = new BeaconMessageType();
            int index = offset;

            t.priority = buf[index];
            index++;

            t.clientType = buf[index];
            index++;

            t.messageType = BitConverter.ToUInt16(buf, index);
            index += 2;

            t.MessageID = BitConverter.ToInt32(buf, index);
            index += 4;

            t.bodyLength = BitConverter.ToInt32(buf, index);
            index += 4;
            if (t.bodyLength < 0)
            {
                return null;
            }

            byte userLength = buf[index];
            index++;
            if (userLength > ADDTIONAL_FIELD_POSITION)
            {
                return null;
            }
            t.UserID = EncodingRegistry.GetInstance().DecodeText(buf, index, userLength);
            index += ADDTIONAL_FIELD_POSITION;

            byte destLength = buf[index];
            index++;
            if (destLength > ADDTIONAL_FIELD_POSITION)
            {
                return null;
            }
            t.DestUserID = EncodingRegistry.GetInstance().DecodeText(buf, index, destLength);
            index += ADDTIONAL_FIELD_POSITION;

            return t;

        }
        catch
        {
            return null;
        }
    }


    /// <summary>
    /// Transform to bytes.
    /// </summary>
    /// <returns></returns>
    public byte[] Serialize()
    {
        var rs = new byte[this.GetPacketSize()];
        int index = 0;

        rs[index] = this.priority;
        index++;

        rs[index] = this.clientType;
        index++;

        var messageTypeBytes = BitConverter.GetBytes(this.messageType);
        for (int i = 0; i < messageTypeBytes.Length; i++)
        {
            rs[index + i] = messageTypeBytes[i];
        }
        index += 2;

        var messageIDBytes = BitConverter.GetBytes(this.MessageID);
        for (int i = 0; i < messageIDBytes.Length; i++)
        {
            rs[index + i] = messageIDBytes[i];
        }
        index += 4;

        var bodyLengthBytes = BitConverter.GetBytes(this.bodyLength);
        for (int i = 0; i < bodyLengthBytes.Length; i++)
        {
            rs[index + i] = bodyLengthBytes[i];
        }
        index += 4;


        var userBytes = EncodingRegistry.GetInstance().EncodeText(this.UserID);
        if (userBytes.Length > ADDTIONAL_FIELD_POSITION)
        {
            throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(25140), this.UserID));
        }
        rs[index] = (byte)userBytes.Length;
        index++;

        for (int i = 0; i < userBytes.Length; i++)
        {
            rs[index + i] = userBytes[i];
        }
        index += ADDTIONAL_FIELD_POSITION;


        var destUserBytes = EncodingRegistry.GetInstance().EncodeText(this.DestUserID);
        if (destUserBytes.Length > ADDTIONAL_FIELD_POSITION)
        {
            throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(25222), this.DestUserID));
        }
        else
        {
            rs[index] = (byte)destUserBytes.Length;
            index++;

            for (int i = 0; i < destUserBytes.Length; i++)
            {
                rs[index + i] = destUserBytes[i];
            }
            index += ADDTIONAL_FIELD_POSITION;
        }


        return rs;
    }

    /// <summary>
    /// Transfrom to bytes.(at appointed position).
    /// </summary>
    /// <param name="buf"></param>
    /// <param name="offset"></param>
    public void Serialize(byte[] buf, int offset)
    {
        var bs = Serialize();
        Buffer.BlockCopy(bs, 0, buf, offset, bs.Length);
    }

    #endregion



    /// <summary>
    /// 转换为字符串，便于调试。
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return "Operation=" + this.MessageType + ",User=" + this.UserID;
    }
}
