namespace ConnectTimeout
{
    using System;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// This TCP client is required to implement a timeout during connection.
    /// The issue is that the TCPClient.Connect method has ~ 21 seconds timeout and we need to make it return faster.
    /// </summary>
    internal partial class TimedTcpConnector
    {
        /// <summary>
        /// Connect to listen socket, with a timeout.
        /// </summary>
        /// <returns>A TcpClient object, including a NetworkStream.</returns>
        public TcpClient ConnectClient()
        {
            // Both results are reset so a second call does not report the outcome of the previous
            // attempt.
            ConnectState = false;
            this.connectException = null;

            // Start background thread to try connecting
            var thrd = new Thread(TryConnect);
            // A background thread does not keep the process alive if the blocking connect is still
            // pending.
            thrd.IsBackground = true;
            thrd.Start();

            // Wait for the connection for max time specified
            thrd.Join(timeout);

            // Success is checked before the stored exception, so a connect that finished in time
            // is returned.
            if (ConnectState)
            {
                thrd.Interrupt();

                // Return the connected TcpClient instance
                return tcpClient;
            }

            // Check for exceptions encountered during connection establish
            if (this.connectException != null)
            {
                thrd.Interrupt();
                throw this.connectException;
            }

            // If not connected at this point, kill thread and throw exception
            thrd.Interrupt();
            throw new TimeoutException(String.Format("Socket connection timeout connecting to {0}:{1}", host, port));
        }

        /// <summary>
        /// Starts the TcpClient connection.
        /// </summary>
        private void TryConnect()
        {
            try
            {
                // Start the TCP connection (blocking method)
                tcpClient.Connect(host, port);
                ConnectState = true;
            }
            catch (Exception ex)
            {
                this.connectException = ex;
            }
        }

        private string host;
        private int port;
        private int timeout;
        private TcpClient tcpClient;

        private bool ConnectState;
        private Exception connectException;
    }
}
