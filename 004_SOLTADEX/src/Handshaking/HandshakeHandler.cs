using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using ConnectionStreaming;
using PatternReading;
using RelayProtocol;
using Resources;
using tfvxOy5aMpcWiVcgpFP;
using VOm0KmZM0S6yWKAyVmZ;
using W2QdXh53V5nU6c4Ri0N;
using zvOB9dZQhgReui1VU7Q;

namespace Handshaking
{
    /// <summary>
    /// 文本消息接收器。
    /// </summary>
    internal class HandshakeHandler : BridgeBase
    {
        private MessageCodec codec = null;
        private PatternReader bufferStream = null;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public HandshakeHandler()     
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override ConnectionMode GetSettings()
        {
            return ConnectionMode.Text;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override void OnConnected()
        {
            codec = (MessageCodec)GetConnectionState();
            ConnectionStream connectionStream = new ConnectionStream(DataStream, GetMaxMessageSize(), codec.GetDelimiter(), (TextDecoder)codec);
            bufferStream = new PatternReader(connectionStream, ServerEndPoint, null, GetQueueLimit());
            BeginRead();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void BeginRead()
        {
            DataStream.BeginRead(bufferStream.GetBuffer(), bufferStream.GetReadCount(), bufferStream.GetRemaining(), new AsyncCallback(ReadCallback), DataStream);
        }


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void ReadCallback(IAsyncResult asyncResult)
        {
            NetworkStream networkStream = (NetworkStream)asyncResult.AsyncState;
            try
            {
                #region Receive Next number
                int receiveNumber = networkStream.EndRead(asyncResult);
                if (receiveNumber == 0)
                {
                    CloseStream(networkStream, true);
                    return;
                }
                bufferStream.AddReadCount(receiveNumber);
                #endregion

                #region string
                string text = bufferStream.ReadUntilPattern();
                while (text != null)
                {
                    DecodedMessage decoded = null;
                    InvalidMessage result = InvalidMessage.None;
                    if (!codec.IsValidText(text))
                    {
                        result = InvalidMessage.ProtocolIncorrect;
                    }
                    else
                    {
                        decoded = codec.Decode(text);
                        if (decoded == null)
                        {
                            result = InvalidMessage.HeaderParseFailed;
                        }
                    }
                    if (result != InvalidMessage.None)
                    {
                        OnException(ServerEndPoint, InvalidMessage.HeaderParseFailed);
                        return;
                    }
                    ReceiveContext message = new ReceiveContext(decoded, text, ServerEndPoint);
                    DispatchMessage(message);
                    text = bufferStream.ReadUntilPattern();
                }
                #endregion

                #region Next call
                networkStream.BeginRead(bufferStream.GetBuffer(), bufferStream.GetReadCount(), bufferStream.GetRemaining(), new AsyncCallback(ReadCallback), networkStream);
                #endregion
            }
            catch (Exception exception)
            {
                if (exception is System.IO.IOException || exception is ObjectDisposedException)
                {
                    CloseStream(networkStream, true);
                }
                else
                {
                    if (!IsDisposed())
                    {
                        Logger.Log(exception, ResourceStringDecoder.DecodeResourceString(48382), ErrorLevel.Standard);
                    }
                    CloseStream(networkStream, true);
                }
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsValid()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsInvalid()
        {
            return false;
        }
    }
}
