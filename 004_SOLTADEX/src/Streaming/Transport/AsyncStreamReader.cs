using System;
using System.Net.Sockets;
using System.IO;
using ESBasic;
using ESBasic.Loggers;
using System.Net;
using BufferedReceive;
using Licensing2;
using Localization;
using SOLTADEX.Communication.Basic;
using Sessions;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace Streaming.Transport
{
    internal class AsyncStreamReader : ConnectionServer
    {
        private ByteReader byteReader;

        public override ConnectionMode GetTransportInfo()
        {
            return ConnectionMode.TCP;
        }

        public override void SetCompressor(MessageCodec a)
        {
            ByteReader b = a as ByteReader;
            if (b == null)
            {
                throw new ArgumentException(ResourceCipher.ReadEmbeddedString(45076));
            }
            byteReader = b;
        }

        public override MessageCodec GetCompressor()
        {
            return (MessageCodec)this.byteReader;
        }

        internal override AsyncOperation CreateSession(NetworkStream a, IPEndPoint b)
        {
            return new BufferedReceiver(a, b, this.byteReader.GetFixedSize(), base.messageHandler, base.GetMaxMessageSize());
        }

        public override void Initialize()
        {
            string a = null;
            if (isAcceptingConnections)
            {
                a = LicenseChecker.GetInstance().GetStatusMessage();
            }
            if (a != null)
            {
                throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(43540), a));
            }
            base.Initialize();
        }

        internal override void CloseSession(AsyncOperation a)
        {
            try
            {
                BufferedReceiver receiver = (BufferedReceiver)a;
                a.GetStream().BeginRead(receiver.ReceiveBuffer, 0, this.byteReader.GetFixedSize(), new AsyncCallback(this.EndAccept), a);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    base.DisconnectSession(a, DisconnectReason.NetworkInterrupted);
                }
                else
                {
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(45174), ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// Reads one framed message: the rest of the fixed-size header, then a body of the size the
        /// header declares. Returns null after it has already disconnected the client, so callers
        /// only need to stop.
        /// </summary>
        private MessageBuffer ReadPacket(IAsyncResult a)
        {
            BufferedReceiver xp = (BufferedReceiver)a.AsyncState;
            int bytesRead = xp.GetStream().EndRead(a);
            // EndRead returning zero means the peer closed the stream, so there is nothing to
            // parse.
            if (bytesRead <= 0)
            {
                base.DisconnectSession(xp, DisconnectReason.NetworkInterrupted);
                return null;
            }

            int headerSize = byteReader.GetFixedSize();
            // The first read may return only part of the header. For example, with a 12-byte
            // header and 5 bytes read, the remaining 7 are read from offset 5.
            int remaining = headerSize - bytesRead;
            NetworkUtil.ReadFully(xp.GetStream(), xp.ReceiveBuffer, bytesRead, remaining);
            VerifyHandshake(xp, xp.ReceiveBuffer);
            BeaconMessageType header = byteReader.ParsePacket(xp.ReceiveBuffer, 0);

            // The size check counts header and body together. With a 12-byte header and a limit of
            // 1000, a declared body of 989 is rejected and 988 passes.
            bool invalid = header == null
                || header.GetPriority() != byteReader.GetVersion()
                || headerSize + header.GetBodyLength() > GetRetryCount();
            if (invalid)
            {
                // A failed parse gives no token to compare, so the reason stays HeaderParseFailed.
                // Otherwise a matching token means the size check is what failed.
                InvalidMessage reason = InvalidMessage.HeaderParseFailed;
                if (header != null)
                {
                    reason = (header.GetPriority() == byteReader.GetVersion()) ? InvalidMessage.MessageSizeOverflow : InvalidMessage.TokenMismatch;
                }
                // The client is disconnected before the report is logged and raised, so it cannot
                // send more data on this connection.
                base.DisconnectSession(xp, DisconnectReason.MessageInvalid);
                logger.Log(ResourceCipher.ReadEmbeddedString(40182), string.Format(ResourceCipher.ReadEmbeddedString(40210), xp.GetRemoteEndPoint(), reason), ResourceCipher.ReadEmbeddedString(45334), ErrorLevel.Standard);
                RaiseInvalidMessage(xp.GetRemoteEndPoint(), reason);
                return null;
            }

            byte[] tmpBytes = null;
            // A zero-length body leaves tmpBytes null, and the packet is built with a header only.
            if (header.GetBodyLength() > 0)
            {
                if (header.GetBodyLength() > GetRetryCount())
                {
                    string text = string.Format(ResourceCipher.ReadEmbeddedString(45490), header.GetBodyLength(), xp.GetRemoteEndPoint());
                    logger.Log(ResourceCipher.ReadEmbeddedString(45638), text, ResourceCipher.ReadEmbeddedString(45680), ErrorLevel.Standard);
                    base.DisconnectSession(xp, DisconnectReason.MessageInvalid);
                    return null;
                }
                tmpBytes = NetworkUtil.ReadExactBytes(xp.GetStream(), header.GetBodyLength());
            }
            return new MessageBuffer(header, tmpBytes, 0, xp.GetRemoteEndPoint());
        }

        /// <summary>
        /// Completion callback for every header read. Each pass handles one message and then
        /// re-arms BeginRead, so each connection has at most one read pending.
        /// </summary>
        protected override void EndAccept(IAsyncResult a)
        {
            BufferedReceiver b = (BufferedReceiver)a.AsyncState;
            // Stops at once when the flag on the receiver is set, and starts no further read.
            if (b.IsClosed())
            {
                return;
            }
            try
            {
                MessageBuffer packet = this.ReadPacket(a);
                if (packet == null)
                {
                    return;
                }
                if (IsSendEnabled())
                {
                    // The packet is queued before the next read starts, so messages are handled in
                    // the order they came; receiving goes on while the message is processed.
                    b.GetPortWatcher().WaitUntilNotFull();
                    b.GetPortWatcher().Enqueue(packet);
                    if (!isDisposed && !b.IsClosed())
                    {
                        b.GetStream().BeginRead(b.ReceiveBuffer, 0, byteReader.GetFixedSize(), new AsyncCallback(EndAccept), b);
                    }
                }
                else
                {
                    // Here the message is dispatched first, and the next read starts only after
                    // that and only when the condition allows it.
                    DispatchMessage(b, packet);
                    if (!isDisposed && !b.IsClosed() && ShouldDropSession(b))
                    {
                        b.GetStream().BeginRead(b.ReceiveBuffer, 0, byteReader.GetFixedSize(), new AsyncCallback(EndAccept), b);
                    }
                }
            }
            catch (Exception ex)
            {
                // IOException and ObjectDisposedException mean the connection went away, which is
                // treated as a network disconnect. Other errors are logged, and the session, which
                // reads no further, is disconnected as well.
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    DisconnectSession(b, DisconnectReason.NetworkInterrupted);
                }
                else
                {
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(45822), ErrorLevel.High);
                    DisconnectSession(b, DisconnectReason.NetworkInterrupted);
                }
            }
        }
    }
}
