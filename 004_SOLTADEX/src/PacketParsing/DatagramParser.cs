/*
 * Turns one received datagram into a ParseOutcome. It runs its checks in a fixed order and returns
 * at the first one that fails, with a status code naming the failure. Only when the size limits,
 * the header parse and the token all pass is the body copied out. The body is then wrapped, with
 * the header and the sender endpoint, into a MessageBuffer.
 */
using System;
using System.Net;

using hlObT5Zg6BDaOQ67xfn;
using PacketModels;
using SNLNKFWxcqLXw2537t2;
using SOLTADEX.Communication.Basic;
using Uol3cTZhsnpvR9tESk1;
using W2QdXh53V5nU6c4Ri0N;



namespace PacketParsing
{
    class DatagramParser : ParseResult
    {
        private ByteReader packetReader;
        private int maxPacketLength;
        private string tag;

        public ParseOutcome ParseDatagram(IPEndPoint remoteEndPoint, byte[] buffer)
        {
            // A null buffer yields null rather than a ParseOutcome carrying a status code.
            if (buffer == null)
            {
                return null;
            }

            if (buffer.Length > this.maxPacketLength)
            {
                return new ParseOutcome(remoteEndPoint, InvalidMessage.MessageSizeOverflow);
            }

            // This check comes before parsing, so ParsePacket at offset 0 has a full fixed-size
            // header to read.
            if (buffer.Length < this.packetReader.GetFixedSize())
            {
                return new ParseOutcome(remoteEndPoint, InvalidMessage.LengthError);//数据长度太小。
            }

            BeaconMessageType header = this.packetReader.ParsePacket(buffer, 0);//解析协议,返回为null表示无法解析。
            if (header == null)
            {
                return new ParseOutcome(remoteEndPoint, InvalidMessage.InvalidHeader);//解析失败
            }

            if (!(header.Token == this.packetReader.Token))
            {
                return new ParseOutcome(remoteEndPoint, InvalidMessage.TokenMismatch);
            }

            // For example, a 16-byte header with BodyLength 40 needs 56 bytes. Negative lengths
            // are rejected next, before this sum is used. The long sum cannot overflow.
            long totalLength = (long)this.packetReader.GetFixedSize() + header.GetBodyLength();
            if (header.GetBodyLength() < 0)
            {
                return new ParseOutcome(remoteEndPoint, InvalidMessage.InvalidHeader);
            }

            if (totalLength > buffer.Length)
            {//数据不完整，等后续数据到达
                return new ParseOutcome(remoteEndPoint, InvalidMessage.LengthError);
            }

            // The body stays null when BodyLength is 0. Bytes past the fixed size plus the body
            // length are ignored: a 100-byte buffer with a 56-byte total leaves 44 trailing bytes
            // unused.
            byte[] body = null;
            if (header.GetBodyLength() > 0)
            {
                body = new byte[header.GetBodyLength()];
                System.Buffer.BlockCopy(buffer, this.packetReader.GetFixedSize(), body, 0, header.GetBodyLength());
            }

            MessageBuffer message = new MessageBuffer(header, body, 0, remoteEndPoint);
            return new ParseOutcome(remoteEndPoint, message);
        }
    }
}
