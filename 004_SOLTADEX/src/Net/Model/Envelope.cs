using System.Net;
using SOLTADEX.Communication.Basic;

namespace Net.Model {
    partial class Envelope {
        /// <summary>
        /// A datagram that failed a check: the sender and the kind of failure, no payload.
        /// </summary>
        public Envelope(IPEndPoint endpoint, InvalidMessage kind) {
            this.endpoint = endpoint;
            this.kind = kind;
        }

        /// <summary>
        /// A datagram that parsed: the sender and its message.
        /// </summary>
        public Envelope(IPEndPoint endpoint, Message payload) {
            this.endpoint = endpoint;
            this.payload = payload;
            this.kind = InvalidMessage.None;
        }

        IPEndPoint endpoint;
        public IPEndPoint GetEndpoint() {
            return endpoint;
        }
        public void SetEndpoint(IPEndPoint a) {
            endpoint = a;
        }
     
        Message payload;
        public Message GetPayload() {
            return payload;
        }
        public void SetPayload(Message a) {
            payload = a;
        }
     
        InvalidMessage kind;
        public InvalidMessage GetKind() {
            return kind;
        }
        public void SetKind(InvalidMessage a) {
            kind = a;
        }

        /// <summary>
        /// True only when no error kind was set, so callers test this before reading the payload.
        /// </summary>
        public bool IsNone() {
            return kind == InvalidMessage.None;
        }
    }
}
