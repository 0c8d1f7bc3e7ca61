using System.Net;

namespace Net.Model {
    partial class Envelope {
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
