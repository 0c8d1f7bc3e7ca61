/*
 * A TCP session engine that splits incoming byte streams into text messages, using the end tokens
 * of a text contract. When a socket is accepted, OnAcceptQualifiedSocket wraps its stream in a
 * ConnectionState2 built with those end tokens, and that in a FrameStreamReader with a new client
 * id. BeginReceiveData starts an asynchronous read into the reader's buffer. EndReceive then
 * passes each complete message to ProcessReceivedData and posts the next read. The contract helper
 * must be set before any socket is accepted.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Threading;
using SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer;
using Transport;
using WebSocketClient;
using Licensing2;
using Localization;

namespace TextProtocol
{
    /// <summary>
    /// 基于Tcp的文本通信引擎
    /// </summary>
    internal class TextReadConnection : SessionBase
    {
        /// <summary>
        /// This one contract is shared by every accepted connection, and it stays null until
        /// SetContractHelper is called.
        /// </summary>
        private ITextContractHelper textContract;

        /// <summary>
        /// 获取文本契约（EndToken等参数）
        /// </summary>
        public ITextContractHelper GetContractHelper()
        {
            return this.textContract;
        }

        /// <summary>
        /// 设置文本契约（EndToken等参数）
        /// </summary>
        public void SetContractHelper(ITextContractHelper helper)
        {
            this.textContract = helper;
        }

        #region override

        ///<summary>
        ///派生类必须实现的方法，表示当前用于通信的协议。
        ///</summary>
        public override ConnectionMode Protocol
        {
            get { return ConnectionMode.Tcp; }
        }

        /// <summary>
        /// 初始化：需要时先校验授权，再调用基类的初始化。
        /// </summary>
        public override void Initialize()
        {
            // If the license check is not skipped, a non-null status message aborts initialization
            // with an exception that carries it. base.Initialize runs only when there is no such
            // message or the check is skipped.
            if (!this.SkipLicenseCheck())
            {
                string id = LicenseChecker.GetInstance().GetStatusMessage();
                if (id != null)
                {
                    throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(43540), id));
                }
            }

            base.Initialize();
        }

        /// <summary>
        /// Engine Core 所调用的工厂方法：在收到有效连接后，做什么。
        /// </summary>
        internal override Connection OnAcceptQualifiedSocket(NetworkStream netStream, IPEndPoint ipe)
        {
            // This reads textContract.EndTokens, so it needs SetContractHelper to have run first.
            ConnectionState2 receiver = new ConnectionState2(netStream, this.taskManager, this.textContract.EndTokens);
            FrameStreamReader client = new FrameStreamReader(receiver, ipe, base.callback, this.NextClientId());

            return client;
        }

        internal override void BeginReceiveData(Connection client)
        {
            try
            {
                FrameStreamReader theClient = (FrameStreamReader)client;
                //开始一次接收。
                do
                {
                    // The read fills the buffer after the bytes already held, up to
                    // RemainingLength bytes. This keeps a partial message from an earlier read so
                    // it can be completed.
                    theClient.GetStream().BeginRead(theClient.Buffer(), theClient.BufferedLength(), theClient.RemainingLength(), this.EndReceive, theClient);
                } while (false);
            }
            catch (Exception ex)
            {
                // An IOException or ObjectDisposedException means the stream is unusable, so the
                // client is closed. Any other error is logged at the high level and the client is
                // left as it is.
                if (ex is System.IO.IOException || ex is ObjectDisposedException)
                {
                    this.CloseClient(client);
                }
                else
                {
                    this.log.Log(ex, ResourceCipher.ReadEmbeddedString(43682), ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// 收到数据包之后的回调方法。
        /// </summary> 
        protected override void EndReceive(IAsyncResult ar)
        {
            FrameStreamReader client = (FrameStreamReader)ar.AsyncState;
            // The callback can arrive after the client has already been closed, so EndRead is not
            // called on it.
            if (client.IsClosed())
            {
                return;
            }

            try
            {
                int bytesRead = client.GetStream().EndRead(ar);
                // A read of zero bytes means the peer closed the connection.
                if (bytesRead <= 0)//EndReceive之后返回0，是对端主动断开，这是一种正常的关闭方式。
                {
                    this.CloseClient(client);
                    return;
                }

                client.Advance(bytesRead);

                // ReadMessage returns one framed message at a time and null when no complete
                // message is left. One read can therefore yield several messages, which are
                // handled in order.
                byte[] byDatagram = client.ReadMessage();
                while (byDatagram != null)
                {
                    this.ProcessReceivedData(client, byDatagram);//交由业务逻辑层处理
                    byDatagram = client.ReadMessage();
                }

                if (client.EndOfStream())
                {
                    this.CloseClient(client);
                    return;
                }

                // The next read is posted only while the engine is running and the client is open.
                // If the reader reports IsComplete, the client is closed and a standard-level log
                // is written instead.
                if (!this.stopped && !client.IsClosed())
                {
                    if (client.IsComplete())
                    {
                        this.CloseClient(client);
                        this.log.Log(ResourceCipher.ReadEmbeddedString(40182), string.Format(ResourceCipher.ReadEmbeddedString(43800), client.RemoteEndPoint()), ResourceCipher.ReadEmbeddedString(43888), ErrorLevel.Standard);
                        return;
                    }

                    //读取下一次请求
                    client.GetStream().BeginRead(client.Buffer(), client.BufferedLength(), client.RemainingLength(), this.EndReceive, client);
                }
            }
            catch (Exception ex)
            {
                if (ex is System.IO.IOException || ex is ObjectDisposedException)
                {
                    this.CloseClient(client);
                }
                else
                {
                    this.log.Log(ex, ResourceCipher.ReadEmbeddedString(43888), ErrorLevel.High);
                }
            }
        }

        #endregion
    }
}
