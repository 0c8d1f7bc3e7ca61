/*
 * Defines the fixed-size message header and converts it to and from bytes. Twelve fixed bytes hold
 * flags, client type, a 16-bit message type, the message ID and the body length. Two
 * length-prefixed, fixed-width ID fields follow them. ComputeLayout sets the shared static field
 * width and header size, so it must run before any Parse or GetBuffer, and both ends must use the
 * same width. GetBuffer and Parse walk the same offsets in the same order, so bytes written by one
 * read back through the other. Capacity carries the length of the body that follows the header.
 */
using System;
using System.Text;
using ESBasic;

using SOLTADEX.Communication.Basic;
using CloneableData;
using Localization;

namespace App.Messaging.Model
{
	/// <summary>
	/// 消息结构定义
	/// </summary>
	[Serializable]
	internal partial class AcmsDefaults : ByteSegment, IClientTypeHolder, ICloneable
	{
		//userID和destUserID各自占用的字节数
		static int idFieldLength = 11;

		/// <summary>
		/// The default 36 is 12 fixed bytes plus 2 length bytes plus 2 × 11 ID bytes; ComputeLayout
		/// overwrites it for every instance.
		/// </summary>
		internal static int HeaderSize = 36  ;	//头部大小
		internal static readonly byte HeadIdentifier = 15 ;	//message数据包头部的标识字节:15

		private byte flags;
		private byte clientType;
		private string userID;
		private string destUserID;
		private ushort messageType;
		private int messageID;
		private int bodyLength;

		/// <summary>
		/// 根据ID的最大长度计算头部大小（按4字节对齐）
		/// </summary>
		public static void ComputeLayout(byte idLength)
		{
			if (idLength < 1)
			{
				throw new Exception(ResourceCipher.ReadEmbeddedString(25074));
			}

			// Twelve fixed bytes plus one length byte and idLength bytes per ID, then rounded up
			// to a multiple of 4; for example, idLength 10 gives 34, which rounds to 36.
			int size = idLength * 2 + 12 + 2;
			int headSize = size / 4 * 4;
			if (size % 4 > 0)
			{
				headSize += 4;
			}
			HeaderSize = headSize;
			// The padding goes back to the ID fields, so the stored width can exceed the requested
			// one: 10 becomes (36 − 14) / 2 = 11.
			idFieldLength = (headSize - 12 - 2) / 2;
		}

		#region 各类Property

		public byte Flags
		{
			get{ return this.flags;}
			set{ this.flags = value;}
		}

		public ClientType GetClientType()
		{
			return (ClientType)this.clientType;
		}

		public void SetClientType(ClientType value)
		{
			this.clientType = (byte)value;
		}

		public string UserID
		{
			get{ return this.userID;}
			set{this.userID = value;}
		}
		public string DestUserID
		{
			get{return this.destUserID;}
			set{this.destUserID = value;}
		}
		public int MessageType
		{
			get{ return this.messageType;}
			// The cast keeps only the low 16 bits, so 70000 is stored as 4464.
			set{ this.messageType=(ushort)value;}
		}
		public int MessageID
		{
			get{ return this.messageID;}
			set{ this.messageID=value;}
		}
		

		#endregion

       

		#region ICloneable 成员		

		public object Clone()
		{
			// The constructor takes no flags or client type, so those are copied afterwards.
			AcmsDefaults msg = new AcmsDefaults( this.userID, this.messageType, this.bodyLength , this.destUserID , this.messageID);
			msg.flags = this.flags;
			msg.clientType = this.clientType;
			return msg;
		}

		#endregion

        /// <summary>
        /// 数据部分的长度
        /// </summary>
        public int Capacity
        {
            get { return this.bodyLength; }
        }

        /// <summary>
        /// 读取时为头部大小，赋值时设置数据部分的长度
        /// </summary>
        public int Length
        {
            // Get and set act on different values: reading gives the header size, while writing
            // sets the body length that Capacity returns.
            get { return HeaderSize; }
            set { this.bodyLength = value; }
        }

