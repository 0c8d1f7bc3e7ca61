using ESBasic.Loggers;
using Streaming.Transport;
using Localization;
using SOLTADEX.Communication.Basic;
using System;
using System.IO;
using System.Net.Sockets;

namespace ReceiveSessions
{
    /// <summary>
    /// 接收带有固定长度消息头的二进制数据包的会话。
    /// </summary>
    internal class ReceiveSession : ClientSocket
    {
        private ByteReader reader;
        private byte[] headerBuffer;

        public override ConnectionMode GetTransportInfo()
        {
            return ConnectionMode.Binary;
        }

        protected override void OnConnected()
        {
            reader = (ByteReader)GetCompressor();
            headerBuffer = new byte[reader.GetFixedSize()];
            networkStream.BeginRead(headerBuffer, 0, headerBuffer.Length, new AsyncCallback(OnHeaderRead), networkStream);
        }

        private void OnHeaderRead(IAsyncResult asyncResult)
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

                //读取消息头剩余的部分
                int headerLength = reader.GetFixedSize();
                NetworkUtil.ReadFully(stream, headerBuffer, readCount, headerLength - readCount);

                BeaconMessageType header = reader.ParsePacket(headerBuffer, 0);
                if (header == null)
                {
                    RaiseInvalidMessage(RemoteEndPoint, InvalidMessage.InvalidHeader);
                    return;
                }

                byte[] body = null;
                if (header.GetBodyLength() > 0)
                {
                    body = NetworkUtil.ReadExactBytes(stream, header.GetBodyLength());
                }

                MessageBuffer packet = new MessageBuffer(header, body, 0, RemoteEndPoint);
                DispatchMessage(packet);

                stream.BeginRead(headerBuffer, 0, headerBuffer.Length, new AsyncCallback(OnHeaderRead), stream);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is ObjectDisposedException)
                {
                    CloseStream(stream, true);
                }
                else
                {
                    logger.Log(ex, ResourceCipher.ReadEmbeddedString(48344), ErrorLevel.High);
                    CloseStream(stream, true);
                }
            }
        }
    }
}
