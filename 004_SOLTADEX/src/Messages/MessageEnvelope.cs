using SOLTADEX.Communication.Basic;
using Localization;
using System;
using System.Net;

namespace Messages
{
    /// <summary>
    /// 文本消息，包含消息头、消息内容以及远程地址。
    /// </summary>
    [Serializable]
    internal class MessageEnvelope : Message
    {
        private string content;
        private IParseResult header;
        private IPEndPoint remoteEndPoint;

        /// <summary>
        /// The content is the message's whole text, its delimiter included as it was received.
        /// </summary>
        public MessageEnvelope(IParseResult header, string content, IPEndPoint remoteEndPoint)
        {
            this.header = header;
            this.content = content;
            this.remoteEndPoint = remoteEndPoint;
        }

        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        public MessageHeader Header
        {
            get { return header; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
        }

        public IPEndPoint GetSourceEndPoint()
        {
            return remoteEndPoint;
        }

        public byte[] ToBytes()
        {
            return GetContentBytes();
        }

        public int ContentLength()
        {
            return content.Length;
        }

        public byte[] GetContentBytes()
        {
            return header.GetConnectionKind().EncodeText(content);
        }

        public object ShallowCopy()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format(ResourceCipher.ReadEmbeddedString(48898), header.MessageType, header.UserID, header.DestUserID);
        }
    }
}
