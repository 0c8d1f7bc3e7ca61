/*
 * Receives length-prefixed messages over stream connections, one asynchronous read chain per
 * session. SetContext stores the ByteReader whose fixed size is the header length, so it must be
 * called before sessions are created or read from. StartReading issues the first header read, and
 * OnReadCompleted runs when that read completes: ReadMessage finishes the header, validates it and
 * reads the body, and the result is then either queued or handled directly. Each completed message
 * issues the next header read, which keeps the chain going until the server stops, the session
 * closes or a failure ends it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ESBasic.Loggers;
using Identifiers;
using Licensing;
using ReceiveHandling;
using Resources;

namespace AsyncNetwork
{
    /// <summary>
    /// Receives messages on each connection: a fixed-length header first, then the body it
    /// announces, using the ByteReader set through SetContext.
    /// </summary>
    internal class AsyncSocketConnection : ServerBase
    {
        /// <summary>
        /// Shared by every session and null until SetContext succeeds; CreateOperation,
        /// StartReading and ReadMessage all dereference it.
        /// </summary>
        private ByteReader packetReader;

        public override ConnectionMode GetKind()
        {
            return ConnectionMode.Stream;
        }

        public override void SetContext(Payload context)
        {
            // Any context that is not a ByteReader, including null, is rejected.
            ByteReader reader = context as ByteReader;
            if (reader == null)
            {
                throw new ArgumentException(ResourceStringDecoder.DecodeResourceString(45096));
            }
            packetReader = reader;
        }

        public override Payload GetContext()
        {
            return packetReader;
        }

        internal override ClientSession CreateOperation(NetworkStream stream, IPEndPoint endPoint)
        {
            return new ReceiveHandler(stream, endPoint, packetReader.GetFixedSize(), sessionOptions, GetReceiveOptions());
        }

        public override void Initialize()
        {
            string message = null;
            // A non-null status message aborts initialization before base.Initialize runs; with
            // CheckLicense off, message stays null and initialization always proceeds.
            if (CheckLicense)
            {
                message = LicenseManager.GetInstance().GetStatusMessage();
            }
            if (message != null)
            {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(43560), message));
            }
            base.Initialize();
        }

        internal override void StartReading(ClientSession session)
        {
            try
            {
                ReceiveHandler handler = (ReceiveHandler)session;
                // Asks for at most the header length into offset 0; the read may complete with
                // fewer bytes, which ReadMessage makes up. Here only I/O and disposal errors close
                // the session, while other errors are just logged.
                session.GetStream().BeginRead(handler.GetReceiveBuffer(), 0, packetReader.GetFixedSize(), new AsyncCallback(OnReadCompleted), session);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    CloseSession(session, ConnectionContext.SocketError);
                }
                else
                {
                    Logger2.Log(ex, ResourceStringDecoder.DecodeResourceString(45194), ErrorLevel.High);
                }
            }
        }

        private MessageBuffer ReadMessage(IAsyncResult result)
        {
            ReceiveHandler handler = (ReceiveHandler)result.AsyncState;
            int received = handler.GetStream().EndRead(result);
            // Zero bytes from EndRead means the peer closed the stream, so the session is closed
            // and null tells OnReadCompleted to stop without issuing another read.
            if (received <= 0)
            {
                CloseSession(handler, ConnectionContext.SocketError);
                return null;
            }

            int headerLength = packetReader.GetFixedSize();
            // Completes a partial header, e.g. header length 16 with 10 bytes received gives
            // remaining 6, passed together with the offset 10.
            int remaining = headerLength - received;
            IdentifierProvider.FillBuffer(handler.GetStream(), handler.GetReceiveBuffer(), received, remaining);
            OnHeaderReceived(handler, handler.GetReceiveBuffer());
            BeaconMessageType header = packetReader.ParsePacket(handler.GetReceiveBuffer(), 0);

            // A header is rejected when it fails to parse, its priority differs from the reader's
            // version, or header plus body would exceed the maximum message size.
            bool invalid = header == null
                || header.GetPriority() != packetReader.GetVersion()
                || headerLength + header.GetBodyLength() > GetMaxMessageSize();
            if (invalid)
            {
                // Cause is inferred from which check failed, e.g. header 16, body 100, max 64 with
                // a matching priority gives 116 > 64 and so MessageSizeOverflow; a mismatched
                // priority gives TokenMismatch.
                InvalidMessage info = InvalidMessage.HeaderParseFailed;
                if (header != null)
                {
                    info = header.GetPriority() == packetReader.GetVersion() ? InvalidMessage.MessageSizeOverflow : InvalidMessage.TokenMismatch;
                }
                // The session is closed before logging and before the invalid-message event is
                // raised.
                CloseSession(handler, ConnectionContext.InvalidMessage);
                Logger2.Log(ResourceStringDecoder.DecodeResourceString(40202), string.Format(ResourceStringDecoder.DecodeResourceString(40230), handler.GetRemoteEndPoint(), info), ResourceStringDecoder.DecodeResourceString(45354), ErrorLevel.Standard);
                RaiseInvalidMessage(handler.GetRemoteEndPoint(), info);
                return null;
            }

            byte[] body = null;
            if (header.GetBodyLength() > 0)
            {
                if (header.GetBodyLength() > GetMaxMessageSize())
                {
                    string detail = string.Format(ResourceStringDecoder.DecodeResourceString(45510), header.GetBodyLength(), handler.GetRemoteEndPoint());
                    Logger2.Log(ResourceStringDecoder.DecodeResourceString(45658), detail, ResourceStringDecoder.DecodeResourceString(45700), ErrorLevel.Standard);
                    CloseSession(handler, ConnectionContext.InvalidMessage);
                    return null;
                }
                // The body is read in full, synchronously, on the callback thread; a zero body
                // length leaves body null.
                body = IdentifierProvider.ReadExactly(handler.GetStream(), header.GetBodyLength());
            }

            return new MessageBuffer(header, body, 0, handler.GetRemoteEndPoint());
        }

        protected override void OnReadCompleted(IAsyncResult result)
        {
            ReceiveHandler handler = (ReceiveHandler)result.AsyncState;
            // A callback arriving after the session closed returns without calling EndRead or
            // reading further.
            if (handler.IsClosed())
            {
                return;
            }

            try
            {
                MessageBuffer message = ReadMessage(result);
                if (message == null)
                {
                    return;
                }

                if (UsesMessageQueue())
                {
                    // Any wait here happens before the next BeginRead, so a full queue also holds
                    // back reading from this connection.
                    handler.GetMessageQueue().WaitIfFull();
                    // The message is enqueued before the next header read is issued, so messages
                    // are queued in the order they came.
                    handler.GetMessageQueue().Enqueue(message);
                    // No further read is issued once the server is stopped or the session closed,
                    // which ends this session's read chain.
                    if (!IsStopped && !handler.IsClosed())
                    {
                        handler.GetStream().BeginRead(handler.GetReceiveBuffer(), 0, packetReader.GetFixedSize(), new AsyncCallback(OnReadCompleted), handler);
                    }
                    return;
                }

                // The message is handled on the callback thread before the next header read, so a
                // slow handler delays this connection's reads.
                HandleMessage(handler, message);
                if (!IsStopped && !handler.IsClosed())
                {
                    // When ShouldContinueReading returns false, the chain stops with no read
                    // pending, while the session is left open.
                    if (!ShouldContinueReading(handler))
                    {
                        return;
                    }
                    handler.GetStream().BeginRead(handler.GetReceiveBuffer(), 0, packetReader.GetFixedSize(), new AsyncCallback(OnReadCompleted), handler);
                }
            }
            catch (Exception ex)
            {
                // I/O and disposal errors mean the connection is gone. Other errors are logged,
                // and the session, which reads no further, is closed as well.
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    CloseSession(handler, ConnectionContext.SocketError);
                }
                else
                {
                    Logger2.Log(ex, ResourceStringDecoder.DecodeResourceString(45842), ErrorLevel.High);
                    CloseSession(handler, ConnectionContext.SocketError);
                }
            }
        }
    }
}
