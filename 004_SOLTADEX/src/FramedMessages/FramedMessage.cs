/*
 * Frames a body behind a fixed header: an 8-byte message id in BitConverter byte order, then the
 * kind cast to a single byte at position 8, with the body starting at position 12. WriteTo writes
 * that layout and Deserialize reads the same positions back, so the two must change together.
 */
namespace FramedMessages
{
    using System;
    using System.Text;
    using ESBasic;

    internal partial class FramedMessage : Messages.IPayload
    {
        /// <summary>
        /// 12.
        /// </summary>
        public static int HeaderSize = 12;

        private ulong messageId;

        private rcEgQin8C1UEV3kYROa.IPacketOptions kind;

        private DataBuffer body;

        public FramedMessage(ulong messageId, DataBuffer body, rcEgQin8C1UEV3kYROa.IPacketOptions kind)
        {
            this.messageId = messageId;
            this.body = body;
            this.kind = kind;
        }

        /// <summary>
        /// The wire length is the body length plus HeaderSize, so a 20-byte body needs 32 bytes.
        /// </summary>
        public int GetSize() => body.Length + HeaderSize;

        public ulong GetMessageId() => messageId;

        public rcEgQin8C1UEV3kYROa.IPacketOptions GetKind() => kind;

        public DataBuffer GetBody() => body;

        public void WriteTo(byte[] buffer, int offset)
        {
            byte[] messageIdBytes = BitConverter.GetBytes(messageId);
            System.Buffer.BlockCopy(messageIdBytes, 0, buffer, offset, 8);
            buffer[offset+8] = (byte)kind;
            System.Buffer.BlockCopy(body.Data, body.Offset, buffer, offset+12, body.Length);
        }

        public static FramedMessage Deserialize(byte[] buffer, int offset, int length)
        {
            ulong messageId = BitConverter.ToUInt64(buffer, offset);
            rcEgQin8C1UEV3kYROa.IPacketOptions kind = (rcEgQin8C1UEV3kYROa.IPacketOptions)buffer[offset + 8];
            // The body length is the framed length minus 12, so a 32-byte frame gives a 20-byte
            // body.
            DataBuffer body = new DataBuffer(buffer, offset + 12, length - 12);
            FramedMessage message = new FramedMessage(messageId, body, kind);
            return message;
        }
    }
}
