/*
 * Turns one received datagram into an Envelope by running checks in a fixed order: null, maximum
 * size, header size, header parse, header field match, body length sign and fit. The first failing
 * check returns an Envelope holding only the sender and an InvalidMessage kind. A datagram that
 * passes every check has its body copied from after the fixed header and wrapped with the header
 * in a MessageBuffer.
 */
using System;
using System.Net;
using Net.Model;

namespace Net.Codec {
    class PacketDecoder : DecoderBase {
        private int maxMessageLength;
        private ByteReader headerReader;
        private string label;
        public Envelope Decode(IPEndPoint remoteEndPoint, byte[] data) {
            if (data == null)
                return null;
            // A datagram of exactly maxMessageLength bytes is accepted.
            if (data.Length > maxMessageLength) {
                Envelope tooLong = new Envelope(remoteEndPoint, InvalidMessage.MessageSizeOverflow);
                return tooLong;
            }
            // The whole fixed header must be present before it is parsed from offset 0.
            if (data.Length < headerReader.GetFixedSize()) {
                Envelope tooShort = new Envelope(remoteEndPoint, InvalidMessage.LengthError);
                return tooShort;
            }
            BeaconMessageType header = headerReader.ParsePacket(data, 0);
            if (header == null) {
                Envelope noHeader = new Envelope(remoteEndPoint, InvalidMessage.ParseHeaderError);
                return noHeader;
            }
            if (header.GetPriority() != headerReader.GetVersion()) {
                Envelope badToken = new Envelope(remoteEndPoint, InvalidMessage.TokenError);
                return badToken;
            }
            // Summed before the sign check; a negative body length is rejected next and never
            // reaches the copy. The long sum cannot overflow.
            long totalLength = (long)headerReader.GetFixedSize() + header.GetBodyLength();
            if (header.GetBodyLength() < 0) {
                Envelope badBodyLength = new Envelope(remoteEndPoint, InvalidMessage.ParseHeaderError);
                return badBodyLength;
            }
            // Trailing bytes beyond header plus body are ignored; with fixed size 8 and body
            // length 10, any array of at least 18 bytes passes.
            if (totalLength > data.Length) {
                Envelope incomplete = new Envelope(remoteEndPoint, InvalidMessage.LengthError);
                return incomplete;
            }
            // A zero body length leaves body null, not an empty array.
            byte[] body = null;
            if (header.GetBodyLength() > 0) {
                body = new byte[header.GetBodyLength()];
                Buffer.BlockCopy(data, headerReader.GetFixedSize(), body, 0, header.GetBodyLength());
            }
            MessageBuffer packet = new MessageBuffer(header, body, 0, remoteEndPoint);
            Envelope envelope = new Envelope(remoteEndPoint, packet);
            return envelope;
        }
    }
}
