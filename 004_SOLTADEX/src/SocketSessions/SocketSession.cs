/*
 * Runs a text-mode server read loop that splits each client's byte stream on a delimiter pattern
 * and decodes every piece with a single shared MessageCodec. SetContext must supply that codec
 * before any connection is accepted, because CreateOperation and OnReadCompleted both use it.
 * StartReading issues the first asynchronous read, and each completion re-issues the next read
 * into the same reader. A session is closed when the peer disconnects, when a piece fails to
 * decode, when the buffer fills without a complete pattern, or when reading throws.
 */
namespace SocketSessions
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using ESBasic.Loggers;
    using Licensing;
    using Resources;
    using RelayProtocol;
    using ConnectionStreaming;
    using PatternReading;
    internal class SocketSession : ServerBase
    {
        /// <summary>
        /// Null until SetContext runs; supplies the stream format, the text decoder and message
        /// decoding for every session.
        /// </summary>
        private MessageCodec codec;

        public override ConnectionMode GetKind() {
            return ConnectionMode.Text;
        }
        public override void SetContext(Payload context) {
            // Any payload that is not a MessageCodec throws, and the previous codec is kept.
            MessageCodec messageCodec = context as MessageCodec;
            if (messageCodec == null) {
                throw new ArgumentException(ResourceStringDecoder.DecodeResourceString(45988));
            }
            codec = messageCodec;
        }
        public override Payload GetContext() {
            return codec;
        }
        internal override ClientSession CreateOperation(NetworkStream stream, IPEndPoint endPoint) {
            // The cast throws InvalidCastException unless the codec also implements TextDecoder.
            ConnectionStream connectionStream = new ConnectionStream(stream, GetStreamSettings(), codec.GetStreamFormat(), (TextDecoder)codec);
            return new PatternReader(connectionStream, endPoint, readerSettings, GetReaderOptions());
        }
        public override void Initialize() {
            string statusMessage = null;
            // A non-null status message aborts startup before base.Initialize runs.
            if (licenseCheckEnabled) {
                statusMessage = LicenseManager.GetInstance().GetStatusMessage();
            }
            if (statusMessage != null) {
                throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(43560), statusMessage));
            }
            base.Initialize();
        }
        internal override void StartReading(ClientSession session) {
            try {
                PatternReader reader = (PatternReader)session;
                // Appends new bytes after the ones already held, limited to the buffer's remaining
                // space.
                reader.GetNetworkStream().BeginRead(reader.GetBuffer(), reader.GetReadCount(), reader.GetRemaining(), new AsyncCallback(OnReadCompleted), reader);
            } catch (Exception ex) {
                // Only I/O and disposal errors close the session; any other error is logged and
                // the session stays as it is.
                if (ex is IOException || ex is ObjectDisposedException) {
                    CloseSession(session, ConnectionContext.NetworkError);
                } else {
                    Logger2.Log(ex, ResourceStringDecoder.DecodeResourceString(46082), ErrorLevel.Standard);
                }
            }
        }
        protected override void OnReadCompleted(IAsyncResult result) {
            PatternReader reader = (PatternReader)result.AsyncState;
            // Completions that arrive after the session was closed are ignored.
            if (reader.IsClosed()) {
                return;
            }
            try {
                int count = reader.GetNetworkStream().EndRead(result);
                // A zero-byte read means the peer closed the connection.
                if (count <= 0) {
                    CloseSession(reader, ConnectionContext.NetworkError);
                    return;
                }
                reader.AddReadCount(count);
                // Drains every complete message now buffered; for example, one read holding two
                // delimited texts leads to two HandleReceived calls before the next read.
                string text = reader.ReadUntilPattern();
                while (text != null) {
                    DecodedMessage message = codec.Decode(text);
                    if (message == null) {
                        // The first undecodable text ends the session, and any texts still
                        // buffered after it are dropped.
                        CloseSession(reader, ConnectionContext.InvalidMessage);
                        Logger2.Log(ResourceStringDecoder.DecodeResourceString(40202), string.Format(ResourceStringDecoder.DecodeResourceString(40230), reader.GetRemoteEndPoint(), InvalidMessage.HeaderParseFailed), ResourceStringDecoder.DecodeResourceString(46238), ErrorLevel.High);
                        ReportInvalidMessage(reader.GetRemoteEndPoint(), InvalidMessage.HeaderParseFailed);
                        return;
                    }
                    ReceiveContext receiveContext = new ReceiveContext(message, text, reader.GetRemoteEndPoint());
                    HandleReceived(reader, receiveContext);
                    text = reader.ReadUntilPattern();
                }
                // No further read is started once the server has stopped or a handler has closed
                // the session.
                if (stopped || reader.IsClosed()) {
                    return;
                }
                // A full buffer with no complete pattern left means one message is larger than the
                // buffer, so it is reported as a size overflow.
                if (!reader.IsFull()) {
                    reader.GetNetworkStream().BeginRead(reader.GetBuffer(), reader.GetReadCount(), reader.GetRemaining(), new AsyncCallback(OnReadCompleted), reader);
                    return;
                }
                CloseSession(reader, ConnectionContext.InvalidMessage);
                Logger2.Log(ResourceStringDecoder.DecodeResourceString(40202), string.Format(ResourceStringDecoder.DecodeResourceString(40230), reader.GetRemoteEndPoint(), InvalidMessage.MessageSizeOverflow), ResourceStringDecoder.DecodeResourceString(46238), ErrorLevel.High);
                ReportInvalidMessage(reader.GetRemoteEndPoint(), InvalidMessage.MessageSizeOverflow);
            } catch (Exception ex) {
                // Any error closes the session; errors other than I/O and disposal are also logged.
                if (ex is IOException || ex is ObjectDisposedException) {
                    CloseSession(reader, ConnectionContext.NetworkError);
                } else {
                    Logger2.Log(ex, ResourceStringDecoder.DecodeResourceString(46238), ErrorLevel.Standard);
                    // The check avoids closing a session that a handler already closed.
                    if (!reader.IsClosed()) {
                        CloseSession(reader, ConnectionContext.NetworkError);
                    }
                }
            }
        }
    }
}
