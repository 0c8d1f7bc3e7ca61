using System;
using System.Net;
using ESBasic;

namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// The binary message: a BeaconMessageType header and a body of the header's body length, lying in a
	/// byte array at an offset (no body when that length is 0).
	/// </summary>
	internal class MessageBuffer : Message
	{
		private BeaconMessageType header;
		private DataBuffer body;
		private IPEndPoint sourceEndPoint;

		public MessageBuffer(BeaconMessageType header, byte[] data, int offset, IPEndPoint sourceEndPoint)
			: this(header, data == null ? null : new DataBuffer(data, offset, header.GetBodyLength()), sourceEndPoint)
		{
		}

		public MessageBuffer(BeaconMessageType header, DataBuffer body, IPEndPoint sourceEndPoint)
		{
			this.header = header;
			this.body = body;
			this.sourceEndPoint = sourceEndPoint;
		}

		public MessageHeader Header
		{
			get { return this.header; }
		}

		public DataBuffer Body
		{
			get { return this.body; }
		}

		public BeaconMessageType GetHeader()
		{
			return this.header;
		}

		public IPEndPoint GetSourceEndPoint()
		{
			return this.sourceEndPoint;
		}

		public byte[] ToBytes()
		{
			int headerSize = this.header.GetPacketSize();
			int bodyLength = this.header.GetBodyLength();
			byte[] bytes = new byte[headerSize + bodyLength];
			this.header.Serialize(bytes, 0);
			if (bodyLength > 0)
			{
				Buffer.BlockCopy(this.body.Data, this.body.Offset, bytes, headerSize, bodyLength);
			}
			return bytes;
		}
	}
}
