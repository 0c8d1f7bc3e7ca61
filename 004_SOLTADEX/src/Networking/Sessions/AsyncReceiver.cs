/*
 * Runs the receive side of a stream-socket server, using a codec set through SetCompressor to
 * split incoming bytes into delimited text messages and parse them. CreateSession wraps each
 * accepted stream in a DelimitedReceiver built from the codec's delimiter and the size limit.
 * CloseSession issues the first BeginRead, and EndAccept handles each completion, dispatching
 * every complete message before reading again. The codec must be set before sessions are created.
 * Sessions are disconnected on zero-byte reads, I/O errors, unparseable text or a size overflow.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using Sessions;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using DelimitedFraming;
using Licensing2;
using Localization;
using Messages;

namespace Networking.Sessions
{
    internal class AsyncReceiver : Streaming.Transport.ConnectionServer
    {
        #region abstract method implement

        /// <summary>
        /// Shared by every session; set only through SetCompressor and null until then.
        /// </summary>
        private IMessageCodec messageCodec;

        public override ConnectionMode GetTransportInfo()
        {
            return ConnectionMode.StreamSocket;
        }

        public override void SetCompressor(MessageCodec options)
        {
            // Any object that is not an IMessageCodec, including null, throws here and leaves the
            // previously set codec in place.
            IMessageCodec codec = options as IMessageCodec;
            if (codec == null)
            {
                throw new ArgumentException(ResourceCipher.ReadEmbeddedString(45968));
            }
            messageCodec = codec;
        }

        public override MessageCodec GetCompressor()
        {
            return (MessageCodec)messageCodec;
        }

        internal override AsyncOperation CreateSession(NetworkStream stream, IPEndPoint remoteEndPoint)
        {
            // Delimiter and codec are read when the session is created, so a later SetCompressor
            // call affects only new sessions.
            ConnectionContext context = new ConnectionContext(stream, GetRetryCount(), messageCodec.GetDelimiter(), (ConnectionKind)messageCodec);
            return new DelimitedReceiver(context, remoteEndPoint, messageHandler, GetMaxMessageSize());
        }

        public override void Initialize()
        {
            string status = null;
            // The status is consulted only when accepting connections; any non-null message aborts
            // before base initialization runs.
            if (isAcceptingConnections)
            {
                status = LicenseChecker.GetInstance().GetStatusMessage();
            }
            if (status != null)
            {
                throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(43540), status));
            }
            base.Initialize();
        }

        internal override void CloseSession(AsyncOperation session)
        {
            try
            {
                DelimitedReceiver receiver = (DelimitedReceiver)session;
                // Reads into the buffer starting at ReceivedCount, for at most PendingCount bytes;
                // completion goes to EndAccept with the receiver as state.
                receiver.GetStream().BeginRead(receiver.ReceiveBuffer, receiver.ReceivedCount, receiver.PendingCount, EndAccept, receiver);
            }
            catch (Exception ex)
            {
                // I/O and disposed-stream errors count as the remote side closing; any other error
                // is only logged, and no read is left pending.
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    DisconnectSession(session, DisconnectReason.RemoteClosed);
                }
                else
                {
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(46062), ErrorLevel.High);
                }
            }
        }

        protected override void EndAccept(IAsyncResult result)
        {
            DelimitedReceiver receiver = (DelimitedReceiver)result.AsyncState;
            // A completion can arrive after the session was closed, so EndRead is skipped then.
            if (receiver.IsClosed())
            {
                return;
            }
            try
            {
                int count = receiver.GetStream().EndRead(result);
                // A zero-byte read means the peer has shut down its side.
                if (count <= 0)
                {
                    DisconnectSession(receiver, DisconnectReason.RemoteClosed);
                    return;
                }
                receiver.AddReceived(count);

                // ReadMessage yields null once no complete message remains, so one chunk holding
                // two delimited messages produces two dispatches.
                string text = receiver.ReadMessage();
                while (text != null)
                {
                    IParseResult parsed = messageCodec.Parse(text);
                    // One unparseable message drops the whole connection, and any messages still
                    // buffered are discarded.
                    if (parsed == null)
                    {
                        DisconnectSession(receiver, DisconnectReason.SerNotfy_Exception);
                        logger.Log(ResourceCipher.ReadEmbeddedString(40182), string.Format(ResourceCipher.ReadEmbeddedString(40210), receiver.GetRemoteEndPoint(), InvalidMessage.ProtocolIncorrect), ResourceCipher.ReadEmbeddedString(46218), ErrorLevel.Standard);
                        RaiseInvalidMessage(receiver.GetRemoteEndPoint(), InvalidMessage.ProtocolIncorrect);
                        return;
                    }
                    MessageEnvelope envelope = new MessageEnvelope(parsed, text, receiver.GetRemoteEndPoint());
                    DispatchMessage(receiver, envelope);
                    text = receiver.ReadMessage();
                }

                // A dispatch handler may have closed the session or the server may be disposed;
                // the read is not rearmed then.
                if (isDisposed || receiver.IsClosed())
                {
                    return;
                }

                // IsComplete with no further message to read is reported as a size overflow and
                // ends the session.
                if (receiver.IsComplete())
                {
                    DisconnectSession(receiver, DisconnectReason.SerNotfy_Exception);
                    logger.Log(ResourceCipher.ReadEmbeddedString(40182), string.Format(ResourceCipher.ReadEmbeddedString(40210), receiver.GetRemoteEndPoint(), InvalidMessage.MessageSizeOverflow), ResourceCipher.ReadEmbeddedString(46218), ErrorLevel.Standard);
                    RaiseInvalidMessage(receiver.GetRemoteEndPoint(), InvalidMessage.MessageSizeOverflow);
                    return;
                }

                receiver.GetStream().BeginRead(receiver.ReceiveBuffer, receiver.ReceivedCount, receiver.PendingCount, EndAccept, receiver);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    DisconnectSession(receiver, DisconnectReason.RemoteClosed);
                }
                else
                {
                    // Unlike CloseSession, unexpected errors here also disconnect, so a failed
                    // receive does not leave the session open.
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(46218), ErrorLevel.High);
                    DisconnectSession(receiver, DisconnectReason.RemoteClosed);
                }
            }
        }
        #endregion
    }
}
