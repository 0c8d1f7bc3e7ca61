using System;
using System.Security.Cryptography;
using System.Text;

namespace Transport.Framing
{
    /// <summary>
    /// The server's answer to a browser's WebSocket opening handshake (RFC 6455 section 4.2.2).
    /// </summary>
    internal class ReportBuilder
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private string request;

        public ReportBuilder(string request)
        {
            this.request = request;
        }

        /// <summary>
        /// The 101 reply whose Sec-WebSocket-Accept is the base64 SHA-1 of the request's
        /// Sec-WebSocket-Key and the protocol's GUID.
        /// </summary>
        public string BuildSummary()
        {
            string key = null;
            foreach (string line in this.request.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(colon + 1).Trim();
                }
            }
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes(key + AcceptGuid)));
            }
            return "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
        }
    }
}
