/*
 * Runs a TCP server whose connections read delimited text messages. Each accepted connection gets
 * a reader over a chunk source, set up with the idle timeout and the contract helper's end tokens.
 * OnConnectionAccepted starts the first asynchronous read into the reader's buffer. Each
 * completion in OnAsyncWriteEnd extracts the complete messages, passes them to
 * OnConnectionMessageReceived and starts the next read. The connection is closed on end of stream,
 * I/O or disposal errors, a finished reader, or a buffer that fills without a complete message.
 */
using System; using System.Linq; using System.Text; using System.IO; using System.Net; using System.Net.Sockets; using System.Collections.Generic; using System.Collections; using ESBasic; using ESBasic.Threading; using ESBasic.Loggers; using SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer; using ESBasic.ObjectManagement;
namespace App.Transport
{
    internal class TextContractSession : TcpServerHost.TcpServerBase
    {
        private SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer.ITextContractHelper contractHelper;
        public SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer.ITextContractHelper GetContractHelper() { return contractHelper; }
        public void SetContractHelper(SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer.ITextContractHelper helper) { contractHelper = helper; }
        /// <summary>
        /// The helper must be set before connections are accepted, because CreateConnection reads
        /// its EndTokens for every new connection.
        /// </summary>
        public TextContractSession(int port, SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer.ITextContractHelper helper) { SetPort(port); contractHelper = helper; }
        public override ConnectionMode GetProtocol() { return ConnectionMode.Text; }
        public override void Initialize()
        {
            // The license status is checked only when auto-reconnect is off, and a non-null status
            // message aborts startup before base initialization runs.
            if (!GetAutoReconnect())
            {
                string statusMessage = Licensing2.LicenseChecker.GetInstance().GetStatusMessage();
                if (statusMessage != null) throw new Exception(string.Format("tcp治理服务启动失败：{0}", statusMessage));
            }
            base.Initialize();
        }
        internal override TcpServerHost.ClientConnection CreateConnection(System.Net.Sockets.NetworkStream stream, System.Net.IPEndPoint endPoint) { global::Transport.NetworkChunkSource source = new global::Transport.NetworkChunkSource(stream, GetIdleTimeout(), contractHelper.EndTokens); return new Streaming.MessageChunkReader(source, endPoint, dataReceivedHandler, NextClientId()); }
        internal override void OnConnectionAccepted(TcpServerHost.ClientConnection connection)
        {
            try
            {
                Streaming.MessageChunkReader reader = (Streaming.MessageChunkReader)connection;
                // Reads into the unused tail of the reader's buffer, from its current position,
                // and passes the reader as the callback state.
                reader.GetStream().BeginRead(reader.Data(), reader.Position(), reader.RemainingBytes(), new AsyncCallback(OnAsyncWriteEnd), reader);
            }
            catch (Exception ex) { if (ex is System.IO.IOException || ex is System.ObjectDisposedException) CloseClientConnection(connection); else logger.Log(ex, "监听tcp消息发生异常：", ErrorLevel.High); }
        }
        protected override void OnAsyncWriteEnd(System.IAsyncResult result)
        {
            Streaming.MessageChunkReader reader = (Streaming.MessageChunkReader)result.AsyncState;
            // Ignores a completed read on a connection that was already closed elsewhere.
            if (reader.IsClosed()) return;
            try
            {
                int count = reader.GetStream().EndRead(result);
                // A read of zero bytes means the peer closed the stream.
                if (count <= 0) { CloseClientConnection(reader); return; }
                reader.Advance(count);
                byte[] message = reader.ReadMessage();
                // One read may carry several messages or only part of one, so every complete
                // message is drained before reading again.
                while (message != null)
                {
                    OnConnectionMessageReceived(reader, message);
                    message = reader.ReadMessage();
                }
                if (reader.IsFinished()) { CloseClientConnection(reader); return; }
                if (isStopped || reader.IsClosed()) return;
                // A buffer with no room left after draining holds data that never formed a
                // message, which is logged as oversized and dropped.
                if (reader.IsAtEnd())
                {
                    CloseClientConnection(reader);
                    logger.Log("数据包超过指定字节数据", string.Format(" RawData Length: {0}", reader.GetRemoteEndPoint()), "接收数据发生异常。", ErrorLevel.Standard);
                    return;
                }
                // Starts the next read, which continues the chain; the stop and close checks above
                // are what end it.
                reader.GetStream().BeginRead(reader.Data(), reader.Position(), reader.RemainingBytes(), new System.AsyncCallback(OnAsyncWriteEnd), reader);
            }
            catch (System.Exception ex) { if (ex is System.IO.IOException || ex is System.ObjectDisposedException) CloseClientConnection(reader); else { logger.Log(ex, "接收数据发生异常。", ErrorLevel.High); CloseClientConnection(reader); } }
        }
    }
}
