using System;
using System.Threading;

namespace Timeouts
{
    /// <summary>
    ///实现超时功能的Connector类。
    /// </summary>
    internal class TimedConnector
    {
        private String host;
        private int port;
        private int timeout;
        private System.Net.Sockets.TcpClient tcpClient;

        private bool isConnected;
        private Exception exception;

        /// <summary>
        /// TCP Connect的超时基类
        /// </summary>
        /// <param name="tcpClient">must have not connected</param>       
        public TimedConnector(System.Net.Sockets.TcpClient tcpClient, string host, int port, int timeout)
        {
            this.tcpClient = tcpClient;
            this.host = host;
            this.port = port;
            this.timeout = timeout;
        }

       
        /// <summary>
        /// attempt connection with the specified timeout
        /// </summary>
        /// <returns>the connected TcpClient; throws if the connection fails or times out</returns>
        public System.Net.Sockets.TcpClient Connect()
        {
            // Reset both outcomes so a repeated Connect does not see the previous attempt's
            // result.
            this.isConnected = false;
            this.exception = null;

            Thread cthread;
            cthread = new Thread(new ThreadStart(TryConnect));
            // Background thread, so a connect still blocked after the timeout cannot keep the
            // process alive.
            cthread.IsBackground = true;
            cthread.Start();
            // Waits at most timeout ms; the connect attempt keeps running on its thread
            // afterwards.
            cthread.Join(timeout);

            //thread completed normally, must check outcome
            if (isConnected)
            {
                cthread.Interrupt();
                return this.tcpClient;
            }

            //thread terminated with exception
            if (exception != null)
            {
                cthread.Interrupt();
                throw exception;
            }

            //thread timed out
            cthread.Interrupt();
            string info = String.Format("timeout connecting to {0} : {1}", this.host, this.port);
            throw new TimeoutException(info);
        }

        private void TryConnect()
        {
            try
            {

                this.tcpClient.Connect(host, port);

                isConnected = true;
            }
            catch (Exception e)
            {
                // Kept so Connect can rethrow it on the calling thread.
                exception = e;
            }
        }

    }
}
