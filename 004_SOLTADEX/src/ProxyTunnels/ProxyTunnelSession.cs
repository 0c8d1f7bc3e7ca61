using DelimitedFraming;
using ESBasic.Loggers;
using Localization;
using Messages;
using SOLTADEX.Communication.Basic;
using System;
using System.IO;
using System.Net.Sockets;

namespace ProxyTunnels
{
    /// <summary>
    /// 接收以分隔符分帧的文本消息的会话。
    /// </summary>
    internal class ProxyTunnelSession : ClientSocket
    {
        private IMessageCodec codec;
        private DelimitedReceiver receiver;

        public override ConnectionMode GetTransportInfo()
        {
            return ConnectionMode.Text;
        }

        protected override void OnConnected()
        {
            codec = (IMessageCodec)GetCompressor();
            ConnectionContext context = new ConnectionContext(networkStream, GetRetryCount(), codec.GetDelimiter(), (ConnectionKind)codec);
            receiver = new DelimitedReceiver(context, RemoteEndPoint, null, GetMaxMessageSize());
            networkStream.BeginRead(receiver.ReceiveBuffer, receiver.ReceivedCount, receiver.PendingCount, new AsyncCallback(OnDataRead), networkStream);
        }

        private void OnDataRead(IAsyncResult asyncResult)
        {
            NetworkStream stream = (NetworkStream)asyncResult.AsyncState;
            try
            {
                int readCount = stream.EndRead(asyncResult);
                if (readCount == 0)
                {
                    CloseStream(stream, true);
                    return;
                }

                receiver.AddReceived(readCount);
                string text = receiver.ReadMessage();
                while (text != null)
                {
                    IParseResult header = null;
                    InvalidMessage invalidMessage = InvalidMessage.None;
                    if (!codec.IsValid(text))
                    {
                        invalidMessage = InvalidMessage.InvalidFormat;
                    }
                    else
                    {
                        header = codec.Parse(text);
                        if (header == null)
                        {
                            invalidMessage = InvalidMessage.InvalidHeader;
                        }
                    }

                    if (invalidMessage != InvalidMessage.None)
                    {
                        RaiseInvalidMessage(RemoteEndPoint, InvalidMessage.InvalidHeader);
                        return;
                    }

                    Message message = new MessageEnvelope(header, text, RemoteEndPoint);
                    DispatchMessage(message);
                    text = receiver.ReadMessage();
                }

                stream.BeginRead(receiver.ReceiveBuffer, receiver.ReceivedCount, receiver.PendingCount, new AsyncCallback(OnDataRead), stream);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    CloseStream(stream, true);
                }
                else
                {
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(48512), ErrorLevel.High);
                    CloseStream(stream, true);
                }
            }
        }
    }
}
