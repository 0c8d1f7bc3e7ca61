using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ESBasic;
using ESBasic.Loggers;
using hlObT5Zg6BDaOQ67xfn;
using Identifiers;
using Resources;
using SOLTADEX.Communication.Basic;
using W2QdXh53V5nU6c4Ri0N;
using zvOB9dZQhgReui1VU7Q;

namespace Receiving
{
    /// <summary>
    /// 异步接收二进制消息。
    /// </summary>
    internal class AsyncReceiver : BridgeBase
    {
        private ByteReader packetReader;

        private byte[] buffer = null;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public AsyncReceiver()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override ConnectionMode GetSettings()
        {
            return ConnectionMode.Stream;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override void OnConnected()
        {
            packetReader = (ByteReader)GetConnectionState();
            buffer = new byte[packetReader.HeaderByteTotalLength()];
            #region Read Block
            DataStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), DataStream);
            #endregion
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void ReadCallback(IAsyncResult asyncResult)
        {            
            NetworkStream networkStream = (NetworkStream)asyncResult.AsyncState;
            try
            {
                int receiveNumber = networkStream.EndRead(asyncResult);
                if (receiveNumber == 0)
                {
                    CloseStream(networkStream, true);
                    return;
                }
                #region Read Head
                int headerLength = packetReader.HeaderByteTotalLength();
                IdentifierProvider.ReadFully(networkStream, buffer, receiveNumber, headerLength - receiveNumber);
                var decoder = packetReader.WrapPacket(buffer, 0);
                if (decoder == null)
                {
                    OnException(ServerEndPoint, InvalidMessage.HeaderParseFailed);
                    return;
                }
                #endregion

                #region Real Data
                byte[] info = null;
                if (decoder.GetBodyLength() > 0)
                {
                    info = IdentifierProvider.ReadExactly(networkStream, decoder.GetBodyLength());
                }
                #endregion

                #region Dispath

                MessageBuffer msginfo = new MessageBuffer(decoder, info, 0, ServerEndPoint);
                DispatchMessage(msginfo);
                #endregion


                #region Next Call
                networkStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), networkStream);
                #endregion
            }
            catch (Exception ex)
            {
                if (ex is System.IO.IOException || ex is ObjectDisposedException)
                {
                    CloseStream(networkStream, true);
                }
                else
                {
                    if (!IsDisposed())
                    {
                        Logger.Log(ex, ResourceStringDecoder.DecodeResourceString(48214), ErrorLevel.Standard);
                    }
                    CloseStream(networkStream, true);
                }
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsConnected()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsDisconnected()
        {
            return false;
        }
    }
}