		/// <summary>
		/// 从字节流初始化;
        /// </summary>
        public static AcmsDefaults Parse(byte[] meesageHeadArray,int offset)
		{
            try
			{
				AcmsDefaults msg = new AcmsDefaults();
                msg.flags = meesageHeadArray[offset]; offset++;
                msg.clientType = meesageHeadArray[offset]; offset++;
                msg.messageType = System.BitConverter.ToUInt16(meesageHeadArray, offset); offset = offset + 2;
                msg.messageID = BitConverter.ToInt32(meesageHeadArray, offset); offset = offset + 4;
                msg.bodyLength = BitConverter.ToInt32(meesageHeadArray, offset); offset = offset + 4;
                // A negative body length is rejected with null rather than an exception.
                if (msg.bodyLength < 0)
                {
                    return null;
                }

                byte byLen = meesageHeadArray[offset]; offset++;
                if (byLen > idFieldLength)
                {
                    return null;
                }
                // The offset skips the whole fixed field, not just the used bytes, so the next
                // length byte sits at the same position for any ID length.
                msg.userID = TextEncoding.GetInstance().GetString(meesageHeadArray, offset, byLen); offset = offset + idFieldLength;
               
                byte destUserIDLen = meesageHeadArray[offset]; offset++;
                if (destUserIDLen > idFieldLength)
                {
                    return null;
                }
                msg.destUserID = TextEncoding.GetInstance().GetString(meesageHeadArray, offset, destUserIDLen); offset = offset + idFieldLength;

                return msg;
            }
            catch(Exception)
            {
				// A buffer too short for the header makes the indexer or BitConverter throw; that
				// is mapped to null, like the explicit checks above.
				return null;
            }

		}

        /// <summary>
        /// 获取传输字节流
        /// </summary>
        /// <returns></returns>
        public byte[] GetBuffer()
        {
            // The array starts zeroed, so ID bytes past each string's length stay 0.
            byte[] meesageHeadArray = new byte[this.Length];
            int offset = 0;

            meesageHeadArray[offset] = this.flags;
            offset++;
            meesageHeadArray[offset] = this.clientType;
            offset++;

            // BitConverter uses the machine's byte order, the same order Parse reads with.
            byte[] messageTypeArray = BitConverter.GetBytes(this.messageType);
            for (int i = 0; i < messageTypeArray.Length; i++)
            {
                meesageHeadArray[offset + i] = messageTypeArray[i];
            }
            offset = offset + 2;

            byte[] messageIDArray = BitConverter.GetBytes(this.messageID);
            for (int i = 0; i < messageIDArray.Length; i++)
            {
                meesageHeadArray[offset + i] = messageIDArray[i];
            }
            offset = offset + 4;

            byte[] bodyLengthArray = BitConverter.GetBytes(this.bodyLength);
            for (int i = 0; i < bodyLengthArray.Length; i++)
            {
                meesageHeadArray[offset + i] = bodyLengthArray[i];
            }
            offset = offset + 4;

            byte[] idSourArea = TextEncoding.GetInstance().GetBytes(this.userID);
            // An ID whose encoded bytes exceed the field width cannot fit the fixed layout, so
            // encoding throws instead of truncating.
            if (idSourArea.Length > idFieldLength)
            {
                throw new Exception(String.Format(ResourceCipher.ReadEmbeddedString(25140), this.userID));
            }
            meesageHeadArray[offset] = (byte)idSourArea.Length;
            offset++;
            for (int i = 0; i < idSourArea.Length; i++)
            {
                meesageHeadArray[offset + i] = idSourArea[i];
            }
            offset = offset + idFieldLength;

            byte[] destUserIDSourArray = TextEncoding.GetInstance().GetBytes(this.destUserID);
            if (destUserIDSourArray.Length > idFieldLength)
            {
                throw new Exception(String.Format(ResourceCipher.ReadEmbeddedString(25222), this.destUserID));
            }
            meesageHeadArray[offset] = (byte)(destUserIDSourArray.Length);
            offset++;
            for (int i = 0; i < destUserIDSourArray.Length; i++)
            {
                meesageHeadArray[offset + i] = destUserIDSourArray[i];
            }
            offset = offset + idFieldLength;

            return meesageHeadArray;
        }

        /// <summary>
        /// 将Message直接编码到指定byte[]中
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        public void SetBuffer(byte[] bytes,int offset)
        {
            byte[] headbytes = GetBuffer();
            // The target needs HeaderSize bytes free from offset, or BlockCopy throws
            // ArgumentException.
            System.Buffer.BlockCopy(headbytes, 0, bytes, offset, headbytes.Length);
        }

		
		public override string ToString()
		{
            return string.Format(ResourceCipher.ReadEmbeddedString(25312), messageType, userID);
		}
     

	}
}
